namespace Communications.HGxGPassThrough
{
    using System;
    using System.Collections.Generic;

    internal class ApplicationDataLayer : IPacket
    {
        public enum Classification
        {
            Display,
            ControlCommands
        }

        public enum ContentID
        {
            ControlCommands,
            Maintenance,
            PassThrough
        }

        public ApplicationDataLayer(Classification classification, ContentID contentID)
        {
            throw new NotImplementedException();
        }

        public static void IncrementTransactionID()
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
