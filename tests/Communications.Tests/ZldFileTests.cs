using System;
using System.IO;
using Communications;
using Xunit;

namespace Communications.Tests
{
    public class ZldFileTests
    {
        // CRC16 of the .zld header (polynomial 0x8408, initial value 0).
        internal static ushort Crc(byte[] data, int start, int length)
        {
            ushort crc = 0;
            for (int i = start; i < start + length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (ushort)(((crc & 1) > 0) ? (crc >> 1) ^ 0x8408 : (crc >> 1));
                }
            }
            return crc;
        }

        [Fact]
        public void GetPLCTypeReadsVersion1FileAndRejectsBrokenOrMissingFile()
        {
            string path = Path.GetTempFileName();
            byte[] data = new byte[16];
            BitConverter.GetBytes((ushort)1).CopyTo(data, 2);
            BitConverter.GetBytes((ushort)8).CopyTo(data, 4); // FC5A_C10 in .zld numbering
            BitConverter.GetBytes(Crc(data, 2, data.Length - 2)).CopyTo(data, 0);
            File.WriteAllBytes(path, data);

            PLCCommunication plc = new PLCCommunication();
            Assert.Equal(ResultCode.Success, plc.GetPLCType(path, out PLCType plcType));
            Assert.Equal(PLCType.FC5A_C10, plcType);

            data[10] ^= 0xFF;
            File.WriteAllBytes(path, data);
            Assert.Equal(ResultCode.FileError, plc.GetPLCType(path, out plcType));

            File.Delete(path);
            Assert.Equal(ResultCode.ArgumentError, plc.GetPLCType(path, out plcType));
        }
    }
}
