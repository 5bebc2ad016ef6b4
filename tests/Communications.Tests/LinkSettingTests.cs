using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Communications;
using DeviceStandIn;
using Xunit;

namespace Communications.Tests
{
    public class LinkSettingTests
    {
        [Fact]
        public void SettingsOfEachLinkAreKeptAndWrongValuesRefused()
        {
            PLCCommunication plc = new PLCCommunication();
            Assert.Equal(ResultCode.ArgumentError, plc.InitializeConnection(ConnectionType.EthernetUDP, 0));

            Assert.Equal(ResultCode.Success, plc.InitializeConnection(ConnectionType.Ethernet, 0xFF, PLCType.FC6A_C16E));
            Assert.Equal(ResultCode.Success, plc.SetEthernetSetting("127.0.0.1", 2101, 500, 300, 10));
            string ip = null;
            ushort port = 0;
            int timeout = 0, packetMax = 0, interval = 0;
            Assert.Equal(ResultCode.Success, plc.GetEthernetSetting(ref ip, ref port, ref timeout, ref packetMax, ref interval));
            Assert.Equal(("127.0.0.1", (ushort)2101, 500, 300, 10), (ip, port, timeout, packetMax, interval));
            Assert.Equal(ResultCode.ArgumentError, plc.SetEthernetSetting("127.0.0.1", 2101, 0, 300, 10));
            Assert.Equal(ResultCode.ArgumentError, plc.SetSerialSetting("/dev/ttyS0", BaudRate.bps9600, DataBits.bit7, Parity.Even, StopBits.One, 500, 300, 10));

            // Packet settings survive a change of protocol.
            Assert.Equal(ResultCode.Success, plc.SetPLCSetting(PLCType.FT1A_24, 3));
            Assert.Equal(ResultCode.Success, plc.GetEthernetSetting(ref ip, ref port, ref timeout, ref packetMax, ref interval));
            Assert.Equal((300, 10), (packetMax, interval));
            Assert.Equal(ResultCode.ArgumentError, plc.SetPLCSetting(PLCType.FT1A_24, 248));
            Assert.Equal(ResultCode.Success, plc.GetEthernetSetting(ref ip, ref port, ref timeout, ref packetMax, ref interval));
            Assert.Equal((300, 10), (packetMax, interval));

            Assert.Equal(ResultCode.Success, plc.InitializeConnection(ConnectionType.Serial, 0));
            Assert.Equal(ResultCode.ArgumentError, plc.SetSerialSetting("", BaudRate.bps9600, DataBits.bit7, Parity.Even, StopBits.One, 500, 300, 10));
            Assert.Equal(ResultCode.Success, plc.SetSerialSetting("/dev/ttyS0", BaudRate.bps19200, DataBits.bit8, Parity.None, StopBits.One, 500, 300, 10));

            Assert.Equal(ResultCode.Success, plc.InitializeConnection(ConnectionType.USB, 0));
            Assert.Equal(ResultCode.ArgumentError, plc.SetUSBSetting("/dev/ttyACM0", 0, 300, 10));

            Assert.Equal(ResultCode.Success, plc.InitializeConnection(ConnectionType.Bluetooth, 0));
            Assert.Equal(ResultCode.ArgumentError, plc.SetBluetoothSetting("", 500, 300, 10));
            PLCType plcType = PLCType.FC4A_C10;
            ConnectionType connectionType = ConnectionType.Serial;
            int deviceNo = -1;
            plc.GetPLCSetting(ref plcType, ref connectionType, ref deviceNo);
            Assert.Equal((PLCType.FT1A_48, ConnectionType.Bluetooth, 0), (plcType, connectionType, deviceNo));
        }

        [Fact]
        public void UdpLinkSendsToTheDeviceAndGivesUpAfterTheTimeout()
        {
            using UdpClient device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // IPAdress is the address as IPEndPoint reads a long: 127.0.0.1.
            EthernetUDPConnection connection = new EthernetUDPConnection { IPAdress = 0x0100007F, Port = ((IPEndPoint)device.Client.LocalEndPoint).Port, Timeout = 300 };
            Assert.Equal(ResultCode.Success, connection.Open());
            Assert.Equal(ResultCode.Success, connection.Send(new byte[] { 1, 2, 3 }, 3));
            IPEndPoint tool = null;
            byte[] request = device.Receive(ref tool);
            device.Send(request.Reverse().ToArray(), 3, tool);
            byte[] reply = new byte[3];
            Assert.Equal(3, connection.Receive(ref reply, 3));
            Assert.Equal(new byte[] { 3, 2, 1 }, reply);

            // The device does not answer.
            Task<int> unanswered = Task.Run(() => connection.Receive(ref reply, 3));
            Assert.True(unanswered.Wait(5000));
            Assert.Equal(0, unanswered.Result);
            connection.Close();
        }

        [Fact]
        public void IpSearchFindsThePLCOnTheEthernetPort()
        {
            using PLCStandIn standIn = new PLCStandIn { MacAddress = "00-11-22-AB-CD-EF" };
            standIn.Start();

            Assert.Equal(ResultCode.Success, PLCProtocolTests.Connect(standIn).GetIpAddressList(out List<IpSearchProtocolData> list));
            IpSearchProtocolData found = Assert.Single(list);
            Assert.Equal("00-11-22-AB-CD-EF", found.MacAddress);
            Assert.True(IPAddress.TryParse(found.IPAdress, out _));
        }
    }
}
