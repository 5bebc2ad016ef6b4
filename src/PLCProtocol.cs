using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Communications
{
    /// <summary>
    /// Maintenance protocol of the PLC: the frames and the commands that every PLC series shares.
    /// </summary>
    internal abstract class PLCProtocol
    {
        /// <summary>
        /// Operand types of 1-bit reads and writes.
        /// </summary>
        public enum OperandTypeReadWrite1Bit
        {
            Inputs,
            Outputs,
            InternalRelay,
            ShiftRegister,
            ForcedInputs,
            EnableDisableForceInputs,
            ForcedOutputs,
            EnableDisableForceOutputs,
            InputsFC6ABook,
            OutputsFC6ABook
        }

        /// <summary>
        /// Data type characters of the clear command.
        /// </summary>
        public enum DataTypeClearData
        {
            All = 'Z',
            Error = 'E',
            Timer = 'T',
            Counter = 'C'
        }

        /// <summary>
        /// Data type characters of 1-bit reads and writes. The facts give only x, y, m and r: the forced areas take, as chosen
        /// here, the lower case of their N-byte characters.
        /// </summary>
        protected enum DataTypeReadWrite1Bit
        {
            Inputs = 'x',
            Outputs = 'y',
            InternalRelayFT1A = 'm',
            ShiftRegister = 'r',
            ForcedInputs = 'f',
            EnableDisableForceInputs = 'g',
            ForcedOutputs = 'h',
            EnableDisableForceOutputs = 'j'
        }

        /// <summary>
        /// Data type characters of N-byte reads and writes.
        /// </summary>
        protected enum DataTypeReadWriteNBytes
        {
            Inputs = 'X',
            Outputs = 'Y',
            InternalRelayFT1A = 'M',
            ForcedInputs = 'F',
            EnableDisableForceInputs = 'G',
            ForcedOutputs = 'H',
            EnableDisableForceOutputs = 'J',
            ShiftRegister = 'R',
            TimersPreset = 'T',
            TimersCurrent = 't',
            CountersPreset = 'C',
            CountersCurrent = 'c',
            DataRegistersFT1A = 'D',
            Clock = 'W',
            AnalogInputs = 'U',
            ExtraDataRegistersFC5A = 'A'
        }

        /// <summary>
        /// Data type characters of user program transfers.
        /// </summary>
        protected enum DataTypeReadWriteUserProgram
        {
            ASCIIFormat = 'P',
            ASCIIFormatFT1AFT6A = 'B',
            CommentFC6A = 'o'
        }

        private const byte ENQ = 0x05;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;
        private const byte CR = 0x0D;

        public Connection Connection { get; set; }
        public int DeviceNo { get; set; } = 0xFF;
        public int Interval { get; set; }
        public int PacketMax { get; set; } = 400;

        public abstract ResultCode Write1Bit(OperandTypeReadWrite1Bit operandType, int operandNo, bool writeBit);
        public abstract ResultCode Read1Bit(OperandTypeReadWrite1Bit operandType, int operandNo, ref bool readBit);
        public abstract ResultCode WriteNBytes(OperandTypeReadWriteNBytes operandType, int operandNo, byte[] writeData);
        public abstract ResultCode ReadNBytes(OperandTypeReadWriteNBytes operandType, int operandNo, ref byte[] readData);
        public abstract ResultCode ReadUserProgram(TransferMode transferMode, PLCType plcType, string saveUserProgramFilePath, Action<int> progress = null);
        public abstract ResultCode WriteUserProgram(TransferMode transferMode, PLCType plcType, string writeUserProgramFilePath, Action<int> progress = null);

        /// <summary>
        /// Writes one bit: operand number as 4 digits, then '0' or '1'.
        /// </summary>
        protected ResultCode Write1Bit(DataTypeReadWrite1Bit dataType, int operandNo, bool writeBit)
        {
            return Request('W', (char)dataType, operandNo.ToString("D4") + (writeBit ? "1" : "0"), 0, out _);
        }

        /// <summary>
        /// Reads one bit: the reply data is '0' or '1'.
        /// </summary>
        protected ResultCode Read1Bit(DataTypeReadWrite1Bit dataType, int operandNo, ref bool readBit)
        {
            ResultCode result = Request('R', (char)dataType, operandNo.ToString("D4"), 1, out byte[] receive);
            if (result == ResultCode.Success)
            {
                readBit = receive[4] == '1';
            }
            return result;
        }

        /// <summary>
        /// Writes writeData.Length bytes from the operand: operand number as 4 digits, byte count as 2 hex, 2 hex a byte.
        /// </summary>
        protected ResultCode WriteNBytes(DataTypeReadWriteNBytes dataType, int operandNo, byte[] writeData)
        {
            return Request('W', (char)dataType, operandNo.ToString("D4") + writeData.Length.ToString("X2") + Convert.ToHexString(writeData), 0, out _);
        }

        /// <summary>
        /// Reads readData.Length bytes from the operand (words high byte first, bit areas 8 operands a byte, lowest first).
        /// </summary>
        protected ResultCode ReadNBytes(DataTypeReadWriteNBytes dataType, int operandNo, ref byte[] readData)
        {
            ResultCode result = Request('R', (char)dataType, operandNo.ToString("D4") + readData.Length.ToString("X2"), readData.Length * 2, out byte[] receive);
            if (result == ResultCode.Success)
            {
                readData = Convert.FromHexString(Encoding.ASCII.GetString(receive, 4, readData.Length * 2));
            }
            return result;
        }

        /// <summary>
        /// Reads a program memory into a file. Phase 1: 1R, data type, PLC type and the most characters one reply may carry (8 hex),
        /// answered with code '1', compression flag and size in bytes (8 hex). Phase 2: 0R until the whole program is in.
        /// ASCIIFormat carries the bytes themselves, the other data types 2 hex characters a byte.
        /// </summary>
        protected virtual ResultCode ReadUserProgram(DataTypeReadWriteUserProgram dataType, PLCType plcType, string saveUserProgramPath, Action<int> progress = null)
        {
            ResultCode result = Request('R', (char)dataType, (char)plcType + PacketMax.ToString("X8"), 9, out byte[] receive, '1');
            if (result != ResultCode.Success)
            {
                return result;
            }
            int length = Convert.ToInt32(Encoding.ASCII.GetString(receive, 5, 8), 16) * (dataType == DataTypeReadWriteUserProgram.ASCIIFormat ? 1 : 2);
            StringBuilder program = new StringBuilder();
            result = TransferFrames(length, (start, count) =>
            {
                ResultCode frameResult = Request('R', null, null, count, out byte[] frame);
                if (frameResult == ResultCode.Success)
                {
                    program.Append(Encoding.Latin1.GetString(frame, 4, count));
                }
                return frameResult;
            }, progress);
            if (result != ResultCode.Success)
            {
                return result;
            }
            try
            {
                File.WriteAllBytes(saveUserProgramPath, dataType == DataTypeReadWriteUserProgram.ASCIIFormat ? Encoding.Latin1.GetBytes(program.ToString()) : Convert.FromHexString(program.ToString()));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return ResultCode.FileError;
            }
            return ResultCode.Success;
        }

        /// <summary>
        /// Writes a file to a program memory. Phase 1: 1W, data type, PLC type and size in bytes (8 hex). Phase 2: the program
        /// without CMD and TYPE, CONT '1' on every frame but the last. The PLC refuses it while running (NG 03).
        /// </summary>
        protected virtual ResultCode WriteUserProgram(DataTypeReadWriteUserProgram dataType, PLCType plcType, string writeUserProgramPath, Action<int> progress = null)
        {
            byte[] data;
            try
            {
                data = File.ReadAllBytes(writeUserProgramPath);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return ResultCode.FileError;
            }
            string program = dataType == DataTypeReadWriteUserProgram.ASCIIFormat ? Encoding.Latin1.GetString(data) : Convert.ToHexString(data);
            ResultCode result = Request('W', (char)dataType, (char)plcType + data.Length.ToString("X8"), 0, out _, '1');
            if (result != ResultCode.Success)
            {
                return result;
            }
            return TransferFrames(program.Length, (start, count) => Request(null, null, program.Substring(start, count), 0, out _, start + count < program.Length ? '1' : '0'), progress);
        }

        /// <summary>
        /// Phase 2 of a program transfer: frame(start, count) for each piece of at most PacketMax of length characters (one
        /// frame at least), progress from 0 to 100.
        /// </summary>
        private ResultCode TransferFrames(int length, Func<int, int, ResultCode> frame, Action<int> progress)
        {
            int frames = Math.Max(1, (length + PacketMax - 1) / PacketMax);
            ResultCode result = ResultCode.Success;
            for (int i = 0; i < frames && result == ResultCode.Success; i++)
            {
                progress?.Invoke(i * 100 / frames);
                result = frame(i * PacketMax, Math.Min(PacketMax, length - i * PacketMax));
            }
            if (result == ResultCode.Success)
            {
                progress?.Invoke(100);
            }
            return result;
        }

        /// <summary>
        /// Builds a request frame with this protocol's device number.
        /// </summary>
        protected byte[] MakeRequestCommand(char cont, char? cmd, char? dataType, byte[] data = null)
        {
            return MakeRequestCommand(DeviceNo, cont, cmd, dataType, data);
        }

        /// <summary>
        /// Builds a request frame: ENQ, device number (2 hex), cont, cmd, data type, data, BCC, CR. A null cmd or data type is left out.
        /// </summary>
        private static byte[] MakeRequestCommand(int deviceNo, char cont, char? cmd, char? dataType, byte[] data)
        {
            List<byte> command = new List<byte> { ENQ };
            command.AddRange(Encoding.ASCII.GetBytes(deviceNo.ToString("X2")));
            command.Add((byte)cont);
            if (cmd != null)
            {
                command.Add((byte)cmd);
            }
            if (dataType != null)
            {
                command.Add((byte)dataType);
            }
            if (data != null)
            {
                command.AddRange(data);
            }
            command.AddRange(Bcc(command, command.Count));
            command.Add(CR);
            return command.ToArray();
        }

        /// <summary>
        /// Length of an IP search reply: ACK, device number (2), reply code, MAC address (12 hex), BCC and CR.
        /// </summary>
        internal const int IpSearchReplyLength = 19;

        /// <summary>
        /// IP search request to device FF, sent by UDP broadcast. The facts give no search command: "Rn" is chosen here
        /// (no other request uses it; the PLC stand-in answers it), and its reply's data is the PLC's MAC address as 12 hex characters.
        /// </summary>
        internal static byte[] MakeIpSearchCommand()
        {
            return MakeRequestCommand(0xFF, '0', 'R', 'n', null);
        }

        /// <summary>
        /// The MAC address (XX-XX-XX-XX-XX-XX) of an IP search reply, or null when it is not a good ACK reply.
        /// </summary>
        internal static string ReadIpSearchReply(byte[] reply)
        {
            if (reply[0] != ACK || reply[3] != '0' || !IsWholeFrame(reply))
            {
                return null;
            }
            string macAddress = Encoding.ASCII.GetString(reply, 4, 12);
            return string.Join("-", Enumerable.Range(0, 6).Select(i => macAddress.Substring(i * 2, 2)));
        }

        /// <summary>
        /// Reads one reply with expectedLength data characters (from receive[4]); receive[3] is the reply code.
        /// An NG reply gives the ResultCode of its code, a NAK reply CommunicationError.
        /// </summary>
        protected ResultCode ReadReplyContinuation(out byte[] receive, int expectedLength)
        {
            return ReadReply(out receive, expectedLength, head => 0);
        }

        /// <summary>
        /// Sends a request (cmd, data type, data as characters 00h-FFh; discontinued unless cont is '1') and reads its reply with expectedLength data characters.
        /// </summary>
        protected ResultCode Request(char? cmd, char? dataType, string data, int expectedLength, out byte[] receive, char cont = '0')
        {
            return Request(Connection, DeviceNo, Interval, cmd, dataType, data, expectedLength, head => 0, out receive, cont);
        }

        /// <summary>
        /// Sends a request on connection (discontinued unless cont is '1') and reads its reply: firstLength data characters, then restLength(what was read) more.
        /// Static so that ExternalStorageProtocol, which is not a PLCProtocol, sends the same frames.
        /// </summary>
        internal static ResultCode Request(Connection connection, int deviceNo, int interval, char? cmd, char? dataType, string data, int firstLength, Func<byte[], int> restLength, out byte[] receive, char cont = '0')
        {
            receive = null;
            byte[] command = MakeRequestCommand(deviceNo, cont, cmd, dataType, data == null ? null : Encoding.Latin1.GetBytes(data));
            ResultCode result = connection.Send(command, command.Length);
            if (result != ResultCode.Success)
            {
                return result;
            }
            return ReadReply(connection, interval, out receive, firstLength, restLength);
        }

        private ResultCode ReadReply(out byte[] receive, int firstLength, Func<byte[], int> restLength)
        {
            return ReadReply(Connection, Interval, out receive, firstLength, restLength);
        }

        /// <summary>
        /// Reads a reply: header, firstLength data characters, then restLength(what was read) more, BCC and CR.
        /// </summary>
        private static ResultCode ReadReply(Connection connection, int interval, out byte[] receive, int firstLength, Func<byte[], int> restLength)
        {
            receive = new byte[0];
            ResultCode result = Receive(connection, ref receive, 4);
            bool isRefused = result == ResultCode.Success && (receive[0] == NAK || receive[3] == '2');
            if (result == ResultCode.Success)
            {
                result = Receive(connection, ref receive, isRefused ? 2 : firstLength);
            }
            if (result == ResultCode.Success)
            {
                result = Receive(connection, ref receive, (isRefused ? 0 : restLength(receive)) + 3);
            }
            Thread.Sleep(interval);

            if (result != ResultCode.Success)
            {
                return result;
            }
            if ((receive[0] != ACK && receive[0] != NAK) || !IsWholeFrame(receive))
            {
                return ResultCode.CommunicationError;
            }
            if (receive[0] == NAK)
            {
                return ResultCode.CommunicationError;
            }
            if (receive[3] == '2')
            {
                switch (Encoding.ASCII.GetString(receive, 4, 2))
                {
                    case "02":
                        return ResultCode.Protect;
                    case "05":
                        return ResultCode.IncorrectPassword;
                    case "14":
                        return ResultCode.NoProject;
                    default:
                        return ResultCode.ReceivingNGReply;
                }
            }
            return ResultCode.Success;
        }

        /// <summary>
        /// Appends count bytes from the connection to receive; Timeout if fewer come.
        /// </summary>
        private static ResultCode Receive(Connection connection, ref byte[] receive, int count)
        {
            byte[] buffer = new byte[count];
            int received = connection.Receive(ref buffer, count);
            receive = receive.Concat(buffer).ToArray();
            return received == count ? ResultCode.Success : ResultCode.Timeout;
        }

        /// <summary>
        /// Whether a reply ends in CR after the BCC of all that comes before.
        /// </summary>
        private static bool IsWholeFrame(byte[] receive)
        {
            return receive[receive.Length - 1] == CR && Bcc(receive, receive.Length - 3).SequenceEqual(receive.Skip(receive.Length - 3).Take(2));
        }

        /// <summary>
        /// XOR of the first count bytes, as 2 upper-case hex characters.
        /// </summary>
        private static byte[] Bcc(IEnumerable<byte> frame, int count)
        {
            byte bcc = 0;
            foreach (byte b in frame.Take(count))
            {
                bcc ^= b;
            }
            return Encoding.ASCII.GetBytes(bcc.ToString("X2"));
        }

        /// <summary>
        /// Reads the operating status (RS). An NX type sends 25 data characters (with the access token), the others 40.
        /// </summary>
        public ResultCode ReadPLCOperatingStatus(out PLCState plcState)
        {
            plcState = default(PLCState);
            byte[] command = MakeRequestCommand('0', 'R', 'S');
            ResultCode result = Connection.Send(command, command.Length);
            if (result == ResultCode.Success)
            {
                result = ReadReply(out byte[] receive, 4, head => default(PLCState).isAdditionalData((PLCType)head[7]) ? 21 : 36);
                if (result == ResultCode.Success && !plcState.Deserialize(receive, 4))
                {
                    result = ResultCode.CommunicationError;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the system program version (RN): low 12 bits the version digits, bits 12-15 the revision.
        /// </summary>
        public ResultCode ReadPLCSystemProgramVersion(out int version)
        {
            version = 0;
            ResultCode result = Request('R', 'N', null, 4, out byte[] receive);
            if (result == ResultCode.Success)
            {
                version = Convert.ToInt32(Encoding.ASCII.GetString(receive, 4, 4), 16);
            }
            return result;
        }

        /// <summary>
        /// Runs or stops the PLC through M8000, then reads the status until the PLC is in that state or timeout ms pass.
        /// </summary>
        public ResultCode OperatePLC(PLCState.RunStopState state, int timeout)
        {
            ResultCode result = Write1Bit(DataTypeReadWrite1Bit.InternalRelayFT1A, 8000, state == PLCState.RunStopState.Running);
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (result == ResultCode.Success)
            {
                result = ReadPLCOperatingStatus(out PLCState plcState);
                if (result != ResultCode.Success || plcState.PLCOperatingStatus == state)
                {
                    break;
                }
                if (stopwatch.ElapsedMilliseconds >= timeout)
                {
                    return ResultCode.ChangePLCStatus_Timeout;
                }
                Thread.Sleep(100);
            }
            return result;
        }

        /// <summary>
        /// Reads the current and maximum scan time in ms (RK).
        /// </summary>
        public ResultCode ReadScanTime(out int current, out int max)
        {
            current = max = 0;
            ResultCode result = Request('R', 'K', null, 8, out byte[] receive);
            if (result == ResultCode.Success)
            {
                current = Convert.ToInt32(Encoding.ASCII.GetString(receive, 4, 4), 16);
                max = Convert.ToInt32(Encoding.ASCII.GetString(receive, 8, 4), 16);
            }
            return result;
        }

        /// <summary>
        /// Clears data (C): all data, the error codes, or the timer or counter presets back to those of the program.
        /// </summary>
        public ResultCode ClearData(DataTypeClearData dataType)
        {
            return Request('C', (char)dataType, null, 0, out _);
        }

        /// <summary>
        /// Saves the changed timer and counter presets (WQ) so that they are no longer reported as changed.
        /// </summary>
        public ResultCode ConfirmChangedTimerOrCounterPresetValues()
        {
            return Request('W', 'Q', "00000200", 0, out _);
        }

        /// <summary>
        /// Lifts the user program protection for now ('0') or sets it again ('1') with the 8-character protect code (WV).
        /// The protect code goes as it is: the protocol has no obfuscated form of it.
        /// </summary>
        public ResultCode EnableOrDisableUserProgramProtection(byte[] password, bool protection, bool isObfuscationSupported)
        {
            return Request('W', 'V', Encoding.Latin1.GetString(password).PadRight(8, '\0') + (protection ? "1" : "0"), 0, out _);
        }

        /// <summary>
        /// Logs the account in (RL): encrypted flag, user name byte count (2 hex), user name and password (2 hex a byte).
        /// The reply is the protection the account gets, as in RS: '0' none, '1' write, '3' read and write (refused).
        /// </summary>
        public ResultCode VerifyConnectionAccount(PLCConnectionAccount account)
        {
            byte[] username = Encoding.UTF8.GetBytes(account.Username);
            string data = (account.IsEncrypted ? "1" : "0") + username.Length.ToString("X2") + Convert.ToHexString(username) + Convert.ToHexString(Encoding.UTF8.GetBytes(account.Password));
            ResultCode result = Request('R', 'L', data, 1, out byte[] receive);
            if (result == ResultCode.Success && receive[4] != '0')
            {
                result = receive[4] == '1' ? ResultCode.AccessControlWriteProtected : ResultCode.AccessControlReadWriteProtected;
            }
            return result;
        }

        /// <summary>
        /// Reads the listed web pages (the PLC's "/" listing, with each folder's FileList or, where it is null, listed here)
        /// from drive targetDrive into savePath (made if missing), keeping their folders, oneTimePacketLength bytes a request.
        /// progress gets the file's number (from 1) and its percent.
        /// </summary>
        public ResultCode ReadHTMLData(string savePath, List<FileFolderInfo> files, Action<int, int> progress, int targetDrive, int oneTimePacketLength)
        {
            SDCardProtocol webPages = WebPages(targetDrive);
            List<string> paths = new List<string> { "/" };
            ResultCode result = ListWebPages(webPages, "/", files, paths);
            int fileNo = 0;
            for (int i = 0; result == ResultCode.Success && i < paths.Count; i++)
            {
                string pcPath = Path.Combine(savePath, paths[i].TrimStart('/'));
                if (paths[i].EndsWith("/"))
                {
                    try
                    {
                        Directory.CreateDirectory(pcPath);
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {
                        return ResultCode.FileError;
                    }
                    continue;
                }
                int number = ++fileNo;
                result = webPages.UploadDataFile(paths[i], pcPath, oneTimePacketLength, oneTimePacketLength > 128, percent => progress?.Invoke(number, percent));
            }
            return result;
        }

        /// <summary>
        /// Lists "/" of drive targetDrive (the PLC's own web pages) and reads them as above, 128 bytes a request.
        /// </summary>
        public ResultCode ReadHTMLData(string savePath, Action<int, int> progress, int targetDrive)
        {
            ResultCode result = WebPages(targetDrive).GetFolderAndFileList("/", out FileFolderInfo[] files, targetDrive);
            return result == ResultCode.Success ? ReadHTMLData(savePath, files.ToList(), progress, targetDrive, 128) : result;
        }

        /// <summary>
        /// Writes the folders and files under path to drive targetDrive from its root, 1024 bytes a request on an FC6A book
        /// standard type, else 128. On an FC6A with WebPageEditorSystemFilesToEdit set, only the files it names (as PLC paths,
        /// e.g. "/sub/page.htm") are written. progress gets the file's number (from 1) and its percent.
        /// </summary>
        public ResultCode WriteHTMLData(string path, Action<int, int> progress, int targetDrive, bool isFC6ABookStandard)
        {
            SDCardProtocol webPages = WebPages(targetDrive, isFC6ABookStandard ? 1024 : 128);
            string[] only = (this as FC6AProtocol)?.WebPageEditorSystemFilesToEdit;
            string[] entries;
            try
            {
                entries = Directory.GetFileSystemEntries(path, "*", SearchOption.AllDirectories);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return ResultCode.FileError;
            }

            // Ordinal order puts each folder before what it holds.
            int fileNo = 0;
            foreach (string entry in entries.OrderBy(e => e, StringComparer.Ordinal))
            {
                string plcPath = "/" + Path.GetRelativePath(path, entry).Replace('\\', '/');
                ResultCode result;
                if (Directory.Exists(entry))
                {
                    // A folder that is already there is refused as NoStorageNoPath, and kept.
                    result = webPages.MakeFolder(plcPath);
                    result = result == ResultCode.NoStorageNoPath ? ResultCode.Success : result;
                }
                else if (only != null && !only.Contains(plcPath))
                {
                    continue;
                }
                else
                {
                    int number = ++fileNo;
                    result = webPages.DownloadDataFile(entry, plcPath, percent => progress?.Invoke(number, percent));
                }
                if (result != ResultCode.Success)
                {
                    return result;
                }
            }
            return ResultCode.Success;
        }

        /// <summary>
        /// The storage requests (see SDCardProtocol) on this connection to drive targetDrive, where the PLC keeps its web pages.
        /// </summary>
        private SDCardProtocol WebPages(int targetDrive, int bytesPerRequest = 128)
        {
            return new SDCardProtocol { Connection = Connection, DeviceNo = DeviceNo, Drive = targetDrive, DownloadBytesPerRequest = bytesPerRequest };
        }

        /// <summary>
        /// Adds the PLC paths under folder of files to paths (a folder's ending in "/", before its contents); a folder without
        /// FileList is listed from the PLC. "." and ".." are left out.
        /// </summary>
        private static ResultCode ListWebPages(SDCardProtocol webPages, string folder, IEnumerable<FileFolderInfo> files, List<string> paths)
        {
            foreach (FileFolderInfo file in files.Where(f => f.Name != "." && f.Name != ".."))
            {
                string path = folder + file.Name;
                if (file.Type == FileFolderType.File)
                {
                    paths.Add(path);
                    continue;
                }
                paths.Add(path + "/");
                FileFolderInfo[] list = file.FileList;
                ResultCode result = list == null ? webPages.GetFolderAndFileList(path, out list, webPages.Drive) : ResultCode.Success;
                if (result == ResultCode.Success)
                {
                    result = ListWebPages(webPages, path + "/", list, paths);
                }
                if (result != ResultCode.Success)
                {
                    return result;
                }
            }
            return ResultCode.Success;
        }

        /// <summary>
        /// Most milliseconds that WriteFirmware waits for the PLC to answer again after it took the image.
        /// </summary>
        private const int FirmwareRestartTimeout = 60000;

        /// <summary>
        /// Stops the PLC (StopFailure if it will not stop), sends the system software image of the CPU module (target
        /// "C" and the module type as 2 digits), then reopens connection until the restarted PLC answers RS, within
        /// FirmwareRestartTimeout. The PLC takes an image that is not newer than its own only with force.
        /// </summary>
        public ResultCode WriteFirmware(string path, PLCType plcType, CPUType cpuType, bool force, Connection connection, Action<int, int> progress, CpuModuleTypes cpuModuleType)
        {
            ResultCode result = OperatePLC(PLCState.RunStopState.Stop, 3000);
            if (result == ResultCode.ChangePLCStatus_Timeout)
            {
                return ResultCode.StopFailure;
            }
            if (result == ResultCode.Success)
            {
                result = WriteFirmwareImage(path, "C" + ((int)cpuModuleType).ToString("D2"), force, progress);
            }
            for (Stopwatch stopwatch = Stopwatch.StartNew(); result == ResultCode.Success; Thread.Sleep(1000))
            {
                // Open closes the link first.
                if (connection.Open() == ResultCode.Success && ReadPLCOperatingStatus(out _) == ResultCode.Success)
                {
                    break;
                }
                if (stopwatch.ElapsedMilliseconds >= FirmwareRestartTimeout)
                {
                    return ResultCode.Timeout;
                }
            }
            return result;
        }

        /// <summary>
        /// Sends the PIC firmware image (target "P00"); progress gets the percent.
        /// </summary>
        public ResultCode WritePICFirmware(string path, Action<int> progress)
        {
            return WriteFirmwareImage(path, "P00", true, (block, percent) => progress?.Invoke(percent));
        }

        /// <summary>
        /// Sends a firmware image in WN requests, each: target (kind and 2 digits), force ('0'/'1'), image size and block
        /// offset (8 hex each), then the block, 2 hex a byte, so that a request carries at most PacketMax data characters.
        /// The PLC takes the image after its last block (ACK, no data). progress gets (block, percent).
        /// </summary>
        protected ResultCode WriteFirmwareImage(string path, string target, bool force, Action<int, int> progress)
        {
            byte[] image;
            try
            {
                image = System.IO.File.ReadAllBytes(path);
            }
            catch (System.IO.IOException)
            {
                return ResultCode.FileError;
            }
            string header = target + (force ? "1" : "0") + image.Length.ToString("X8");
            int blockSize = (PacketMax - header.Length - 8) / 2;
            ResultCode result;
            int offset = 0, block = 0;
            do
            {
                int length = Math.Min(blockSize, image.Length - offset);
                result = Request('W', 'N', header + offset.ToString("X8") + Convert.ToHexString(image, offset, length), 0, out _);
                offset += length;
                if (result == ResultCode.Success)
                {
                    progress?.Invoke(++block, offset * 100 / Math.Max(image.Length, 1));
                }
            }
            while (result == ResultCode.Success && offset < image.Length);
            return result;
        }
    }
}
