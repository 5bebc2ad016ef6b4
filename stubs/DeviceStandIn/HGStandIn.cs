// Stands in for an IDEC HG operator interface: its maintenance service on TCP (18-byte header + ENQ frame),
// with its mode, a project's user data, its data areas and its storage. Not the device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace DeviceStandIn
{
    public partial class HGStandIn : IDisposable
    {
        public int SeriesID = 0x34; // HG3G; 0x40-0x43 are the Linux series
        public string SystemVersion = "4.63";
        public string CommunicationVersion = "1.00";
        public string DriverVersion = "1.00";
        public string OSVersion = "1.00";

        public string ProjectName = "Project";
        public string[] UserNames = { "", "", "" };
        public string[] Passwords = { "", "", "" };
        public int LKCapacity;
        public int LKRCapacity;
        public string ZNVVersion = "1.001";

        /// <summary>1 running mode, 2 system mode.</summary>
        public int Mode = 1;
        public bool HasCard;
        public bool HasUSB;

        /// <summary>Data areas by data type: 2 data log, 3 alarm log, 4 operation log, 5 LKR/LK data.</summary>
        public Dictionary<int, List<string>> DataAreas = new Dictionary<int, List<string>>
        {
            [2] = new List<string>(), [3] = new List<string>(), [4] = new List<string>(), [5] = new List<string>()
        };

        public int Port { get; private set; }

        private TcpListener listener;

        public bool IsLinuxSeries
        {
            get { return SeriesID >= 0x40 && SeriesID <= 0x43; }
        }

        /// <summary>
        /// Listens on 127.0.0.1 (port 0 = a free port, see Port).
        /// </summary>
        public void Start(int port = 0)
        {
            listener = Program.Listen(port, Serve);
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    byte[] header = new byte[18];
                    while (true)
                    {
                        stream.ReadExactly(header);
                        byte[] frame = new byte[(header[2] << 8 | header[3]) - 18];
                        stream.ReadExactly(frame);
                        byte[] reply = Encoding.ASCII.GetBytes(Reply(Encoding.ASCII.GetString(frame)));
                        header[2] = (byte)((18 + reply.Length) >> 8);
                        header[3] = (byte)(18 + reply.Length);
                        stream.Write(header);
                        stream.Write(reply);
                    }
                }
                catch (Exception)
                {
                    // The tool closed the link.
                }
            }
        }

        private static string Bcc(string text)
        {
            return text.Aggregate(0, (bcc, c) => bcc ^ c).ToString("X2");
        }

        /// <summary>
        /// Reply frame: ACK/STX/NAK, device "00", status, data, BCC, CR.
        /// </summary>
        private static string Frame(char control, char status, string data)
        {
            string frame = control + "00" + status + data;
            return frame + Bcc(frame) + "\r";
        }

        private static string Ok(string data = "")
        {
            return Frame(data.Length > 0 ? '\x02' : '\x06', '0', data);
        }

        private static string Hex(string text, int length)
        {
            string hex = string.Concat(Encoding.UTF8.GetBytes(text).Select(b => b.ToString("X2")));
            return length < 0 ? hex : hex.PadRight(length, '0').Substring(0, length);
        }

        /// <summary>
        /// Answers a request frame: ENQ "00FF" command BCC CR.
        /// </summary>
        private string Reply(string frame)
        {
            int end = frame.Length - 3;
            if (end < 5 || frame[0] != '\x05' || frame[frame.Length - 1] != '\r' || Bcc(frame.Substring(0, end)) != frame.Substring(end, 2))
            {
                return Frame('\x15', '0', "00");
            }

            string command = frame.Substring(5, end - 5);
            string code = command.Length < 2 ? command : command.Substring(0, 2);
            lock (this)
            {
                switch (code)
                {
                    case "AA":
                        int mode = Convert.ToInt32(command.Substring(2), 16);
                        if (mode != 1 && mode != 2)
                        {
                            return Frame('\x06', '2', "06");
                        }
                        Mode = mode;
                        return Ok();
                    case "AB":
                        return Ok(SeriesID.ToString("X2") + new string('0', 18) + Version(SystemVersion) + Version(CommunicationVersion));
                    case "AC":
                        return Ok(Mode.ToString("X2"));
                    case "AD":
                        return Ok(UserData());
                    case "AE":
                        return Ok(DriverVersion);
                    case "AF":
                        int storage = Convert.ToInt32(command.Substring(2), 16);
                        bool present = storage == 0 || (storage == 3 ? HasUSB : HasCard);
                        return Ok(present ? "00" : "01");
                    case "BA":
                        return Initialize(Convert.ToInt32(command.Substring(2, 2), 16));
                    case "LA":
                        if (IsLinuxSeries)
                        {
                            return Ok(SystemInfoCDC());
                        }
                        break;
                }
            }
            return Frame('\x15', '0', "03");
        }

        /// <summary>
        /// "4.63" as sent: machine version 0 and the digits.
        /// </summary>
        private static string Version(string version)
        {
            return ("0" + version.Replace(".", "")).PadRight(4, '0').Substring(0, 4);
        }

        /// <summary>
        /// Clears the data areas of a data type (0xFF all, 0xFE all but LKR/LK); only in system mode.
        /// </summary>
        private string Initialize(int dataType)
        {
            if (Mode != 2)
            {
                return Frame('\x06', '2', "03");
            }
            if (!DataAreas.ContainsKey(dataType) && dataType != 0xFE && dataType != 0xFF)
            {
                return Frame('\x06', '2', "06");
            }
            foreach (KeyValuePair<int, List<string>> area in DataAreas)
            {
                if (area.Key == dataType || dataType == 0xFF || (dataType == 0xFE && area.Key != 5))
                {
                    area.Value.Clear();
                }
            }
            return Ok();
        }

        private int[] ZNVParts()
        {
            return ZNVVersion.Split('.').Select(int.Parse).ToArray();
        }

        /// <summary>
        /// The project's user data, 540 characters (the layout PDUserDataInfo.Deserialize reads).
        /// </summary>
        private string UserData()
        {
            StringBuilder data = new StringBuilder(new string('0', 28));
            data.Append(Hex(ProjectName, 100));
            for (int i = 0; i < 3; i++)
            {
                data.Append(i > 0 ? "0000" : "").Append(Hex(Passwords[i], 32)).Append(Hex(UserNames[i], 16));
            }
            data.Append(Passwords.Any(p => p.Length > 0) ? "01" : "00").Append('0', 6 + 64);
            data.Append(LKCapacity.ToString("X4")).Append(LKRCapacity.ToString("X4"));
            data.Append(ZNVParts()[0].ToString("X4")).Append(ZNVParts()[1].ToString("X2"));
            return data.Append('0', 174).ToString();
        }

        /// <summary>
        /// Answer to LA on a Linux-series target.
        /// </summary>
        private string SystemInfoCDC()
        {
            return new XElement("SystemInfoCDC",
                new XElement("ProjectName", Hex(ProjectName, -1)),
                new XElement("IsOpenPasswordDialog", Passwords.Any(p => p.Length > 0) ? 1 : 0),
                new XElement("L2fHash", ""),
                new XElement("LKCapacity", LKCapacity),
                new XElement("LKRCapacity", LKRCapacity),
                new XElement("SystemSoftVersion", SystemVersion),
                new XElement("OSVersion", OSVersion),
                new XElement("IsOSExist", 1),
                new XElement("CurrentOS", 2),
                new XElement("ZNVVersion", string.Format("0.{0:X2}.{1:X4}", ZNVParts()[1], ZNVParts()[0])),
                new XElement("ExternalFolderPath", "")).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// hg [--port 2537] [--series 34] [--system 4.63] [--comm 1.00] [--driver 1.00] [--os 1.00]
        /// [--project NAME] [--user1 NAME:PASSWORD] [--user2 ..] [--user3 ..] [--znv 1.001] [--lk N] [--lkr N] [--card] [--usb]
        /// </summary>
        public static int Run(string[] args)
        {
            HGStandIn hg = new HGStandIn();
            int port = 2537;
            for (int i = 0; i < args.Length; i++)
            {
                string value = (i + 1 < args.Length) ? args[i + 1] : "";
                switch (args[i])
                {
                    case "--card": hg.HasCard = true; continue;
                    case "--usb": hg.HasUSB = true; continue;
                    case "--port": port = int.Parse(value); break;
                    case "--series": hg.SeriesID = Convert.ToInt32(value, 16); break;
                    case "--system": hg.SystemVersion = value; break;
                    case "--comm": hg.CommunicationVersion = value; break;
                    case "--driver": hg.DriverVersion = value; break;
                    case "--os": hg.OSVersion = value; break;
                    case "--project": hg.ProjectName = value; break;
                    case "--znv": hg.ZNVVersion = value; break;
                    case "--lk": hg.LKCapacity = int.Parse(value); break;
                    case "--lkr": hg.LKRCapacity = int.Parse(value); break;
                    case "--user1":
                    case "--user2":
                    case "--user3":
                        string[] user = value.Split(':');
                        hg.UserNames[args[i][6] - '1'] = user[0];
                        hg.Passwords[args[i][6] - '1'] = user.Length > 1 ? user[1] : "";
                        break;
                    default:
                        Console.Error.WriteLine("unknown option " + args[i]);
                        return 2;
                }
                i++;
            }

            hg.Start(port);
            Console.WriteLine("HG stand-in (series {0:X2}) on 127.0.0.1:{1}", hg.SeriesID, hg.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
