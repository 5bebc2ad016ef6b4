namespace Communications.HGxGPassThrough
{
    using System;
    using System.Collections.Generic;

    internal class NetworkLayer : IPacket
    {
        /// <summary>Header: 0x01, 0x00, whole packet length (high, low), 0x00, 0x01, eight 0x00.</summary>
        private static readonly byte[] Header = { 0x01, 0x00, 0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>Writes the length of the whole packet at bytes 2-3, high byte first.</summary>
        public void UpdateSizeField(List<byte> packet)
        {
            packet[2] = (byte)(packet.Count >> 8);
            packet[3] = (byte)packet.Count;
        }

        /// <summary>Puts the header before the data.</summary>
        public List<byte> Encode(List<byte> data, bool isSerial = false)
        {
            List<byte> packet = new List<byte>(Header);
            packet.AddRange(data);
            UpdateSizeField(packet);
            return packet;
        }

        /// <summary>Gives the bytes between the header and the packet length.</summary>
        public List<byte> Decode(List<byte> data, bool isSerial = false)
        {
            return data.GetRange(Header.Length, ProtocolConversionModule.MakeWord(data[3], data[2]) - Header.Length);
        }
    }
}
