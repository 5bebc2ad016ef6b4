namespace Communications.HGxGPassThrough
{
    using System;
    using System.Collections.Generic;

    internal class DataLinkLayer : IPacket
    {
        public List<byte> Encode(List<byte> data, bool isSerial = false)
        {
            throw new NotImplementedException();
        }

        public List<byte> Decode(List<byte> data, bool isSerial = false)
        {
            throw new NotImplementedException();
        }
    }
}
