// Stands in for an IDEC PLC (FC4A/FC5A MicroSmart, FT1A SmartAXIS, FC6A) on its maintenance protocol:
// it answers request frames (ENQ DEV CONT CMD TYPE DATA BCC CR) on TCP 127.0.0.1 from its own state
// (I/Q/M/R bits, forced outputs, timers, counters, D registers, clock, run/stop, protection). It is not the PLC.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    public partial class PLCStandIn : IDisposable
    {
        private const byte ENQ = 0x05;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;
        private const byte CR = 0x0D;

        /// <summary>
        /// PLC type byte that the status reply carries (e.g. 0x67 FC6A_C16E, 0x72-0x7E the NX types).
        /// </summary>
        public byte PLCType { get; set; }

        /// <summary>
        /// Own device number: frames for "FF" or this number are answered.
        /// </summary>
        public int DeviceNo { get; set; }

        /// <summary>
        /// TCP port; 0 before Start takes a free one.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Program protection character of the status reply ('0' none, '1' write, '2' read, '3' both).
        /// </summary>
        public char Protection { get; set; } = '0';

        /// <summary>
        /// Set when a timer or counter preset is written.
        /// </summary>
        public bool PresetChanged { get; set; }

        /// <summary>
        /// Access token that an NX type sends in its status reply.
        /// </summary>
        public byte[] AccessToken { get; set; } = Guid.NewGuid().ToByteArray().Take(4).ToArray();

        /// <summary>
        /// Difference between the PLC clock and this machine's clock.
        /// </summary>
        public TimeSpan ClockOffset { get; set; }

        // Bits indexed by operand number (I, Q, forced Q and M: last digit octal), words by operand number.
        public readonly bool[] I = new bool[10000], Q = new bool[10000], M = new bool[10000], R = new bool[256], ForcedQ = new bool[10000];
        public readonly ushort[] D = new ushort[10000], TimerPreset = new ushort[1024], TimerCurrent = new ushort[1024], CounterPreset = new ushort[512], CounterCurrent = new ushort[512];

        private TcpListener listener;

        /// <summary>
        /// A PLC of the given type; version is the version digits (240 = 2.40), kept with the revision in D8029 as RN sends it.
        /// </summary>
        public PLCStandIn(byte plcType = 0x67, int deviceNo = 0, int version = 100, int revision = 0)
        {
            PLCType = plcType;
            DeviceNo = deviceNo;
            D[8029] = (ushort)(Convert.ToInt32(version.ToString(), 16) | (revision << 12));
            SDCardInserted = true;
        }

        /// <summary>
        /// Run/stop: M8000.
        /// </summary>
        public bool Running
        {
            get { return M[8000]; }
            set { M[8000] = value; }
        }

        /// <summary>
        /// Options: --port N (default 2101), --type HEX (PLC type byte, default 67), --device N, --version DIGITS (e.g. 240), --revision N,
        /// --card FOLDER (the SD card; default a fresh temporary folder), --mac XX-XX-XX-XX-XX-XX (the IP search reply's MAC address).
        /// </summary>
        public static int Run(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i]] = args[i + 1];
            }
            string Option(string name, string value) => options.TryGetValue(name, out string given) ? given : value;

            PLCStandIn plc = new PLCStandIn(Convert.ToByte(Option("--type", "67"), 16), int.Parse(Option("--device", "0")), int.Parse(Option("--version", "100")), int.Parse(Option("--revision", "0")));
            plc.Port = int.Parse(Option("--port", "2101"));
            plc.SDCard = Option("--card", null);
            plc.MacAddress = Option("--mac", plc.MacAddress);
            plc.Start();
            plc.SetAccess(options);
            Console.WriteLine("PLC stand-in: type {0:X2}, device {1}, listening on 127.0.0.1:{2}, SD card {3}", plc.PLCType, plc.DeviceNo, plc.Port, plc.SDCard);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>
        /// Listens on 127.0.0.1:Port and serves each connection on its own thread; answers the IP search on UDP Port.
        /// </summary>
        public void Start()
        {
            listener = DeviceStandIn.Program.Listen(Port, client => { using (client) { Serve(client.GetStream()); } });
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            StartSearch();
        }

        public void Dispose()
        {
            listener?.Stop();
            search?.Close();
            DeleteTemporaryFolders();
        }

        /// <summary>
        /// Reads frames from stream until it closes and writes their replies. A frame ends at a CR after its BCC.
        /// </summary>
        public void Serve(Stream stream)
        {
            try
            {
                Stream input = new BufferedStream(stream);
                List<byte> frame = new List<byte>();
                int b;
                while ((b = input.ReadByte()) >= 0)
                {
                    frame.Add((byte)b);
                    if (b != CR || frame.Count < 4 || Bcc(frame, frame.Count - 3) != Encoding.Latin1.GetString(frame.ToArray(), frame.Count - 3, 2))
                    {
                        continue;
                    }
                    byte[] reply = Handle(frame.ToArray());
                    frame.Clear();
                    if (reply != null)
                    {
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (Exception)
            {
                // The client or the device went away.
            }
        }

        /// <summary>
        /// Answers one request frame from the state; null (no answer) for a frame to another device number.
        /// Commands are "CMD TYPE": later commands add a case here and their method in their own partial file.
        /// </summary>
        public byte[] Handle(byte[] frame)
        {
            string request = Encoding.Latin1.GetString(frame, 0, frame.Length - 3);
            lock (this)
            {
                if (request.Length > 3 && request[0] == ENQ && ContinueTransfer(request) is byte[] continued)
                {
                    return continued;
                }
            }
            if (request[0] != ENQ || request.Length < 6)
            {
                return Nak("01");
            }
            if (request.Substring(1, 2) != "FF" && request.Substring(1, 2) != DeviceNo.ToString("X2"))
            {
                return null;
            }
            char type = request[5];
            string data = request.Substring(6);
            lock (this)
            {
                try
                {
                    switch (request.Substring(4, 2))
                    {
                        case "RS":
                            return Status();
                        case "RN":
                            return Ack(D[8029].ToString("X4"));
                        case "RK":
                            return Ack(D[8023].ToString("X4") + D[8024].ToString("X4"));
                        case "Rx" or "Ry" or "Rm" or "Rr" or "Rh" or "Wx" or "Wy" or "Wm" or "Wr" or "Wh":
                            return ReadWriteBit(request[4], type, data);
                        case "RX" or "RY" or "RM" or "RR" or "RH" or "RT" or "Rt" or "RC" or "Rc" or "RD" or "RW":
                        case "WX" or "WY" or "WM" or "WR" or "WH" or "WT" or "Wt" or "WC" or "Wc" or "WD" or "WW":
                            return ReadWriteBytes(request[4], type, data);
                        case "FR" or "FU" or "Fu" or "FD" or "FM" or "FC" or "FF":
                            return Storage(type, data);
                        case "CZ" or "CE" or "CT" or "CC":
                            return Clear(type);
                        case "WQ":
                            return ConfirmPresets(data);
                        case "WV":
                            return ChangeProtection(data);
                        case "RL":
                            return Login(data);
                        case "Rn":
                            return Ack(MacAddress.Replace("-", ""));
                        case "WN":
                            return WriteFirmware(data);
                        case "RP" or "RB" or "Ro":
                            return ReadProgram(type, data);
                        case "WP" or "WB" or "Wo":
                            return WriteProgram(type, data);
                        default:
                            return Nak("03");
                    }
                }
                catch (Exception)
                {
                    // Operand, count or data that do not parse.
                    return Nak("04");
                }
            }
        }

        /// <summary>
        /// RS: run/stop, preset changed, protection, PLC type, then CRC and 16 block sums of the user program (zero while
        /// none is stored). An NX type sends, after 8 such characters, force state, D8005 (4 hex), D8006 (2 hex),
        /// remote I/O, programming method and the 4-byte access token.
        /// </summary>
        private byte[] Status()
        {
            bool isNX = 0x72 <= PLCType && PLCType <= 0x7E;
            string status = (Running ? "0" : "1") + (PresetChanged ? "1" : "0") + Protection + (char)PLCType + new string('0', isNX ? 8 : 36);
            if (isNX)
            {
                status += "0" + D[8005].ToString("X4") + (D[8006] & 0xFF).ToString("X2") + "00" + Encoding.Latin1.GetString(AccessToken);
            }
            return Ack(status);
        }

        /// <summary>
        /// 1-bit read (reply '0'/'1') or write (operand4 then '0'/'1') of x, y, m, r and h (forced outputs, as the library chooses).
        /// </summary>
        private byte[] ReadWriteBit(char cmd, char type, string data)
        {
            bool[] bits = Bits(type);
            int operand = int.Parse(data.Substring(0, 4));
            if (!IsOperand(type, operand) || operand >= bits.Length)
            {
                return Ng("06");
            }
            if (cmd == 'R')
            {
                return Ack(bits[operand] ? "1" : "0");
            }
            bits[operand] = data[4] == '1';
            return Ack("");
        }

        /// <summary>
        /// N-byte read or write: operand4, count2 (hex, 1-200) [, data 2 hex a byte]. Bits 8 operands a byte, lowest first;
        /// words high byte first; W is the clock (BCD year, month, day, day of week, hour, minute, second).
        /// </summary>
        private byte[] ReadWriteBytes(char cmd, char type, string data)
        {
            int operand = int.Parse(data.Substring(0, 4));
            int count = Convert.ToInt32(data.Substring(4, 2), 16);
            string hex = data.Substring(6);
            bool[] bits = Bits(type);
            ushort[] words = bits == null ? Words(type) : null;
            if (count < 1 || 200 < count || (words != null && count % 2 != 0) || hex.Length != (cmd == 'W' ? count * 2 : 0))
            {
                return Nak("04");
            }
            List<int> operands = new List<int>();
            for (int o = operand; operands.Count < (bits != null ? count * 8 : count / 2); o++)
            {
                if (IsOperand(type, o))
                {
                    operands.Add(o);
                }
            }
            if (!IsOperand(type, operand) || operands.Last() >= (bits != null ? bits.Length : words.Length))
            {
                return Ng("06");
            }
            if (!hex.All(Uri.IsHexDigit))
            {
                return Ng("10");
            }

            byte[] bytes = cmd == 'W' ? Convert.FromHexString(hex) : new byte[count];
            for (int i = 0; i < operands.Count; i++)
            {
                if (bits != null)
                {
                    if (cmd == 'W')
                    {
                        bits[operands[i]] = (bytes[i / 8] & (1 << (i % 8))) != 0;
                    }
                    else
                    {
                        bytes[i / 8] |= (byte)(bits[operands[i]] ? 1 << (i % 8) : 0);
                    }
                }
                else if (cmd == 'W')
                {
                    words[operands[i]] = (ushort)((bytes[i * 2] << 8) | bytes[i * 2 + 1]);
                }
            }
            if (cmd == 'R')
            {
                return Ack(bits != null ? Convert.ToHexString(bytes) : string.Concat(operands.Select(o => words[o].ToString("X4"))));
            }
            if (type == 'W')
            {
                try
                {
                    int[] clock = words.Select(w => int.Parse(w.ToString("X"))).ToArray();
                    ClockOffset = new DateTime(2000 + clock[0], clock[1], clock[2], clock[4], clock[5], clock[6]) - DateTime.Now;
                }
                catch (Exception)
                {
                    return Ng("08");
                }
            }
            PresetChanged |= type == 'T' || type == 'C';
            return Ack("");
        }

        private bool[] Bits(char type)
        {
            switch (char.ToUpper(type))
            {
                case 'X':
                    return I;
                case 'Y':
                    return Q;
                case 'M':
                    return M;
                case 'R':
                    return R;
                case 'H':
                    return ForcedQ;
                default:
                    return null;
            }
        }

        private ushort[] Words(char type)
        {
            switch (type)
            {
                case 'T':
                    return TimerPreset;
                case 't':
                    return TimerCurrent;
                case 'C':
                    return CounterPreset;
                case 'c':
                    return CounterCurrent;
                case 'D':
                    return D;
                default: // 'W', the clock
                    DateTime now = DateTime.Now + ClockOffset;
                    return new[] { now.Year % 100, now.Month, now.Day, (int)now.DayOfWeek, now.Hour, now.Minute, now.Second }.Select(v => (ushort)Convert.ToInt32(v.ToString(), 16)).ToArray();
            }
        }

        /// <summary>
        /// Whether the operand number exists: I, Q, forced Q and M numbers end in an octal digit.
        /// </summary>
        private static bool IsOperand(char type, int operand)
        {
            return "XYMHxymh".IndexOf(type) < 0 || operand % 10 < 8;
        }

        private byte[] Ack(string data)
        {
            return Reply(ACK, "0" + data);
        }

        private byte[] Ng(string code)
        {
            return Reply(ACK, "2" + code);
        }

        private byte[] Nak(string code)
        {
            return Reply(NAK, "0" + code);
        }

        /// <summary>
        /// ACK or NAK, own device number, then the reply code and data, BCC and CR.
        /// </summary>
        private byte[] Reply(byte head, string codeAndData)
        {
            List<byte> reply = new List<byte> { head };
            reply.AddRange(Encoding.Latin1.GetBytes(DeviceNo.ToString("X2") + codeAndData));
            reply.AddRange(Encoding.Latin1.GetBytes(Bcc(reply, reply.Count)));
            reply.Add(CR);
            return reply.ToArray();
        }

        private static string Bcc(List<byte> frame, int count)
        {
            return frame.Take(count).Aggregate((byte)0, (bcc, b) => (byte)(bcc ^ b)).ToString("X2");
        }
    }
}
