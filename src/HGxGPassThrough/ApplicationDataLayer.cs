namespace Communications.HGxGPassThrough
{
    using System;
    using System.Collections.Generic;

    internal class ApplicationDataLayer : IPacket
    {
        public enum Classification
        {
            Display = 1,
            ControlCommands
        }

        public enum ContentID
        {
            ControlCommands,
            Maintenance,
            PassThrough
        }

        private const int HeaderSize = 4;
        private static byte transactionID;
        private readonly Classification classification;
        private readonly ContentID contentID;

        public ApplicationDataLayer(Classification classification, ContentID contentID)
        {
            this.classification = classification;
            this.contentID = contentID;
        }

        /// <summary>Moves to the next transaction ID (after each packet sent).</summary>
        public static void IncrementTransactionID()
        {
            transactionID++;
        }

        /// <summary>Puts the transaction ID, classification, content ID and 0x01 before the application data.</summary>
        public List<byte> Encode(List<byte> data, bool isSerial = false)
        {
            List<byte> packet = new List<byte> { transactionID, (byte)classification, (byte)contentID, 0x01 };
            packet.AddRange(data);
            return packet;
        }

        /// <summary>Gives the application data back.</summary>
        public List<byte> Decode(List<byte> data, bool isSerial = false)
        {
            return data.GetRange(HeaderSize, data.Count - HeaderSize);
        }
    }
}
