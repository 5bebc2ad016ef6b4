// Connects to a PLC over Ethernet, prints its state and firmware version, writes D0 and reads D0-D4 back.
// Usage: dotnet run --project example -- HOST PORT
using System;
using Communications;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            PLCCommunication plc = new PLCCommunication();
            plc.InitializeConnection(ConnectionType.Ethernet, 0xFF, PLCType.FC6A_C16E);
            plc.SetEthernetSetting(args[0], ushort.Parse(args[1]), 3000, 400, 0);

            ResultCode result = plc.GetPLCState(out PLCState state);
            Console.WriteLine("State: {0}, {1}, protection {2}, type {3}", result, state.PLCOperatingStatus, state.Protection, state.PLCType);
            result = plc.GetFirmwareVersion(out int version, out int revision);
            Console.WriteLine("Firmware: {0}, version {1}, revision {2}", result, version, revision);

            result = plc.WriteDeviceData(OperandTypeReadWriteNBytes.DataRegisters, 0, new byte[] { 0x04, 0xD2 });
            Console.WriteLine("Write D0 = 1234: {0}", result);
            result = plc.ReadDeviceData(OperandTypeReadWriteNBytes.DataRegisters, 0, 10, out byte[] data);
            Console.Write("Read D0-D4: {0}", result);
            for (int i = 0; i + 1 < data.Length; i += 2)
            {
                Console.Write(" {0}", (data[i] << 8) | data[i + 1]);
            }
            Console.WriteLine();
            return result == ResultCode.Success ? 0 : 1;
        }
    }
}
