using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DeviceStandIn;
using Xunit;

namespace Communications.Tests
{
    public class PLCProtocolTests
    {
        internal static PLCCommunication Connect(PLCStandIn standIn, PLCType plcType = PLCType.FC6A_C16E, int deviceNo = 0xFF, int timeout = 1000)
        {
            PLCCommunication plc = new PLCCommunication();
            plc.InitializeConnection(ConnectionType.Ethernet, deviceNo, plcType);
            plc.SetEthernetSetting("127.0.0.1", (ushort)standIn.Port, timeout, 400, 0);
            return plc;
        }

        [Fact]
        public void StateComesFromTheStandIn()
        {
            // Device number 26 goes as "1A": the stand-in answers only that or "FF".
            using PLCStandIn standIn = new PLCStandIn(0x67, 26) { Protection = '1' };
            standIn.D[8005] = 0x0204;
            standIn.Start();

            Assert.Equal(ResultCode.Success, Connect(standIn, deviceNo: 26).GetPLCState(out PLCState state));
            Assert.Equal((PLCState.RunStopState.Stop, PLCState.UserProgramProtection.WriteProtection, PLCType.FC6A_C16E, 0x0204),
                (state.PLCOperatingStatus, state.Protection, state.PLCType, state.GeneralErrorCodes));

            // An NX type sends the error codes and the access token in the status reply.
            standIn.PLCType = (byte)PLCType.NX3;
            standIn.D[8005] = 0x0010;
            standIn.AccessToken = new byte[] { 0x0D, 0x00, 0xFF, 0x41 };
            PLCCommunication plc = Connect(standIn);
            Assert.Equal(ResultCode.Success, plc.GetAccessToken(out byte[] token));
            Assert.Equal(standIn.AccessToken, token);
            Assert.Equal(ResultCode.Success, plc.GetPLCState(out state));
            Assert.Equal((PLCType.NX3, 0x0010), (state.PLCType, state.GeneralErrorCodes));
            plc.ConnectionClose();
        }

        [Fact]
        public void StartAndStopChangeTheRunState()
        {
            using PLCStandIn standIn = new PLCStandIn();
            standIn.Start();
            PLCCommunication plc = Connect(standIn);

            Assert.Equal(ResultCode.Success, plc.StartPLC(1000));
            Assert.True(standIn.Running);
            Assert.Equal(ResultCode.Success, plc.StopPLC(1000));
            Assert.False(standIn.Running);
        }

        [Fact]
        public void DeviceDataIsWrittenAndReadBack()
        {
            using PLCStandIn standIn = new PLCStandIn(0x50);
            standIn.Start();
            PLCCommunication plc = Connect(standIn, PLCType.FT1A_24);

            byte[] words = { 0x12, 0x34, 0xAB, 0xCD };
            Assert.Equal(ResultCode.Success, plc.WriteDeviceData(OperandTypeReadWriteNBytes.DataRegisters, 100, words));
            Assert.Equal(new ushort[] { 0x1234, 0xABCD }, standIn.D.Skip(100).Take(2));
            Assert.Equal(ResultCode.Success, plc.ReadDeviceData(OperandTypeReadWriteNBytes.DataRegisters, 100, 4, out byte[] read));
            Assert.Equal(words, read);

            // 10 bits from M5: one byte (M5-M7, M10-M14), then bit by bit (M15, M16).
            byte[] bits = { 1, 0, 1, 1, 0, 0, 1, 1, 0, 1 };
            Assert.Equal(ResultCode.Success, plc.WriteDeviceData(OperandTypeReadWriteNBytes.InternalRelay, 5, bits));
            Assert.Equal(new[] { 5, 7, 10, 13, 14, 16 }, Enumerable.Range(0, 20).Where(i => standIn.M[i]));
            Assert.Equal(ResultCode.Success, plc.ReadDeviceData(OperandTypeReadWriteNBytes.InternalRelay, 5, 10, out read));
            Assert.Equal(bits, read);

            Assert.Equal(ResultCode.CommunicationError, plc.ReadDeviceData(OperandTypeReadWriteNBytes.DataRegisters, 9999, 4, out read));
        }

        [Theory]
        [InlineData(typeof(FC5ABookProtocol))]
        [InlineData(typeof(FC5ABrickFC4AProtocol))]
        [InlineData(typeof(FT1AProtocol))]
        public void AForcedOutputBitIsNotThePlainOutput(Type protocolType)
        {
            using PLCStandIn standIn = new PLCStandIn();
            standIn.Start();
            EthernetTCPConnection connection = new EthernetTCPConnection { IPAdress = "127.0.0.1", Port = standIn.Port, Timeout = 1000 };
            Assert.Equal(ResultCode.Success, connection.Open());
            PLCProtocol protocol = (PLCProtocol)Activator.CreateInstance(protocolType);
            protocol.Connection = connection;

            Assert.Equal(ResultCode.Success, protocol.Write1Bit(PLCProtocol.OperandTypeReadWrite1Bit.ForcedOutputs, 3, true));
            Assert.Equal((true, false), (standIn.ForcedQ[3], standIn.Q[3]));
            standIn.Q[5] = true;
            bool forced = true;
            Assert.Equal(ResultCode.Success, protocol.Read1Bit(PLCProtocol.OperandTypeReadWrite1Bit.ForcedOutputs, 5, ref forced));
            Assert.False(forced);
            connection.Close();
        }

        [Fact]
        public void PLCInformationComesFromTheStandInRegisters()
        {
            using PLCStandIn standIn = new PLCStandIn(0x67, 0, 240, 1);
            ushort[] d = standIn.D;
            (d[8023], d[8024], d[8004], d[8056], d[8031]) = (3, 12, 0x8000, 3100, 0x0002);
            (d[8470], d[8471], d[8120], d[8121]) = (0x0101, 0x0120, 0x0201, 0x0130);
            (d[8596], d[8597], d[8598], d[8599], d[8600], d[8601]) = (0x002C, 2, 0x0011, 0x0100, 0x0012, 0x0200);
            (d[8122], d[8123], d[8126], d[8127]) = (0x0031, 0x0110, 0x0033, 0x0130);
            standIn.Start();
            PLCCommunication plc = Connect(standIn);

            Assert.Equal(ResultCode.Success, plc.GetFirmwareVersion(out int version, out int revision));
            Assert.Equal((240, 1), (version, revision));
            Assert.Equal(ResultCode.Success, plc.GetScanTime(out int current, out int max));
            Assert.Equal((3, 12), (current, max));
            Assert.Equal(ResultCode.Success, plc.GetCalender(out DateTime calender));
            Assert.InRange(calender, DateTime.Now.AddSeconds(-5), DateTime.Now.AddSeconds(5));
            Assert.Equal(ResultCode.Success, plc.GetCPU(out CPUType cpu));
            Assert.Equal(CPUType.M16C65, cpu);
            Assert.Equal(ResultCode.Success, plc.GetBatteryVoltage(8056, out ushort battery));
            Assert.Equal(3100, battery);
            Assert.Equal(ResultCode.Success, plc.IsSDCard(out bool card));
            Assert.True(card);

            Assert.Equal(ResultCode.Success, plc.GetExpansionAndHMIModuleInformation(out ExpansionModuleInformation[] modules));
            Assert.Equal((0x0101, 0x0120, 0x0201, 0x0130), (modules[0].ID, modules[0].Version, modules[15].ID, modules[15].Version));
            Assert.Equal(ResultCode.Success, plc.GetExpansionMasterSlaveModuleInformation(out ExpansionModuleMasterSlaveInformation[] slaves));
            Assert.Equal((2, 0x0011, 0x0012), (slaves[0].SlaveCnt, slaves[1].ID, slaves[2].ID));
            Assert.Equal(ResultCode.Success, plc.GetExpansionModuleBluetoothInformation(out ExpansionModuleBluetoothInformation[] bluetooth));
            Assert.Equal((0x0031, 0x0033, 0x0130), (bluetooth[0].ID, bluetooth[2].ID, bluetooth[2].Version));
        }

        [Fact]
        public void ReadDeviceDataRefusesAReplyWithAWrongBCC()
        {
            // ACK, device "FF", code '0', the two words, then the BCC with its last bit turned.
            string reply = "\u0006" + "FF0" + "1234ABCD";
            reply += (reply.Aggregate(0, (bcc, c) => bcc ^ c) ^ 1).ToString("X2") + "\r";
            using TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                using TcpClient client = listener.AcceptTcpClient();
                NetworkStream stream = client.GetStream();
                while (stream.ReadByte() is not ('\r' or -1))
                {
                }
                stream.Write(Encoding.ASCII.GetBytes(reply));
            });
            PLCCommunication plc = new PLCCommunication();
            plc.InitializeConnection(ConnectionType.Ethernet, 0xFF, PLCType.FC6A_C16E);
            plc.SetEthernetSetting("127.0.0.1", (ushort)((IPEndPoint)listener.LocalEndpoint).Port, 1000, 400, 0);

            Assert.Equal(ResultCode.CommunicationError, plc.ReadDeviceData(OperandTypeReadWriteNBytes.DataRegisters, 100, 4, out byte[] read));
            Assert.Empty(read);
        }

        [Fact]
        public void APLCThatDoesNotListenGivesConnectionError()
        {
            PLCStandIn standIn = new PLCStandIn();
            standIn.Start();
            standIn.Dispose();

            Assert.Equal(ResultCode.ConnectionError, Connect(standIn, timeout: 200).GetPLCState(out _));
            Assert.Equal(ResultCode.ConnectionError, Connect(standIn, timeout: 200).GetAccessToken(out byte[] token));
            Assert.Empty(token);
        }
    }
}
