using System;

namespace Communications
{
    /// <summary>
    /// An expansion or HMI module: its ID and version words.
    /// </summary>
    public struct ExpansionModuleInformation
    {
        public ushort ID { get; set; }
        public ushort Version { get; set; }

        public bool Deserialize(PLCType plcType, byte[] data, int offset)
        {
            try
            {
                ID = (ushort)((data[offset] << 8) | data[offset + 1]);
                Version = (ushort)((data[offset + 2] << 8) | data[offset + 3]);
            }
            catch
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// A master or slave module: its ID and, for the master, the number of slaves.
    /// </summary>
    public struct ExpansionModuleMasterSlaveInformation
    {
        public ushort ID { get; set; }
        public int SlaveCnt { get; set; }

        public bool Deserialize(byte[] data, int offset)
        {
            try
            {
                ID = (ushort)((data[offset] << 8) | data[offset + 1]);
                SlaveCnt = (data[offset + 2] << 8) | data[offset + 3];
            }
            catch
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// A Bluetooth module on the option board: its ID and version words.
    /// </summary>
    public struct ExpansionModuleBluetoothInformation
    {
        public ushort ID { get; set; }
        public ushort Version { get; set; }

        public bool Deserialize(byte[] data, int offset)
        {
            try
            {
                ID = (ushort)((data[offset] << 8) | data[offset + 1]);
                Version = (ushort)((data[offset + 2] << 8) | data[offset + 3]);
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
