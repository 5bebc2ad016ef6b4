/*
 * Builds and parses pass-through frames by stacking three layer objects: an application-data layer
 * tagged with a classification and content ID, a network layer and a data-link layer. Encoding
 * wraps the payload in the application layer, puts the network layer's output in front of it and
 * rewrites its size field, and adds data-link framing only when asked for serial. Decoding runs
 * the same layers in reverse order. Both constructors encode the payload once, without data-link
 * framing, and store the result in PacketData.
 */
namespace Communications.HGxGPassThrough
{
    using System;
    using System.Collections.Generic;

    internal class Packet : IPacket
    {
        #region private variables

        private IPacket applicationDataLayer;
        private IPacket networkLayer;
        private IPacket dataLinkLayer;
        private List<byte> packetData;
        /// <summary>
        /// Also sizes every receive buffer in ProtocolConversionModule, so a reply longer than 2048
        /// bytes is cut off there.
        /// </summary>
        public const UInt16 MaxPacketSize = 2048;

        #endregion private variables

        #region constructor
        public Packet(ApplicationDataLayer.Classification classification, ApplicationDataLayer.ContentID contentID ,List<byte> applicationData)
        {
            applicationDataLayer = new ApplicationDataLayer(classification,contentID);
            networkLayer = new NetworkLayer();
            dataLinkLayer = new DataLinkLayer();

            // A null or empty payload skips encoding and leaves PacketData null.
            if (applicationData != null && applicationData.Count != 0)
            {
                    
                // Both constructors pass false, so PacketData never carries data-link framing,
                // whatever the connection type.
                PacketData = Encode(applicationData, false);
    
            }
        }
        public Packet(ApplicationDataLayer.Classification classification, ApplicationDataLayer.ContentID contentID, Byte[] applicationData)
        {
            applicationDataLayer = new ApplicationDataLayer(classification, contentID);
            networkLayer = new NetworkLayer();
            dataLinkLayer = new DataLinkLayer();
            if (applicationData != null && applicationData.Length != 0)
            {

                PacketData = Encode(new List<byte>(applicationData), false);

            }
        }
        #endregion constructor
        #region public methods

        public List<byte> Encode(List<byte> dataToEncode, bool isSerial = false)
        {
            // The layers work on this copy, not on the caller's list.
            List<byte> encodedData = new List<byte>(dataToEncode);

            try
            {
                List<byte> applicationDataLayerPackets = applicationDataLayer.Encode(encodedData,false);
                List<byte> networkLayerPackets = new List<byte>(MaxPacketSize);
                // The network layer encodes an empty list here, and its output becomes the front
                // of the frame. The application bytes are appended after it, and only then is the
                // size field updated, so the size covers the full frame.
                networkLayerPackets = networkLayer.Encode(networkLayerPackets, false);
                networkLayerPackets.AddRange(applicationDataLayerPackets);
                (networkLayer as NetworkLayer).UpdateSizeField(networkLayerPackets);

                if (isSerial)
                {
                    encodedData = dataLinkLayer.Encode(networkLayerPackets, false);
                }
                else
                {
                    encodedData = networkLayerPackets;
                }
            }    
            catch (Exception)
            {
                // Any exception from a layer makes Encode return null, and a constructor would
                // then store null in PacketData.
                encodedData = null;
            }

            return encodedData;
        }

        /// <summary>
        /// Reverses Encode: it strips data-link framing only when isSerial is set, then removes the
        /// network layer, then the application layer. An exception from any layer is swallowed and
        /// the empty list created below is returned, so the result is never null.
        /// </summary>
        public List<byte> Decode(List<byte> data, bool isSerial = false)
        {
            List<byte> applicationData = new List<byte>();

            try
            {
                    List<byte> results;

                    if (isSerial)
                    {
                        results = dataLinkLayer.Decode(data, false);
                    }
                    else
                    {
                        results = data;
                    }

                    List<byte> networkLayerResults = networkLayer.Decode(results, false);
                    applicationData = applicationDataLayer.Decode(networkLayerResults, false);
                
                if (applicationData == null)
                {
                    applicationData = new List<byte>();
                }
            }
            catch (Exception)
            {
            }
            return applicationData;

        }

        public List<byte> PacketData
        {
            get
            {
                return packetData;
            }
            set
            {
                packetData = value;
            }
        }


        #endregion public methods
    }
}
