// Stands in for an IDEC PLC's clears, preset confirmation, program protection and connection accounts
// (C, WQ, WV, RL), and for its serial or USB port: it serves a serial device (e.g. one end of a socat pty pair)
// with the same answers as on TCP. It is not the PLC.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    public partial class PLCStandIn
    {
        /// <summary>
        /// Timer and counter presets of the user program: CT and CC bring them back, WQ saves the changed presets into them.
        /// </summary>
        public readonly ushort[] ProgramTimerPreset = new ushort[1024], ProgramCounterPreset = new ushort[512];

        /// <summary>
        /// Protection set in the Function Area Settings: WV '1' sets it again, WV '0' lifts it for now.
        /// </summary>
        public char ProtectionSetting { get; set; } = '0';

        /// <summary>
        /// Protect code of the user program (up to 8 characters).
        /// </summary>
        public string ProtectCode { get; set; } = "";

        /// <summary>
        /// Connection accounts by user name: password and whether the account may only read.
        /// </summary>
        public readonly Dictionary<string, (string Password, bool ReadOnly)> Accounts = new Dictionary<string, (string Password, bool ReadOnly)>();

        /// <summary>
        /// Options of Run: --protect CODE:LEVEL (LEVEL as in RS), --accounts NAME:PASSWORD:ro|rw[,...], --serial PATH (served too).
        /// </summary>
        private void SetAccess(Dictionary<string, string> options)
        {
            if (options.TryGetValue("--protect", out string protect))
            {
                ProtectCode = protect.Split(':')[0];
                Protection = ProtectionSetting = protect.Split(':')[1][0];
            }
            if (options.TryGetValue("--accounts", out string accounts))
            {
                foreach (string[] account in accounts.Split(',').Select(a => a.Split(':')))
                {
                    Accounts[account[0]] = (account[1], account[2] == "ro");
                }
            }
            if (options.TryGetValue("--serial", out string serial))
            {
                ServeSerial(serial);
            }
        }

        /// <summary>
        /// Serves the serial device at path on its own thread until the device goes away.
        /// </summary>
        public void ServeSerial(string path)
        {
            FileStream device = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 0);
            new Thread(() => { using (device) { Serve(device); } }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// CZ clears X, Y, M, R, timer and counter current values and D (not the special M and D from 8000);
        /// CE clears the error codes D8005 and D8006; CT and CC bring back the presets of the program.
        /// </summary>
        private byte[] Clear(char type)
        {
            switch (type)
            {
                case 'Z':
                    Array.Clear(I);
                    Array.Clear(Q);
                    Array.Clear(M, 0, 8000);
                    Array.Clear(R);
                    Array.Clear(TimerCurrent);
                    Array.Clear(CounterCurrent);
                    Array.Clear(D, 0, 8000);
                    break;
                case 'E':
                    D[8005] = D[8006] = 0;
                    break;
                default:
                    Array.Copy(type == 'T' ? ProgramTimerPreset : ProgramCounterPreset, Words(type), Words(type).Length);
                    PresetChanged = !TimerPreset.SequenceEqual(ProgramTimerPreset) || !CounterPreset.SequenceEqual(ProgramCounterPreset);
                    break;
            }
            return Ack("");
        }

        /// <summary>
        /// WQ 00000200: saves the changed presets as those of the program.
        /// </summary>
        private byte[] ConfirmPresets(string data)
        {
            if (data != "00000200")
            {
                return Nak("04");
            }
            Array.Copy(TimerPreset, ProgramTimerPreset, TimerPreset.Length);
            Array.Copy(CounterPreset, ProgramCounterPreset, CounterPreset.Length);
            PresetChanged = false;
            return Ack("");
        }

        /// <summary>
        /// WV: protect code (8 characters, padded with 00h), then '0' (lift the protection) or '1' (set it again). A wrong code is NG 05.
        /// </summary>
        private byte[] ChangeProtection(string data)
        {
            if (data.Substring(0, 8) != ProtectCode.PadRight(8, '\0'))
            {
                return Ng("05");
            }
            Protection = data[8] == '1' ? ProtectionSetting : '0';
            return Ack("");
        }

        /// <summary>
        /// RL: encrypted flag, user name byte count (2 hex), user name and password (2 hex a byte). The reply is the
        /// protection the account gets, as in RS: '0' none, '1' write (read-only account), '3' read and write (refused).
        /// The password is compared as it is sent.
        /// </summary>
        private byte[] Login(string data)
        {
            int length = Convert.ToInt32(data.Substring(1, 2), 16) * 2;
            string username = Encoding.UTF8.GetString(Convert.FromHexString(data.Substring(3, length)));
            string password = Encoding.UTF8.GetString(Convert.FromHexString(data.Substring(3 + length)));
            if (!Accounts.TryGetValue(username, out (string Password, bool ReadOnly) account) || account.Password != password)
            {
                return Ack("3");
            }
            return Ack(account.ReadOnly ? "1" : "0");
        }
    }
}
