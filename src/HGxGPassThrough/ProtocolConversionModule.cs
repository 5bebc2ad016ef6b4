/*
 * Drives request/reply exchanges with an HG device over one static Connection. Each request is
 * wrapped in a Packet and sent by SendPacketToHGDevice, which advances the application-layer
 * transaction ID after each successful send. The reply is read by GetReplyFromHGDevice. Ethernet
 * TCP and USB replies are read as length-prefixed frames starting with 0x01. Any other connection
 * is read as a 0x10-delimited byte stream. The bytes read are trimmed to the count received and
 * decoded by the same packet object. Because hgDevice is static, every constructor replaces the
 * connection used by all instances and by the static methods, so one must run before
 * EnableDisableHostCommunication or BreakIntoPackets.
 */
namespace Communications.HGxGPassThrough
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Net.Sockets;
    using System.Threading;

    internal class ProtocolConversionModule
    {
        #region enums

        /// <summary>
        /// Holds only the five rates ACCommandData can encode. Inside this class the name hides
        /// Communications.BaudRate.
        /// </summary>
        enum BaudRate
        {
            Baud9600 = 9600,
            Baud19200 = 19200,
            Baud38400 = 38400,
            Baud57600 = 57600,
            Baud115200 = 115200
        }
        #endregion 

        #region private variables

        /// <summary>
        /// Static, so it is shared by every instance and by the static helpers. The last
        /// constructor called decides which device they all talk to.
        /// </summary>
        private static Connection hgDevice;
        private IPacket packetToPLC;
        private byte networkNumber;

        #endregion private variables

        #region constants

        private const byte OrderHighByte = 0x46;
        private const byte OrderLowByte = 0x46;
        private const byte DeviceNumberHighByte = 0x30;
        private const byte DeviceNumberLowByte = 0x30;

        /// <summary>
        /// Used as the read-length hint for the AC reply. GetReplyFromHGDevice adds header and
        /// footer bytes to it, so a serial read of that reply stops after 30 bytes.
        /// </summary>
        public const int NoOfBytesExpectedForACCommand = 6;

        /// <summary>
        /// Added to every requested length in GetReplyFromHGDevice, and used only by its serial
        /// path.
        /// </summary>
        private const int NumberOfHeaderBytes = 20;
        private const int NumberOfFooterBytes = 4;

        /// <summary>
        /// Read hint for the communication-settings reply; with 24 added, a serial read stops after
        /// 1048 bytes.
        /// </summary>
        private const int ApplicationDataSize = 1024;

        #endregion constants

        #region public methods

        public ProtocolConversionModule(Connection connection)
        {
            hgDevice = connection;
        }
        public ProtocolConversionModule(Connection connection, ApplicationDataLayer.ContentID contentsID, byte[] dataToPLC)
        {
            hgDevice = connection;
            packetToPLC  = new Packet(ApplicationDataLayer.Classification.Display,contentsID, dataToPLC);
        }
        public ProtocolConversionModule(Connection connection, ApplicationDataLayer.ContentID contentsID, List<byte> dataToPLC)
        {
            hgDevice = connection;
            packetToPLC = new Packet(ApplicationDataLayer.Classification.Display, contentsID, dataToPLC);
        }

        /// <summary>
        /// Builds a two-byte request: method code 0x20 followed by networkNumber. The capacity of
        /// 20 only preallocates the list.
        /// </summary>
        private List<byte> GetCommunicationSettingsData()
        {
            List<byte> communicationSettingsData = new List<byte>(NumberOfHeaderBytes)
                { 0x20, //method: 0x20, read  0x21, write
                  networkNumber}; 

            return communicationSettingsData;
        }

        /// <summary>
        /// Builds an ASCII frame of 0x05, "00FF", "A", 0x43, a two-digit rate code, a two-digit XOR
        /// check and a closing 0x0D. For 19200 the rate code is "02" (0x30 0x32). XOR of 05 30 30
        /// 46 46 41 43 30 32 is 0x05, so "05" is appended before 0x0D.
        /// </summary>
        private List<byte> ACCommandData(uint baudRate)
        {
            List<byte> acCommand = new List<byte>(Packet.MaxPacketSize);
            acCommand.Add(0x05);
            acCommand.Add(DeviceNumberHighByte);
            acCommand.Add(DeviceNumberLowByte);
            acCommand.Add(OrderHighByte);
            acCommand.Add(OrderLowByte);

            //In the command for the communication driver,  in protocol conversion mode,  
            //there is baud rate switch command.  
            //We will only support ASCII format at this point.
            acCommand.Add(Convert.ToByte('A'));

            acCommand.Add(0x43);  // select the Binary calculation method

            //Received at the line speed of the application layer ASCII code allows hexadecimal. 
            uint thirdField;
            // Casting an unlisted value to the enum does not throw, so any other rate falls to the
            // default and sends "00".
            switch ((BaudRate)baudRate )
            {
                case BaudRate.Baud9600:
                    thirdField = 0x01;
                    break;
                case BaudRate.Baud19200: 
                    thirdField = 0x02;
                    break;
                case BaudRate.Baud38400:
                    thirdField = 0x03;
                    break;
                case BaudRate.Baud57600:
                    thirdField = 0x04;
                    break;
                case BaudRate.Baud115200 :
                    thirdField = 0x05;
                    break;
                default :
                    thirdField = 0x00;
                    break;
            }
            // "X2" always gives two upper-case hex digits, so both indexes exist; for example 0x05
            // becomes "05".
            byte[] hexData = Encoding.ASCII.GetBytes(thirdField.ToString("X2"));
            acCommand.Add(hexData[0]);
            acCommand.Add(hexData[1]);

            // The check covers every byte added so far, including the leading 0x05. CalcBCC
            // returns a byte, so "X2" again yields exactly two characters.
            UInt32 bcc = CalcBCC(acCommand.ToArray(), 0, acCommand.Count);
            hexData = Encoding.ASCII.GetBytes(bcc.ToString("X2"));
            acCommand.Add(hexData[0]);
            acCommand.Add(hexData[1]);
            acCommand.Add(0x0D);

            return acCommand;
        }

        /// <summary>
        /// Returns false without sending when the connection is not open. The transaction ID
        /// advances only after a Success result, so a failed send leaves it unchanged for the next
        /// try.
        /// </summary>
        private static bool SendPacketToHGDevice(byte[] data)
        {
            int numberOfBytesToSend = data.Length;

            if (!hgDevice.IsOpen())
            {
                return false;
            }

            ResultCode resultCode = hgDevice.Send(data, numberOfBytesToSend);

            if (resultCode != ResultCode.Success)
            {
                return false;
            }
            ApplicationDataLayer.IncrementTransactionID();

            return true;
        }
        /// <summary>
        /// Needs packetToPLC, which only the payload constructors set. When nothing is read, it
        /// returns an empty array instead of decoding.
        /// </summary>
        public byte[] GetDecodedReply()
        {
            byte[] dataReceived = new byte[Packet.MaxPacketSize];
            int bytesRead = GetReplyFromHGDevice(hgDevice, dataReceived, Packet.MaxPacketSize);
            List<byte> dataBytes = new List<byte>(dataReceived);
            // Keeps only the first bytesRead bytes. For example, with 30 bytes read, the last 2018
            // zero bytes are removed.
            dataBytes.RemoveRange(bytesRead, Packet.MaxPacketSize - bytesRead);
            List<byte> results = new List<byte>();
            if (bytesRead > 0)
            {
                results = packetToPLC.Decode(new List<byte>(dataBytes));
            }
            return results.ToArray();
        }
        /// <summary>
        /// Decodes bytes the caller has already received, with the same packet layers. An empty
        /// input gives an empty list without decoding.
        /// </summary>
        public List<byte> DecodeReply(List<byte> data)
        {
            List<byte> results = new List<byte>();
            if (data.Count > 0)
            {
                results = packetToPLC.Decode(new List<byte>(data));
            }
            return results;
        }

        /// <summary>
        /// Returns the number of bytes stored in data. The adjusted noOfBytesToRead limits only the
        /// serial branch. The length-prefixed branch is bounded by the frame's own length field and
        /// by data.Length.
        /// </summary>
        private static int GetReplyFromHGDevice(Connection connection, byte[] data, int noOfBytesToRead)
        {
            noOfBytesToRead += NumberOfHeaderBytes + NumberOfFooterBytes;
            int iRead = 0;
            byte[] readBuffer = new byte[2];
            // EthernetTCPConnection and USBConnection take the length-prefixed path. Every other
            // connection type, serial included, takes the 0x10-delimited path.
            bool unsolicitedMessage = connection is EthernetTCPConnection || connection is USBConnection;
            UInt16 packetLength = 0;
            if (unsolicitedMessage)
            {
                iRead = 0;
                readBuffer = new byte[2];
                packetLength = 0;
                //Look for the founding DLE.  The socket is blocked, until we get data, or the socket is closed.           

                if (1 == connection.Receive(ref readBuffer, 1))
                {
                    iRead++;
                    // If the first byte is not 0x01, iRead stays 1 and packetLength stays 0, so
                    // the loop below does not run and 1 is returned with data untouched.
                    if (readBuffer[0] == 0x01)
                    {
                        data[0] = 0x01;

                        if (1 == connection.Receive(ref readBuffer, 1))
                        {
                            data[1] = readBuffer[0];
                            iRead = 2;
                            if (1 == connection.Receive(ref readBuffer, 1))
                            {
                                data[2] = readBuffer[0];
                                iRead = 3;
                                if (1 == connection.Receive(ref readBuffer, 1))
                                {
                                    data[3] = readBuffer[0];
                                    // The length is built with data[2] as the high byte and
                                    // data[3] as the low byte. For example, 0x01 0x02 gives 258.
                                    // It counts the whole frame, including these four header
                                    // bytes.
                                    iRead = 4;
                                    //Get two bytes:  little endian format.  byte 0 is the low byte, and byte 1 is the high byte
                                    packetLength = MakeWord(data[3], data[2]);
                                }
                            }
                        }
                    }
                }
                else
                {
                    //if no start flag has been found, escape and return 0 bytes read.
                    return iRead;
                }

                int i;
                // Reads until the frame length or the buffer end is reached. For a length of 10,
                // indexes 4 to 9 are filled.
                for (i = iRead; i < packetLength && i < data.Length; i++)
                {
                    if (1 != connection.Receive(ref readBuffer, 1))
                    {
                        break;
                    }
                    else
                    {
                        data[i] = readBuffer[0];
                        // After a stored 0x10, one more byte is read. A second 0x10 is dropped, so
                        // a doubled 0x10 takes one slot. Any other byte is stored in the next
                        // slot.
                        if(readBuffer[0] == 0x10 && i < packetLength)
                        {
                            if (1 == connection.Receive(ref readBuffer, 1) && readBuffer[0] != 0x10 && i + 1 < data.Length)
                            {
                                data[++i] = readBuffer[0];
                            }
                        }
                    }
                }


                // i is the count of bytes stored, which can be less than packetLength if a receive
                // failed.
                return i;              
            }
            else
            {
                //serial connection         
                int bytesRead = 0;
                int failedCount = 0;
                byte[] oneByte = new byte[2];
                Boolean dleFound = false;
                Boolean dleTwiceFound = false;

                // Stops at the hint plus 24 bytes, at the end of the buffer, or at the first
                // failed receive, which breaks out at once.
                for (int ii = 0; (ii < noOfBytesToRead) && (ii < data.Length) && failedCount <= 1; ii++)
                {
                    if (1 != connection.Receive(ref oneByte, 1))
                    {
                        oneByte[0] = 00;
                        failedCount++;
                        ii--;
                        break; //break out of the loop.
                    }

                    // The first 0x10 sets dleFound. A later 0x10 sets dleTwiceFound. If the next
                    // byte is also 0x10, it is stored and the flag clears. If it is any other
                    // byte, that byte and two further bytes are stored and reading ends.
                    if (dleFound)
                    {
                        if (dleTwiceFound && oneByte[0] != 0x10)
                        {
                            //So this is a proper command termination!
                            data[ii] = oneByte[0];
                            bytesRead++;
                            // These two receives are not checked. If either fails, the previous
                            // byte value is stored again.
                            connection.Receive(ref oneByte, 1);  //ETX
                            if (ii + 1 < data.Length)
                            {
                                data[ii+1] = oneByte[0];
                                bytesRead++;
                            }
                            connection.Receive(ref oneByte, 1);  //CHK
                            if (ii + 2 < data.Length)
                            {
                                data[ii + 2] = oneByte[0];
                                bytesRead++;
                            }
                            break;
                        }
                        else if (dleTwiceFound && oneByte[0] == 0x10)
                        {
                            //reset so we can look for another ending condition
                            dleTwiceFound = false;
                            //add the second 0x10 to the returned stream
                            data[ii] = oneByte[0];
                            bytesRead++;
                            // Skips the shared store below so the second 0x10 is not written
                            // twice.
                            continue;
                        }
                        else if (oneByte[0] == 0x10)
                        {
                            // Falls through to the shared store, so this 0x10 is kept in the
                            // output.
                            dleTwiceFound = true;
                        }
                    }
                    if (!dleFound && oneByte[0] == 0x10)
                    {
                        //The first DLE
                        dleFound = true;
                    }

                    failedCount = 0;
                    data[ii] = oneByte[0];
                    bytesRead++;
                }

                return bytesRead;
            }
        }
        /// <summary>
        /// Returns true only when the length is above 3 and the first byte equals
        /// ProtocolEnums.ACK. Any exception gives false.
        /// </summary>
        private bool VerifyReply(List<byte> replyData, int replyLength)
        {
            try
            {
                bool isAckOK = true;

                if (replyLength == 0)
                {
                    isAckOK = false;
                }

                if (replyLength <= 3)
                {
                    isAckOK = false;
                }
                else
                {
                    //At this point, we have checked the checksum over the data in the GetREplyFromDevice method, so 
                    //we will skip the checksum calculations.  We will just verify the first and last byte to make sure
                    //it is valid command.

                    switch (replyData[0])
                    {
                        case ProtocolEnums.ACK:
                            isAckOK = true;
                            break;
                        case ProtocolEnums.NAK:
                            isAckOK = false;
                            break;
                        default:
                            isAckOK = false;
                            //we should never reach here.   this is error code.
                            break;
                    }
                }

                return isAckOK;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Sends the prebuilt PacketData without reading a reply. It needs a payload constructor,
        /// so that PacketData is set.
        /// </summary>
        public bool DispatchPacketWithNoReplyFromPLC()
        {
            List<byte> data = (packetToPLC as Packet).PacketData; 
            List<byte> replyData = new List<byte>();

            bool status = true;
            if (!SendPacketToHGDevice(data.ToArray()))
            {
                status = false;
            }
            return status;
        }
        /// <summary>
        /// The loop exits once noOfRetries reaches 1, so there is exactly one attempt. A failed
        /// send or an empty read ends with an empty list.
        /// </summary>
        public List<byte> DispatchPacketAndGetReplyFromPLC()
        {
            List<byte> data = (packetToPLC as Packet).PacketData;
            List<byte> replyData = new List<byte>();

            int noOfRetries = 0;

            do
            {
                if (!SendPacketToHGDevice(data.ToArray()))
                {
                    noOfRetries++;
                    continue;
                }
                else
                {
                    byte[] packetReceived = new byte[Packet.MaxPacketSize];
                    int bytesRead = GetReplyFromHGDevice(hgDevice, packetReceived, Packet.MaxPacketSize);
                    if (bytesRead > 0)
                    {
                        List<byte> dataBytes = new List<byte>(packetReceived);
                        dataBytes.RemoveRange(bytesRead, Packet.MaxPacketSize - bytesRead);
                        replyData = packetToPLC.Decode(dataBytes);
                        break;
                    }
                    else
                    {
                        noOfRetries++;

                    }
                }
            } while (noOfRetries < 1);
            return replyData;
        }

        /// <summary>
        /// Sends a one-byte pass-through payload, 2 to enable or 1 to disable. It succeeds only if
        /// the first decoded reply byte echoes that value. It relies on the static hgDevice; any
        /// exception, including one from an unset connection, returns false.
        /// </summary>
        public static bool EnableDisableHostCommunication(bool isEnabled)
        {
            byte isEnabledByte = (isEnabled)? (byte)2: (byte)1;
            bool status = false;
            try
              {
                  List<byte> data = new List<byte>(new byte[] { isEnabledByte });
                  IPacket packet = new Packet(ApplicationDataLayer.Classification.Display, ApplicationDataLayer.ContentID.PassThrough, data);

                  if ((status = SendPacketToHGDevice((packet as Packet).PacketData.ToArray())))
                  {
                      byte[] packetReceived = new byte[Packet.MaxPacketSize];
                      int bytesRead = GetReplyFromHGDevice(hgDevice, packetReceived, Packet.MaxPacketSize);
                      List<byte> dataBytes = new List<byte>(packetReceived);
                      dataBytes.RemoveRange(bytesRead, Packet.MaxPacketSize - bytesRead);
                      dataBytes = packet.Decode(dataBytes);

                      status = dataBytes != null && dataBytes.Count > 0 && dataBytes[0] == isEnabledByte;
                  }
                  else
                  {
                      status = false;
                  }
              }
              catch
              {
                  status = false;
              }
            return status;
        }

        /// <summary>
        /// Sends the settings request as a control command and returns the decoded reply. A failed
        /// send, an empty reply or an exception gives an empty list.
        /// </summary>
        public List<byte> GetCommunicationSettings()
        {
            List<byte> replyData  = new List<byte>();
            try
            {
                List<byte> data = GetCommunicationSettingsData();
                IPacket packet = new Packet(ApplicationDataLayer.Classification.ControlCommands, ApplicationDataLayer.ContentID.ControlCommands, data);

                if (SendPacketToHGDevice((packet as Packet).PacketData.ToArray()))
                {
                    byte[] receivedBytes = new byte[Packet.MaxPacketSize];
                    int bytesRead = GetReplyFromHGDevice(hgDevice, receivedBytes, ApplicationDataSize);
                    List<byte> dataBytes = new List<byte>(receivedBytes);
                    dataBytes.RemoveRange(bytesRead, Packet.MaxPacketSize - bytesRead);
                    dataBytes = packet.Decode(dataBytes);
                        if (dataBytes != null && dataBytes.Count > 0 )
                        {
                            replyData = dataBytes;
                        }
                }
            }
            catch 
            {
            }
            return replyData;
        }
        /// <summary>
        /// Reads the rate code at index 3 of a reply with at least 8 bytes. The codes 0x02 to 0x09
        /// map to 1200 to 115200; for example, 0x06 gives 19200. A short reply or any other code
        /// keeps 9600. These codes differ from the 1 to 5 codes written by ACCommandData.
        /// </summary>
        public uint GetBaudRate()
        {
            uint baudRate = 9600;   //ZNX default is 9600 BPS
            List<byte> data  = GetCommunicationSettings();
            if (data.Count >= 8)
            {
                switch (data[3])
                {
                    case 0x02:
                        baudRate = 1200;
                        break;
                    case 0x03:
                        baudRate = 2400;
                        break;
                    case 0x04:
                        baudRate = 4800;
                        break;
                    case 0x05:
                        baudRate = 9600;
                        break;
                    case 0x06:
                        baudRate = 19200;
                        break;
                    case 0x07:
                        baudRate = 38400;
                        break;
                    case 0x08:
                        baudRate = 57600;
                        break;
                    case 0x09:
                        baudRate = 115200;
                        break;
                    default:
                        break;
                }
            }
            return baudRate;
        }
        /// <summary>
        /// Sends the AC frame as a Maintenance packet. It then reads the reply with the small AC
        /// hint. It succeeds only when the decoded reply passes VerifyReply. On success it pauses
        /// 150 ms before returning true.
        /// </summary>
        public bool SendACCommand(uint baudRate)
        {
            bool status = false;
            try
            {
                List<byte> data = ACCommandData(baudRate);
                IPacket packet = new Packet(ApplicationDataLayer.Classification.Display, ApplicationDataLayer.ContentID.Maintenance, data);

                if ((status = SendPacketToHGDevice((packet as Packet).PacketData.ToArray())))
                {

                    byte[] packetReceived = new byte[Packet.MaxPacketSize];
                    int bytesRead = GetReplyFromHGDevice(hgDevice, packetReceived, NoOfBytesExpectedForACCommand);
                    List<byte> dataBytes = new List<byte>(packetReceived);
                    dataBytes.RemoveRange(bytesRead, Packet.MaxPacketSize - bytesRead);
                    dataBytes = packet.Decode(dataBytes);
                    if (dataBytes != null && dataBytes.Count > 0)
                    {
                        if (( status = VerifyReply(dataBytes, dataBytes.Count)))
                        {
                            Thread.Sleep(150);
                        }
                    }
                    else
                    {
                        status = false;
                    }
                }
                else
                {
                    status = false;
                }
            }
            catch
            {
                status = false;
            }
            return status;
        }

        #endregion public methods
        /// <summary>
        /// Removes the first byte of each adjacent 0x10 pair, skipping the first 3 and last 4
        /// bytes. After a removal the loop moves past the remaining 0x10, so 10 10 10 10 becomes 10
        /// 10. The bound is recomputed as the list shrinks.
        /// </summary>
        private static List<byte> RemoveDuplicateDLE(List<byte> dataReceived)
        {
            List<byte> data = new List<byte>(Packet.MaxPacketSize);
            data.AddRange(dataReceived);

            //Remove the duplicates
            for (int i = 3; i < data.Count - 4; i++)
            {
                if ((data[i] == 0x10) && (i + 1 < data.Count) && (data[i + 1] == 0x10))
                {
                    data.RemoveAt(i);
                }
            }

            return data;
        }
        /// <summary>
        /// Needs a leading 0x01 and more than 3 bytes. It reads the length as in
        /// GetReplyFromHGDevice (data[2] high byte) and copies that many bytes from the front. If
        /// fewer bytes are present, it returns an empty list. A length below 4 yields only the four
        /// header bytes.
        /// </summary>
        private static List<byte> GetFirstPacketForEthernetPassthrough(List<byte> data)
        {
            List<byte> firstPacket = new List<byte>(Packet.MaxPacketSize);
            Boolean dleFound = false;
            UInt16 length = 0;
            if ((dleFound = (data[0] == 0x01)) && (data.Count > 3))
            {
                firstPacket.Add(data[0]);
                firstPacket.Add(data[1]);
                //Get two bytes:  little endian format.  byte 0 is the low byte, and byte 1 is the high byte
                length = MakeWord(data[3], data[2]);
                firstPacket.Add(data[2]);
                firstPacket.Add(data[3]);

            }
            else
            {
                // An empty result makes BreakIntoPackets stop.
                System.Console.WriteLine("DLE not found.  Packets garbled.");
                return firstPacket;
            }
            if(data.Count >= length)
            {
                for (int i = 4; i < length; i++)
                {
                    if (dleFound)
                    {
                        firstPacket.Add(data[i]);
                    }
                }
            }
            else
            {
                return new List<byte>();
            }
            return firstPacket;
        }
        /// <summary>
        /// The data must start with 0x10, or an empty list is returned. Bytes are copied up to the
        /// next 0x10; that byte and the three after it close the frame. For example, 10 02 41 10 03
        /// C1 C2 is returned whole. Any second 0x10 ends the frame, including one of a doubled
        /// pair.
        /// </summary>
        private static List<byte> GetFirstPacket(List<byte> data)
        {
            List<byte> firstPacket = new List<byte>(Packet.MaxPacketSize);
            Boolean dleFound = false;

            for (int i = 0; i < data.Count; i++)
            {
                if (data[i] == 0x10)
                {
                    if (!dleFound)
                    {
                        dleFound = true;
                        firstPacket.Add(data[i]);
                        continue;
                    }
                    else
                    {
                        //We have a character now :  0x10 0x03 
                        //3 more bytes to add.
                        for (int j = 0; (j < 4); j++)
                        {
                            if (i < data.Count)
                            {
                                firstPacket.Add(data[i]);
                                i++;
                            }
                            else
                            {
                                break;
                            }
                        }
                        break;
                        //escape loop.
                    }
                }
                else
                {
                    if (dleFound)
                    {
                        firstPacket.Add(data[i]);
                    }
                }

                if (i == 0 && !dleFound)
                {
                    System.Console.WriteLine("DLE not found.  Packets garbled.");
                    break;
                }
            }
            return firstPacket;
        }
        /// <summary>
        /// Splits a buffer into consecutive frames, choosing the framing by the static hgDevice
        /// type. SerialConnection uses the 0x10 scan; USB and every other type use the length
        /// prefix. Extraction stops at the first empty frame, and any bytes left are dropped.
        /// </summary>
        public static List<List<byte>> BreakIntoPackets(List<byte> data)
        {
            int length = data.Count;
            List<List<byte>> returnVal = new List<List<byte>>();

            List<byte> largePacketData = new List<byte>(data);

            while (largePacketData.Count > 0)
            {
                List<byte> firstPacket;               
                if (hgDevice is SerialConnection)
                {
                    firstPacket = GetFirstPacket(largePacketData);
                }
                else if(hgDevice is USBConnection)
                {
                    firstPacket = GetFirstPacketForEthernetPassthrough(largePacketData);
                }
                else
                {
                    firstPacket = GetFirstPacketForEthernetPassthrough(largePacketData);
                }
                if(firstPacket.Count <= 0)
                {
                    break;
                }
                // The count is taken before de-stuffing, because RemoveDuplicateDLE shortens the
                // frame while all the bytes it used must still be removed from the buffer.
                int receivedCount = firstPacket.Count;
                 firstPacket = RemoveDuplicateDLE(firstPacket);

                returnVal.Add(firstPacket);
             
                //remove these records from the original list.
                largePacketData.RemoveRange(0, receivedCount);
            }
            return returnVal;
        }
        /// <summary>
        /// XORs the bytes in the range start to start + length; by default the whole array. An
        /// empty range returns 0. For example, 0x41 ^ 0x43 gives 0x02.
        /// </summary>
        public static byte CalcBCC(byte[] data, int? start = null, int? length = null)
        {
            byte bcc = 0;

            start = start ?? 0;
            length = length ?? data.Length;
            for (int i = start.Value; i < start + length; i++)
            {
                bcc ^= data[i];
            }

            return bcc;
        }
        /// <summary>
        /// For example, MakeWord(0x34, 0x12) returns 0x1234.
        /// </summary>
        public static UInt16 MakeWord(byte lowByte, byte highByte)
        {
            return (UInt16)(lowByte | (highByte << 8));
        }

        #region internal properties
        /// <summary>
        /// Null when the instance was built with the connection-only constructor.
        /// </summary>
        internal IPacket PacketToPLC
        {
            get
            {
                return packetToPLC;
            }
        }
        #endregion internal properties
    }
}
