namespace Communications.HGxGPassThrough
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    internal class DataLinkLayer : IPacket
    {
        private const byte DLE = 0x10;
        private const byte STX = 0x02;
        private const byte ETX = 0x03;

        /// <summary>Frames a packet for serial: DLE STX, the packet with each DLE doubled, DLE ETX, its BCC as two hex characters.</summary>
        public List<byte> Encode(List<byte> data, bool isSerial = false)
        {
            List<byte> frame = new List<byte> { DLE, STX };
            foreach (byte b in data)
            {
                frame.Add(b);
                if (b == DLE)
                {
                    frame.Add(DLE);
                }
            }
            frame.Add(DLE);
            frame.Add(ETX);
            frame.AddRange(Bcc(data));
            return frame;
        }

        /// <summary>Gives the packet back from a serial frame; null when the BCC does not match.</summary>
        public List<byte> Decode(List<byte> data, bool isSerial = false)
        {
            List<byte> packet = new List<byte>();
            int i = 2;
            while (data[i] != DLE || data[i + 1] == DLE)
            {
                packet.Add(data[i]);
                i += (data[i] == DLE) ? 2 : 1;
            }
            byte[] bcc = Bcc(packet);
            return (data[i + 2] == bcc[0] && data[i + 3] == bcc[1]) ? packet : null;
        }

        private static byte[] Bcc(List<byte> packet)
        {
            return Encoding.ASCII.GetBytes(ProtocolConversionModule.CalcBCC(packet.ToArray()).ToString("X2"));
        }
    }
}
