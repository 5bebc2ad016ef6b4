using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;

namespace Communications
{
    /// <summary>
    /// Base of the links to a device (Ethernet, serial, USB, Bluetooth).
    /// </summary>
    internal abstract class Connection
    {
        /// <summary>
        /// Time in milliseconds before timeout.
        /// </summary>
        public int Timeout { get; set; } = 3000;

        /// <summary>
        /// Whether the link is used for Bluetooth communication.
        /// </summary>
        public bool isBluetooth { get; set; }

        public abstract ResultCode Open();

        public abstract ResultCode Close();

        public abstract bool IsOpen();

        protected abstract ResultCode Read(ref byte[] readBuf, int reqSize, ref int readSize, int timeout, bool isLinuxSeries = false);

        protected abstract ResultCode Write(byte[] writeBuf, int writeSize, int timeout);

        /// <summary>
        /// Sends the first length bytes of data.
        /// </summary>
        public ResultCode Send(byte[] data, int length)
        {
            return Write(data, length, Timeout);
        }

        /// <summary>
        /// Reads count bytes into buffer, or less if Timeout passes first.
        /// </summary>
        /// <returns>The number of bytes read</returns>
        public int Receive(ref byte[] buffer, int count)
        {
            int received = 0;
            byte[] readBuf = new byte[count];
            Stopwatch sw = Stopwatch.StartNew();

            while (received < count)
            {
                int timeout = (int)(Timeout - sw.ElapsedMilliseconds);
                int readSize = 0;
                if (timeout <= 0 || Read(ref readBuf, count - received, ref readSize, timeout) != ResultCode.Success || readSize <= 0)
                {
                    break;
                }

                Array.Copy(readBuf, 0, buffer, received, readSize);
                received += readSize;
            }

            return received;
        }
    }

    /// <summary>
    /// Serial (RS-232C/RS-485) link.
    /// </summary>
    internal class SerialConnection : Connection
    {
        public string ComPortName { get; set; }
        public BaudRate BaudRate { get; set; } = BaudRate.bps9600;
        public DataBits DataBits { get; set; } = DataBits.bit7;
        public Parity Parity { get; set; } = Parity.Even;
        public StopBits StopBits { get; set; } = StopBits.One;

        private SerialPort port;

        public override ResultCode Open()
        {
            try
            {
                Close();
                port = new SerialPort(ComPortName, (int)BaudRate, Parity, (int)DataBits, StopBits);
                port.Open();
            }
            catch
            {
                port = null;
                return ResultCode.ConnectionError;
            }
            return ResultCode.Success;
        }

        public override ResultCode Close()
        {
            try
            {
                if (port != null)
                {
                    port.Close();
                    port = null;
                }
            }
            catch
            {
                return ResultCode.ConnectionError;
            }
            return ResultCode.Success;
        }

        public override bool IsOpen()
        {
            return port != null && port.IsOpen;
        }

        protected override ResultCode Read(ref byte[] readBuf, int reqSize, ref int readSize, int timeout, bool isLinuxSeries = false)
        {
            try
            {
                port.ReadTimeout = timeout;
                readSize = port.Read(readBuf, 0, reqSize);
            }
            catch (TimeoutException)
            {
                return ResultCode.Timeout;
            }
            catch
            {
                return ResultCode.ConnectionError;
            }
            return ResultCode.Success;
        }

        protected override ResultCode Write(byte[] writeBuf, int writeSize, int timeout)
        {
            try
            {
                port.WriteTimeout = timeout;
                port.Write(writeBuf, 0, writeSize);
            }
            catch (TimeoutException)
            {
                return ResultCode.Timeout;
            }
            catch
            {
                return ResultCode.ConnectionError;
            }
            return ResultCode.Success;
        }
    }

    /// <summary>
    /// USB link: the PLC's USB port is a USB CDC serial device (/dev/ttyACM0, COM3).
    /// </summary>
    internal class USBConnection : Connection
    {
        public string DeviceName { get; set; }

        private readonly SerialConnection port = new SerialConnection { BaudRate = BaudRate.bps9600, DataBits = DataBits.bit8, Parity = Parity.None };

        public override ResultCode Open()
        {
            port.ComPortName = DeviceName;
            return port.Open();
        }

        public override ResultCode Close()
        {
            return port.Close();
        }

        public override bool IsOpen()
        {
            return port.IsOpen();
        }

        protected override ResultCode Read(ref byte[] readBuf, int reqSize, ref int readSize, int timeout, bool isLinuxSeries = false)
        {
            port.Timeout = timeout;
            readSize = port.Receive(ref readBuf, reqSize);
            return readSize > 0 ? ResultCode.Success : ResultCode.Timeout;
        }

        protected override ResultCode Write(byte[] writeBuf, int writeSize, int timeout)
        {
            port.Timeout = timeout;
            return port.Send(writeBuf, writeSize);
        }
    }

    /// <summary>
    /// Bluetooth link: an RFCOMM stream to the PLC at mMacAddress.
    /// </summary>
    internal class BluetoothConnection : Connection
    {
        public string mMacAddress { get; set; }

        private Socket socket;

        public override ResultCode Open()
        {
            try
            {
                Close();
                BluetoothEndPoint endPoint = new BluetoothEndPoint(mMacAddress);
                socket = new Socket(endPoint.AddressFamily, SocketType.Stream, (ProtocolType)3); // RFCOMM
                IAsyncResult connResult = socket.BeginConnect(endPoint, null, null);
                if (!connResult.AsyncWaitHandle.WaitOne(Timeout, false))
                {
                    Close();
                    return ResultCode.ConnectionError;
                }
                socket.EndConnect(connResult);
            }
            catch
            {
                Close();
                return ResultCode.ConnectionError;
            }
            return ResultCode.Success;
        }

        public override ResultCode Close()
        {
            try
            {
                if (socket != null)
                {
                    socket.Close();
                    socket = null;
                }
            }
            catch
            {
                return ResultCode.ConnectionError;
            }
            return ResultCode.Success;
        }

        public override bool IsOpen()
        {
            return socket != null && socket.Connected;
        }

        protected override ResultCode Read(ref byte[] readBuf, int reqSize, ref int readSize, int timeout, bool isLinuxSeries = false)
        {
            try
            {
                socket.ReceiveTimeout = timeout;
                readSize = socket.Receive(readBuf, 0, reqSize, SocketFlags.None);
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut)
            {
                return ResultCode.Timeout;
            }
            catch
            {
                return ResultCode.ConnectionError;
            }
            return ResultCode.Success;
        }

        protected override ResultCode Write(byte[] writeBuf, int writeSize, int timeout)
        {
            try
            {
                socket.SendTimeout = timeout;
                socket.Send(writeBuf, 0, writeSize, SocketFlags.None);
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut)
            {
                return ResultCode.Timeout;
            }
            catch
            {
                return ResultCode.ConnectionError;
            }
            return ResultCode.Success;
        }

        /// <summary>
        /// RFCOMM address of a Bluetooth device (Windows' SOCKADDR_BTH), channel 1 (serial port profile).
        /// </summary>
        private class BluetoothEndPoint : EndPoint
        {
            private readonly byte[] address = new byte[6];

            public BluetoothEndPoint(string macAddress)
            {
                string[] parts = macAddress.Split(':', '-');
                for (int i = 0; i < 6; i++)
                {
                    // Least significant byte first, as SOCKADDR_BTH holds it.
                    address[i] = Convert.ToByte(parts[5 - i], 16);
                }
            }

            public override AddressFamily AddressFamily
            {
                get { return (AddressFamily)32; }
            }

            public override SocketAddress Serialize()
            {
                // family(2) + address(8) + service class GUID(16) + port(4), packed to 1 byte
                SocketAddress socketAddress = new SocketAddress(AddressFamily, 30);
                for (int i = 0; i < 6; i++)
                {
                    socketAddress[2 + i] = address[i];
                }
                socketAddress[26] = 1;
                return socketAddress;
            }

            public override EndPoint Create(SocketAddress socketAddress)
            {
                return this;
            }
        }
    }
}
