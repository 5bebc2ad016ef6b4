using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using DeviceStandIn;
using Xunit;
using static Communications.Tests.PLCProtocolTests;

namespace Communications.Tests
{
    public class PLCAccessTests
    {
        [Fact]
        public void ClearsEmptyTheStandInData()
        {
            using PLCStandIn standIn = new PLCStandIn();
            (standIn.D[5], standIn.D[8005], standIn.D[8006], standIn.TimerCurrent[2], standIn.M[12], standIn.Q[3]) = (7, 0x0204, 3, 4, true, true);
            standIn.Start();
            PLCCommunication plc = Connect(standIn);

            Assert.Equal(ResultCode.Success, plc.ClearError());
            Assert.Equal(new ushort[] { 0, 0, 7 }, new[] { standIn.D[8005], standIn.D[8006], standIn.D[5] });
            Assert.Equal(ResultCode.Success, plc.ClearDataAll());
            Assert.Equal(new ushort[] { 0, 0 }, new[] { standIn.D[5], standIn.TimerCurrent[2] });
            Assert.False(standIn.M[12] || standIn.Q[3]);
        }

        [Fact]
        public void ChangedPresetsAreConfirmedOrCleared()
        {
            using PLCStandIn standIn = new PLCStandIn();
            standIn.Start();
            PLCCommunication plc = Connect(standIn);

            Assert.Equal(ResultCode.Success, plc.WriteDeviceData(OperandTypeReadWriteNBytes.TimersPreset, 1, new byte[] { 0, 50 }));
            Assert.Equal(ResultCode.Success, plc.ConfirmChangedTimerOrCounterPresetValues());
            Assert.Equal(ResultCode.Success, plc.GetPLCState(out PLCState state));
            Assert.Equal(50, standIn.ProgramTimerPreset[1]);
            Assert.False(state.TimerCounterPresetValueChange);

            (standIn.TimerPreset[1], standIn.CounterPreset[2], standIn.ProgramCounterPreset[2], standIn.PresetChanged) = (9, 1, 20, true);
            Assert.Equal(ResultCode.Success, plc.ClearTimerCounter());
            Assert.Equal(new ushort[] { 50, 20 }, new[] { standIn.TimerPreset[1], standIn.CounterPreset[2] });
            Assert.False(standIn.PresetChanged);
        }

        [Fact]
        public void ProtectionIsLiftedAndSetAgainWithTheProtectCode()
        {
            using PLCStandIn standIn = new PLCStandIn { ProtectCode = "ab12", ProtectionSetting = '3', Protection = '3' };
            standIn.Start();
            PLCCommunication plc = Connect(standIn);
            byte[] code = Encoding.ASCII.GetBytes("ab12");

            Assert.Equal(ResultCode.Success, plc.ChangeUserProgramProtection(false, code, false));
            Assert.Equal(ResultCode.Success, plc.GetPLCState(out PLCState state));
            Assert.Equal(PLCState.UserProgramProtection.NoProtection, state.Protection);
            Assert.Equal(ResultCode.Success, plc.ChangeUserProgramProtection(true, code, false));
            Assert.Equal(ResultCode.Success, plc.GetPLCState(out state));
            Assert.Equal(PLCState.UserProgramProtection.ReadAndWriteProtection, state.Protection);
            Assert.Equal(ResultCode.IncorrectPassword, plc.ChangeUserProgramProtection(false, Encoding.ASCII.GetBytes("ab1"), false));
        }

        [Fact]
        public void AccountsGetTheirRights()
        {
            using PLCStandIn standIn = new PLCStandIn(0x67, 0, 150);
            standIn.Accounts["viewer"] = ("view", true);
            standIn.Accounts["admin"] = ("1234", false);
            standIn.Start();
            PLCCommunication plc = Connect(standIn);

            plc.SetPLCAccount(new PLCConnectionAccount("viewer", "view", false));
            Assert.Equal(ResultCode.Success, plc.ReadDeviceData(OperandTypeReadWriteNBytes.DataRegisters, 0, 2, out _));
            Assert.Equal(ResultCode.AccessControlWriteProtected, plc.WriteDeviceData(OperandTypeReadWriteNBytes.DataRegisters, 0, new byte[] { 0, 1 }));
            plc.SetPLCAccount(new PLCConnectionAccount("admin", "1234", false));
            Assert.Equal(ResultCode.Success, plc.WriteDeviceData(OperandTypeReadWriteNBytes.DataRegisters, 0, new byte[] { 0, 1 }));
            plc.SetPLCAccount(new PLCConnectionAccount("guest", "1234", false));
            Assert.Equal(ResultCode.AccessControlReadWriteProtected, plc.ReadDeviceData(OperandTypeReadWriteNBytes.DataRegisters, 0, 2, out _));
        }

        [Fact]
        public void SerialAndUSBLinksReachTheStandInOverAPtyPair()
        {
            string dir = Directory.CreateTempSubdirectory().FullName, device = Path.Combine(dir, "plc"), tool = Path.Combine(dir, "tool");
            using Process socat = Process.Start("socat", $"pty,raw,echo=0,link={device} pty,raw,echo=0,link={tool}");
            try
            {
                Assert.True(SpinWait.SpinUntil(() => File.Exists(device) && File.Exists(tool), 2000));
                using PLCStandIn standIn = new PLCStandIn();
                standIn.D[7] = 0x1234;
                standIn.ServeSerial(device);

                PLCCommunication serial = new PLCCommunication(), usb = new PLCCommunication();
                serial.InitializeConnection(ConnectionType.Serial, 0xFF, PLCType.FC6A_C16E);
                serial.SetSerialSetting(tool, BaudRate.bps9600, DataBits.bit8, Parity.None, StopBits.One, 1000, 400, 0);
                usb.InitializeConnection(ConnectionType.USB, 0xFF, PLCType.FC6A_C16E);
                usb.SetUSBSetting(tool, 1000, 400, 0);
                foreach (PLCCommunication plc in new[] { serial, usb })
                {
                    Assert.Equal(ResultCode.Success, plc.GetPLCState(out PLCState state));
                    Assert.Equal(PLCType.FC6A_C16E, state.PLCType);
                    Assert.Equal(ResultCode.Success, plc.ReadDeviceData(OperandTypeReadWriteNBytes.DataRegisters, 7, 2, out byte[] data));
                    Assert.Equal(new byte[] { 0x12, 0x34 }, data);
                }

                // Bluetooth on a serial link keeps it open between calls until it is terminated.
                Assert.Equal(ResultCode.Success, serial.CreateBluetoothCommunication());
                Assert.Equal(ResultCode.Success, serial.GetPLCState(out _));
                Assert.Equal(ResultCode.Success, serial.TerminateBluetoothCommunication());
            }
            finally
            {
                socat.Kill();
                socat.WaitForExit();
                Directory.Delete(dir, true);
            }
        }
    }
}
