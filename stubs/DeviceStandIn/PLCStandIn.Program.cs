// Stands in for the user program memory of an IDEC PLC and the comment memory of an FC6A: the two-phase transfers
// 1RP/1WP (the program's own bytes), 1RB/1WB (2 hex a byte) and 1Ro/1Wo (the FC6A comment, 2 hex a byte). It keeps what
// it is sent and sends it back. It is not the PLC.
using System;
using System.Linq;
using System.Text;

namespace DeviceStandIn
{
    public partial class PLCStandIn
    {
        /// <summary>
        /// Stored user program as the tool sends it (null: no program).
        /// </summary>
        public byte[] Program { get; set; }

        /// <summary>
        /// Stored comment data (null: none).
        /// </summary>
        public byte[] Comment { get; set; }

        private string sending;     // characters of a read still to send
        private int replyMax;       // most characters a read reply may carry
        private string receiving;   // characters of a write received so far
        private int receiveLength;  // characters the write announced
        private char receiveType;

        /// <summary>
        /// Phase 1 of a read (1R + type + PLC type + most characters a reply may carry, 8 hex): code '1', compression flag '0'
        /// and the size in bytes (8 hex); with 'B' a fixed-size PLC leaves out its system areas. Read protection gives NG 02,
        /// nothing stored NG 14.
        /// </summary>
        private byte[] ReadProgram(char type, string data)
        {
            byte[] stored = type == 'o' ? Comment : Program;
            byte[] refused = Refuse(type, data, "2345");
            if (refused != null || stored == null)
            {
                return refused ?? Ng("14");
            }
            replyMax = Convert.ToInt32(data.Substring(1, 8), 16);
            sending = type == 'P' ? Encoding.Latin1.GetString(stored) : Convert.ToHexString(stored);
            return Reply(ACK, "10" + (stored.Length - (type == 'B' ? SystemAreaSize() : 0)).ToString("X8"));
        }

        /// <summary>
        /// Phase 1 of a write (1W + type + PLC type + size in bytes, 8 hex). Write protection gives NG 02, running NG 03, a
        /// fixed-size program smaller than its system areas NG 01.
        /// </summary>
        private byte[] WriteProgram(char type, string data)
        {
            int size = Convert.ToInt32(data.Substring(1, 8), 16);
            byte[] refused = Refuse(type, data, "135") ?? (Running ? Ng("03") : null) ?? (type == 'B' && size < SystemAreaSize() ? Ng("01") : null);
            if (refused == null)
            {
                receiving = "";
                receiveLength = type == 'P' ? size : size * 2;
                receiveType = type;
            }
            return refused ?? Ack("");
        }

        /// <summary>
        /// NG 02 when the protection is one of protections, NG 12 when the PLC type is not this one.
        /// </summary>
        private byte[] Refuse(char type, string data, string protections)
        {
            return protections.Contains(Protection) ? Ng("02") : data[0] != PLCType ? Ng("12") : null;
        }

        /// <summary>
        /// Phase 2: "0R" sends the next replyMax characters (code '1' while more follow); during a write a frame without CMD and
        /// TYPE carries the next characters, and the one with CONT '0' ends it. Null for any other frame.
        /// </summary>
        private byte[] ContinueTransfer(string request)
        {
            if (receiving != null)
            {
                receiving += request.Substring(4);
                if (request[3] == '1')
                {
                    return Ack("");
                }
                string received = receiving;
                receiving = null;
                if (received.Length != receiveLength)
                {
                    return Ng("01");
                }
                if (receiveType != 'P' && !received.All(Uri.IsHexDigit))
                {
                    return Ng("10");
                }
                byte[] bytes = receiveType == 'P' ? Encoding.Latin1.GetBytes(received) : Convert.FromHexString(received);
                if (receiveType == 'o')
                {
                    Comment = bytes;
                }
                else
                {
                    Program = bytes;
                }
                return Ack("");
            }
            if (sending == null || request.Substring(3) != "0R")
            {
                return null;
            }
            string part = sending.Substring(0, Math.Min(replyMax, sending.Length));
            sending = sending.Length > part.Length ? sending.Substring(part.Length) : null;
            return Reply(ACK, (sending != null ? "1" : "0") + part);
        }

        /// <summary>
        /// Bytes of the system areas that a fixed-size FC4A/FC5A program holds besides its user area (SYS1/SYS2, comment,
        /// table, LAD), as FC5ABrickFC4AProtocol.CalcProgramSize adds them; 0 for the other PLCs.
        /// </summary>
        private int SystemAreaSize()
        {
            switch (PLCType)
            {
                case 0x30: // FC4A_C10
                    return 16 + 96 + 96 + 130 + 94;
                case >= 0x31 and <= 0x36: // FC4A
                    return 16 + 300 + 300 + 258 + 94;
                case 0x41: // FC5A_D12
                    return 16 + 512 + 512 + 32 + 1680;
                case 0x43 or 0x45: // FC5A_D32, FC5A_D16R
                    return 16 + 512 + 512 + 32 + 192;
                case 0x38 or 0x39 or 0x42: // FC5A_C10, C16, C24
                    return 16 + 768 + 768 + 258 + 126;
                default:
                    return 0;
            }
        }
    }
}
