namespace Communications.HGxGPassThrough
{
    using System;
    using System.Collections.Generic;

    internal class NetworkLayer : IPacket
    {
        public void UpdateSizeField(List<byte> packet)
        {
            throw new NotImplementedException();
        }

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
