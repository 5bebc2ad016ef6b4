/*
 * Translates generic operand calls into this protocol's data-type codes and adds its own user
 * program transfer for models whose program area has a fixed size. The bit and byte accessors use
 * lookup tables and pass results to the base data-type overloads. Program reads and writes first
 * call isFixedSizeUserProgram, which queries the PLC's operating status and system program
 * version. Fixed-size models go through this class's overrides with the FT1A/FT6A code, where
 * program bytes travel as hex text. Variable-size models bypass those overrides by calling the
 * base versions directly. CalcProgramSize supplies per-model area sizes for fixed-size reads.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace Communications
{
    class FC5ABrickFC4AProtocol : PLCProtocol
    {
        /// <summary>
        /// Maps the operand kind through the eight-entry bit table and passes it to the base
        /// data-type Write1Bit. Unknown operands return ArgumentError without any traffic.
        /// </summary>
        public override ResultCode Write1Bit(OperandTypeReadWrite1Bit operandType, int deviceNo, bool writeBit)
        {
            DataTypeReadWrite1Bit dataType;
            switch (operandType)
            {
                case OperandTypeReadWrite1Bit.Inputs:
                    dataType = DataTypeReadWrite1Bit.Inputs;
                    break;

                case OperandTypeReadWrite1Bit.Outputs:
                    dataType = DataTypeReadWrite1Bit.Outputs;
                    break;

                // As in the other bit-level paths, internal relays take the FT1A code.
                case OperandTypeReadWrite1Bit.InternalRelay:
                    dataType = DataTypeReadWrite1Bit.InternalRelayFT1A;
                    break;

                case OperandTypeReadWrite1Bit.ShiftRegister:
                    dataType = DataTypeReadWrite1Bit.ShiftRegister;
                    break;

                case OperandTypeReadWrite1Bit.ForcedInputs:
                    dataType = DataTypeReadWrite1Bit.ForcedInputs;
                    break;

                case OperandTypeReadWrite1Bit.EnableDisableForceInputs:
                    dataType = DataTypeReadWrite1Bit.EnableDisableForceInputs;
                    break;

                case OperandTypeReadWrite1Bit.ForcedOutputs:
                    dataType = DataTypeReadWrite1Bit.ForcedOutputs;
                    break;

                case OperandTypeReadWrite1Bit.EnableDisableForceOutputs:
                    dataType = DataTypeReadWrite1Bit.EnableDisableForceOutputs;
                    break;

                default:
                    return ResultCode.ArgumentError;

            }

            return Write1Bit(dataType, deviceNo, writeBit);
        }

        /// <summary>
        /// Uses the same table for reads. Only the forwarded call assigns readBit, so on
        /// ArgumentError it keeps the caller's value.
        /// </summary>
        public override ResultCode Read1Bit(OperandTypeReadWrite1Bit operandType, int operandNo, ref bool readBit)
        {
            DataTypeReadWrite1Bit dataType;
            switch (operandType)
            {
                case OperandTypeReadWrite1Bit.Inputs:
                    dataType = DataTypeReadWrite1Bit.Inputs;
                    break;

                case OperandTypeReadWrite1Bit.Outputs:
                    dataType = DataTypeReadWrite1Bit.Outputs;
                    break;

                case OperandTypeReadWrite1Bit.InternalRelay:
                    dataType = DataTypeReadWrite1Bit.InternalRelayFT1A;
                    break;

                case OperandTypeReadWrite1Bit.ShiftRegister:
                    dataType = DataTypeReadWrite1Bit.ShiftRegister;
                    break;

                case OperandTypeReadWrite1Bit.ForcedInputs:
                    dataType = DataTypeReadWrite1Bit.ForcedInputs;
                    break;

                case OperandTypeReadWrite1Bit.EnableDisableForceInputs:
                    dataType = DataTypeReadWrite1Bit.EnableDisableForceInputs;
                    break;

                case OperandTypeReadWrite1Bit.ForcedOutputs:
                    dataType = DataTypeReadWrite1Bit.ForcedOutputs;
                    break;

                case OperandTypeReadWrite1Bit.EnableDisableForceOutputs:
                    dataType = DataTypeReadWrite1Bit.EnableDisableForceOutputs;
                    break;

                default:
                    return ResultCode.ArgumentError;

            }

            return Read1Bit(dataType, operandNo, ref readBit);
        }

        /// <summary>
        /// Accepts sixteen operand kinds. Internal relays and data registers map to FT1A codes and
        /// extra data registers to the FC5A code; all other codes share the operand's name.
        /// </summary>
        public override ResultCode WriteNBytes(OperandTypeReadWriteNBytes operandType, int operandNo, byte[] writeData)
        {
            DataTypeReadWriteNBytes dataType;

            switch (operandType)
            {
                case OperandTypeReadWriteNBytes.Inputs:
                    dataType = DataTypeReadWriteNBytes.Inputs;
                    break;

                case OperandTypeReadWriteNBytes.Outputs:
                    dataType = DataTypeReadWriteNBytes.Outputs;
                    break;

                case OperandTypeReadWriteNBytes.InternalRelay:
                    dataType = DataTypeReadWriteNBytes.InternalRelayFT1A;
                    break;

                case OperandTypeReadWriteNBytes.ForcedInputs:
                    dataType = DataTypeReadWriteNBytes.ForcedInputs;
                    break;

                case OperandTypeReadWriteNBytes.EnableDisableForceInputs:
                    dataType = DataTypeReadWriteNBytes.EnableDisableForceInputs;
                    break;

                case OperandTypeReadWriteNBytes.ForcedOutputs:
                    dataType = DataTypeReadWriteNBytes.ForcedOutputs;
                    break;

                case OperandTypeReadWriteNBytes.EnableDisableForceOutputs:
                    dataType = DataTypeReadWriteNBytes.EnableDisableForceOutputs;
                    break;

                case OperandTypeReadWriteNBytes.ShiftRegister:
                    dataType = DataTypeReadWriteNBytes.ShiftRegister;
                    break;

                case OperandTypeReadWriteNBytes.TimersPreset:
                    dataType = DataTypeReadWriteNBytes.TimersPreset;
                    break;

                case OperandTypeReadWriteNBytes.TimersCurrent:
                    dataType = DataTypeReadWriteNBytes.TimersCurrent;
                    break;

                case OperandTypeReadWriteNBytes.CountersPreset:
                    dataType = DataTypeReadWriteNBytes.CountersPreset;
                    break;

                case OperandTypeReadWriteNBytes.CountersCurrent:
                    dataType = DataTypeReadWriteNBytes.CountersCurrent;
                    break;

                case OperandTypeReadWriteNBytes.DataRegisters:
                    dataType = DataTypeReadWriteNBytes.DataRegistersFT1A;
                    break;

                case OperandTypeReadWriteNBytes.Clock:
                    dataType = DataTypeReadWriteNBytes.Clock;
                    break;

                case OperandTypeReadWriteNBytes.AnalogInputs:
                    dataType = DataTypeReadWriteNBytes.AnalogInputs;
                    break;

                case OperandTypeReadWriteNBytes.ExtraDataRegisters:
                    dataType = DataTypeReadWriteNBytes.ExtraDataRegistersFC5A;
                    break;

                default:
                    return ResultCode.ArgumentError;
            }

            return WriteNBytes(dataType, operandNo, writeData);
        }

        /// <summary>
        /// Read counterpart of WriteNBytes with an identical table. readData is passed by ref so
        /// the base overload can set the caller's array reference.
        /// </summary>
        public override ResultCode ReadNBytes(OperandTypeReadWriteNBytes operandType, int operandNo, ref byte[] readData)
        {
            DataTypeReadWriteNBytes dataType;

            switch (operandType)
            {
                case OperandTypeReadWriteNBytes.Inputs:
                    dataType = DataTypeReadWriteNBytes.Inputs;
                    break;

                case OperandTypeReadWriteNBytes.Outputs:
                    dataType = DataTypeReadWriteNBytes.Outputs;
                    break;

                case OperandTypeReadWriteNBytes.InternalRelay:
                    dataType = DataTypeReadWriteNBytes.InternalRelayFT1A;
                    break;

                case OperandTypeReadWriteNBytes.ForcedInputs:
                    dataType = DataTypeReadWriteNBytes.ForcedInputs;
                    break;

                case OperandTypeReadWriteNBytes.EnableDisableForceInputs:
                    dataType = DataTypeReadWriteNBytes.EnableDisableForceInputs;
                    break;

                case OperandTypeReadWriteNBytes.ForcedOutputs:
                    dataType = DataTypeReadWriteNBytes.ForcedOutputs;
                    break;

                case OperandTypeReadWriteNBytes.EnableDisableForceOutputs:
                    dataType = DataTypeReadWriteNBytes.EnableDisableForceOutputs;
                    break;

                case OperandTypeReadWriteNBytes.ShiftRegister:
                    dataType = DataTypeReadWriteNBytes.ShiftRegister;
                    break;

                case OperandTypeReadWriteNBytes.TimersPreset:
                    dataType = DataTypeReadWriteNBytes.TimersPreset;
                    break;

                case OperandTypeReadWriteNBytes.TimersCurrent:
                    dataType = DataTypeReadWriteNBytes.TimersCurrent;
                    break;

                case OperandTypeReadWriteNBytes.CountersPreset:
                    dataType = DataTypeReadWriteNBytes.CountersPreset;
                    break;

                case OperandTypeReadWriteNBytes.CountersCurrent:
                    dataType = DataTypeReadWriteNBytes.CountersCurrent;
                    break;

                case OperandTypeReadWriteNBytes.DataRegisters:
                    dataType = DataTypeReadWriteNBytes.DataRegistersFT1A;
                    break;

                case OperandTypeReadWriteNBytes.Clock:
                    dataType = DataTypeReadWriteNBytes.Clock;
                    break;

                case OperandTypeReadWriteNBytes.AnalogInputs:
                    dataType = DataTypeReadWriteNBytes.AnalogInputs;
                    break;

                case OperandTypeReadWriteNBytes.ExtraDataRegisters:
                    dataType = DataTypeReadWriteNBytes.ExtraDataRegistersFC5A;
                    break;

                default:
                    return ResultCode.ArgumentError;

            }

            return ReadNBytes(dataType, operandNo, ref readData);
        }

        /// <summary>
        /// Binary mode is rejected before any traffic. Otherwise the PLC is queried twice, for
        /// status and version, before the program request, and the answer picks the format code.
        /// </summary>
        public override ResultCode ReadUserProgram(TransferMode transferMode, PLCType plcType, string saveUserProgramFilePath, Action<int> progress = null)
        {
            if (transferMode == TransferMode.Binary)
            {
                return ResultCode.ArgumentError;
            }
            else
            {
                // プログラム固定サイズ判定
                ResultCode result = isFixedSizeUserProgram(plcType, out bool fixedSize);
                // A failure in either query is returned unchanged, and no file is created.
                if (result != ResultCode.Success)
                {
                    return result;
                }

                // ユーザーPGサイズが固定読み込みとサイズ可変読み込みで命令コードが変わる
                if (fixedSize == true)
                {
                    // This plain call dispatches virtually to the data-type override in this
                    // class.
                    return ReadUserProgram(DataTypeReadWriteUserProgram.ASCIIFormatFT1AFT6A, plcType, saveUserProgramFilePath, progress);
                }
                else
                {
                    // The base. prefix skips this class's override, so variable-size programs use
                    // the base class transfer with the plain ASCII code.
                    return base.ReadUserProgram(DataTypeReadWriteUserProgram.ASCIIFormat, plcType, saveUserProgramFilePath, progress);
                }
            }
        }

        /// <summary>
        /// Reads the program in two stages. First a '1' request carries the model byte and the text
        /// 0000FFFF, and its reply is parsed for the program size. Then a '0' request fetches the
        /// program body, which is written to saveUserProgramPath.
        /// </summary>
        protected override ResultCode ReadUserProgram(DataTypeReadWriteUserProgram dataType, PLCType plcType, string saveUserProgramPath, Action<int> progress = null)
        {
            // Set once the output file exists and cleared only after the data is written. The
            // finally block therefore deletes a partial file on every early return or exception in
            // between.
            bool isCreatedFile = false;
            try
            {
                List<byte> toSend = new List<byte>();
                toSend.Add((byte)plcType);
                toSend.AddRange(Encoding.ASCII.GetBytes("0000FFFF"));

                byte[] command = MakeRequestCommand('1', 'R', (char)dataType, toSend.ToArray());
                // A send failure returns before the file is created, so nothing needs deleting.
                var result = Connection.Send(command, command.Length);
                if (result != ResultCode.Success)
                {
                    return result;
                }

                // The reply lands in receive. The byte at index 3 flags the outcome, and '2' is
                // treated as a rejection.
                result = ReadReplyContinuation(out byte[] receive, 9);
                if (result != ResultCode.Success)
                {
                    return result;
                }

                // On rejection, the two characters after the flag pick the error: "14" gives
                // NoProject and anything else gives CommunicationError.
                if (receive[3] == '2')
                {
                    if (receive[4] == '1' && receive[5] == '4')
                    {
                        return ResultCode.NoProject;
                    }
                    else
                    {
                        return ResultCode.CommunicationError;
                    }
                }

                // ユーザーPGは冒頭の1文字は圧縮フラグ
                int programSize = Int32.Parse(Encoding.ASCII.GetString(receive, 5, 8), NumberStyles.HexNumber);

                // プログラムコード(システムPGは除く)は含まれないので、
                // それぞれのサイズを足し合わせて総サイズを求める。
                programSize += CalcProgramSize(plcType);

                // ASCII送信形式の場合はコメントコードも含めると
                // ユーザプログラムのバイト数 × 2 となる
                if (dataType == DataTypeReadWriteUserProgram.ASCIIFormatFT1AFT6A)
                {
                    // The size is eight hex characters starting at index 5, plus the model's area
                    // sizes, doubled for FT1A/FT6A. Example: "00000100" is 256, plus 432 for
                    // FC4A_C10 gives 688, doubled to 1376 characters. If the field is not hex or
                    // the reply is too short, an exception is thrown and caught as OtherError.
                    programSize *= 2;
                }

                // まだ開始前なので 0% とする
                if (progress != null)
                {
                    // 0 is reported only when a callback was given. 100 follows only after the
                    // file has been written.
                    progress(0);
                }

                // FileMode.Create overwrites any existing file at the path. If the read then
                // fails, the finally block removes it.
                using (FileStream stream = new FileStream(saveUserProgramPath, FileMode.Create))
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    isCreatedFile = true;

                    // The '0' request carries no payload and asks for the program body sized
                    // above.
                    command = MakeRequestCommand('0', 'R', null);
                    result = Connection.Send(command, command.Length);
                    if (result != ResultCode.Success)
                    {
                        return result;
                    }

                    // The computed total is passed to the reply reader, so both the size field and
                    // CalcProgramSize affect this read.
                    result = ReadReplyContinuation(out receive, programSize);
                    if (result != ResultCode.Success)
                    {
                        return result;
                    }

                    byte[] writeByte;
                    // フォーマットがFT1A/FT6Aは2Byteで送られるので1Byteに変換
                    if (dataType == DataTypeReadWriteUserProgram.ASCIIFormatFT1AFT6A)
                    {
                        // Data starts at index 4. For FT1A/FT6A, each pair of hex characters
                        // becomes one byte: the characters "3F" at indexes 4 and 5 give 0x3F, so
                        // 1376 characters yield 688 bytes. A non-hex pair throws, and the
                        // exception is caught below as OtherError.
                        writeByte = new byte[programSize / 2];
                        for (int i = 0; i < writeByte.Length; ++i)
                        {
                            writeByte[i] = Byte.Parse(Encoding.ASCII.GetString(receive, 4 + i * 2, 2), NumberStyles.HexNumber);
                        }
                    }
                    else
                    {
                        writeByte = new byte[programSize];
                        // For other formats, programSize raw bytes are copied starting at index 4.
                        // A reply shorter than that throws, and the exception is caught as
                        // OtherError.
                        Array.Copy(receive, 4, writeByte, 0, programSize);
                    }
                    writer.Write(writeByte);

                    if (progress != null)
                    {
                        progress(100);
                    }
                    // Clearing the flag here is what keeps the finished file. Any return above
                    // this point leaves the flag set, so the file is deleted.
                    isCreatedFile = false;

                }
            }
            catch (IOException)
            {
                // An IOException from creating or writing the file becomes FileError, and the
                // finally block still runs.
                return ResultCode.FileError;
            }
            catch
            {
                // Every other exception becomes OtherError, including parse or index errors from a
                // malformed reply.
                return ResultCode.OtherError;
            }
            finally
            {
                if (isCreatedFile)
                {
                    // Removes the partial or overwritten file left by a failed read.
                    System.IO.File.Delete(saveUserProgramPath);
                }
            }
            return ResultCode.Success;
        }

        /// <summary>
        /// Uses the same dispatch as ReadUserProgram. It rejects Binary, queries the PLC to decide
        /// between fixed and variable size, then calls either this class's override or the base
        /// one.
        /// </summary>
        public override ResultCode WriteUserProgram(TransferMode transferMode, PLCType plcType, string writeUserProgramFilePath, Action<int> progress = null)
        {
            if (transferMode == TransferMode.Binary)
            {
                return ResultCode.ArgumentError;
            }

            // プログラム固定サイズ判定
            ResultCode result = isFixedSizeUserProgram(plcType, out bool fixedSize);
            if (result != ResultCode.Success)
            {
                return result;
            }

            // ユーザーPGサイズが固定書き込みとサイズ可変書き込みで命令コードが変わる
            if (fixedSize == true)
            {
                // Dispatches virtually to the data-type override below, which hex-encodes the
                // file.
                return WriteUserProgram(DataTypeReadWriteUserProgram.ASCIIFormatFT1AFT6A, plcType, writeUserProgramFilePath, progress);
            }
            else
            {
                // The base. prefix bypasses the override below, so variable-size writes never
                // hex-encode.
                return base.WriteUserProgram(DataTypeReadWriteUserProgram.ASCIIFormat, plcType, writeUserProgramFilePath, progress);
            }
        }

        /// <summary>
        /// Writes the program in two stages. First a '1' request announces the model and the file
        /// length as eight uppercase hex digits; a 688-byte file gives "000002B0". After an
        /// accepted reply, the whole file is sent in one '0' request.
        /// </summary>
        protected override ResultCode WriteUserProgram(DataTypeReadWriteUserProgram dataType, PLCType plcType, string writeUserProgramPath, Action<int> progress = null)
        {
            try
            {
                FileInfo targetFileInfo = new FileInfo(writeUserProgramPath);
                // A missing file returns FileError before anything is sent.
                if (!targetFileInfo.Exists)
                {
                    return ResultCode.FileError;
                }

                List<byte> toSend = new List<byte>();
                toSend.Add((byte)plcType);
                toSend.AddRange(Encoding.ASCII.GetBytes(String.Format("{0:X8}", targetFileInfo.Length)));

                byte[] command = MakeRequestCommand('1', 'W', (char)dataType, toSend.ToArray());
                var result = Connection.Send(command, command.Length);
                if (result != ResultCode.Success)
                {
                    return result;
                }

                result = ReadReplyContinuation(out byte[] receive, 0);
                if (result != ResultCode.Success)
                {
                    return result;
                }

                // A '2' at index 3 means the PLC refused the announced write, so no data is sent.
                if (receive[3] == '2')
                {
                    return ResultCode.CommunicationError;
                }

                // まだ開始前なので 0% とする
                if (progress != null)
                {
                    progress(0);
                }

                // The file is opened read-only. The byte count used below is the length FileInfo
                // captured before the first request.
                using (FileStream stream = new FileStream(writeUserProgramPath, FileMode.Open, FileAccess.Read))
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    toSend.Clear();
                    byte[] readBlock = reader.ReadBytes((int)targetFileInfo.Length);
                    // For FT1A/FT6A, each byte becomes two uppercase hex characters (0x0A gives
                    // "0A"), so the payload is twice the file length. The length announced earlier
                    // stays the byte count, just as the read path doubles the reported size for
                    // this format.
                    if (dataType == DataTypeReadWriteUserProgram.ASCIIFormatFT1AFT6A)
                    {
                        foreach (byte b in readBlock)
                        {
                            toSend.AddRange(Encoding.ASCII.GetBytes(String.Format("{0:X2}", b)));
                        }
                    }
                    else
                    {
                        toSend.AddRange(readBlock);
                    }

                    // This continuation request has no sub-codes and carries the entire payload in
                    // one send.
                    command = MakeRequestCommand('0', null, null, toSend.ToArray());
                    result = Connection.Send(command, command.Length);
                    if (result != ResultCode.Success)
                    {
                        return result;
                    }

                    result = ReadReplyContinuation(out receive, 0);
                    if (result != ResultCode.Success)
                    {
                        return result;
                    }

                    // The second reply is checked the same way: a '2' at index 3 becomes
                    // CommunicationError, and progress never reaches 100.
                    if (receive[3] == '2')
                    {
                        return ResultCode.CommunicationError;
                    }

                    if (progress != null)
                    {
                        progress(100);
                    }
                }
            }
            catch (IOException)
            {
                // This method never creates a file, so a file error leaves nothing to clean up.
                return ResultCode.FileError;
            }
            catch
            {
                return ResultCode.OtherError;
            }
            return ResultCode.Success;
        }

        /// <summary>
        /// Returns true for any PLCType outside the six listed FC5A models, so values that are not
        /// FC4A models also give true.
        /// </summary>
        private bool isFC4A(PLCType plcType)
        {
            return plcType != PLCType.FC5A_C10
                   && plcType != PLCType.FC5A_C16
                   && plcType != PLCType.FC5A_D12
                   && plcType != PLCType.FC5A_C24
                   && plcType != PLCType.FC5A_D32
                   && plcType != PLCType.FC5A_D16R;
        }

        /// <summary>
        /// fixedSize is set to false first, so the out parameter has a value on every error return.
        /// </summary>
        private ResultCode isFixedSizeUserProgram(PLCType plcType, out bool fixedSize)
        {
            fixedSize = false;

            // モード取得
            ResultCode result = ReadPLCOperatingStatus(out PLCState plcMode);
            if (result != ResultCode.Success)
            {
                // A failed status query ends the check before the version is requested.
                return result;
            }

            // システムプログラムバージョン取得
            result = ReadPLCSystemProgramVersion(out int systemProgramVersion);
            if (result != ResultCode.Success)
            {
                return result;
            }
            // The version is read as a number whose hex digits spell a decimal version: 0x240
            // prints as "240" and parses to 240, and 0x239 gives 239. A digit from A to F makes
            // TryParse fail, which is reported as CommunicationError for every model.
            if (Int32.TryParse(systemProgramVersion.ToString("X3"), out systemProgramVersion) == false)
            {
                return ResultCode.CommunicationError;
            }

            // 判定規格
            // FC5A
            //   C10/C16/C24
            //     Ver2.40未満 : サイズ固定
            //     Ver2.40以上 : サイズ可変
            // FC4A全機種 : サイズ固定
            switch (plcType)
            {
                case PLCType.FC5A_C10:
                case PLCType.FC5A_C16:
                case PLCType.FC5A_C24:
                    // Only C10, C16 and C24 compare against 240. Below 240 the size is fixed; at
                    // 240 or above it is variable.
                    fixedSize = 240 > systemProgramVersion ? true : false;
                    break;

                default:
                    // Every other model is treated as fixed, including the FC5A D types, even
                    // though the version was fetched and checked for them too.
                    fixedSize = true;
                    break;
            }

            return ResultCode.Success;
        }

        /// <summary>
        /// Adds five per-model area sizes, with the system part fixed at 16 for every model.
        /// ReadUserProgram adds the result to the size the PLC reports.
        /// </summary>
        private int CalcProgramSize(PLCType plcType)
        {
            int sysPgMaxByte = 16;   // SYS1.PG + SYS2.PG
            int cmntMaxByte;         // ForW.PG
            int cmntSubMaxByte;
            int tableMaxByte;
            int ladPgMaxByte;        // LAD.PG

            switch (plcType)
            {
                // For D12: 16 + 512 + 512 + 32 + 1680 = 2752.
                case PLCType.FC5A_D12:
                    cmntMaxByte = 512;
                    cmntSubMaxByte = 512;
                    ladPgMaxByte = 1680;
                    tableMaxByte = 32;
                    break;

                // For D32 and D16R: 16 + 512 + 512 + 32 + 192 = 1264.
                case PLCType.FC5A_D32:
                case PLCType.FC5A_D16R:
                    cmntMaxByte = 512;
                    cmntSubMaxByte = 512;
                    ladPgMaxByte = 192;
                    tableMaxByte = 32;
                    break;

                // For FC4A C10: 16 + 96 + 96 + 130 + 94 = 432.
                case PLCType.FC4A_C10:
                    cmntMaxByte = 96;
                    cmntSubMaxByte = 96;
                    tableMaxByte = 130;
                    ladPgMaxByte = 94;
                    break;

                // For these FC4A models: 16 + 300 + 300 + 258 + 94 = 968.
                case PLCType.FC4A_C16:
                case PLCType.FC4A_D20:
                case PLCType.FC4A_C24:
                case PLCType.FC4A_D40:
                case PLCType.FC4A_D20R:
                    cmntMaxByte = 300;
                    cmntSubMaxByte = 300;
                    tableMaxByte = 258;
                    ladPgMaxByte = 94;
                    break;

                // Any other type, including FC5A C10/C16/C24: 16 + 768 + 768 + 258 + 126 = 1936.
                default:
                    cmntMaxByte = 768;
                    cmntSubMaxByte = 768;
                    tableMaxByte = 258;
                    ladPgMaxByte = 126;
                    break;
            }

            return sysPgMaxByte + cmntMaxByte + cmntSubMaxByte + tableMaxByte + ladPgMaxByte;
        }
    }
}
