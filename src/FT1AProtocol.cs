using System;

namespace Communications
{
    /// <summary>
    /// Maintenance protocol of the FT1A SmartAXIS.
    /// </summary>
    class FT1AProtocol : PLCProtocol
    {
        public override ResultCode Write1Bit(OperandTypeReadWrite1Bit operandType, int operandNo, bool writeBit)
        {
            throw new NotImplementedException();
        }

        public override ResultCode Read1Bit(OperandTypeReadWrite1Bit operandType, int operandNo, ref bool readBit)
        {
            throw new NotImplementedException();
        }

        public override ResultCode WriteNBytes(OperandTypeReadWriteNBytes operandType, int operandNo, byte[] writeData)
        {
            throw new NotImplementedException();
        }

        public override ResultCode ReadNBytes(OperandTypeReadWriteNBytes operandType, int operandNo, ref byte[] readData)
        {
            throw new NotImplementedException();
        }

        public override ResultCode ReadUserProgram(TransferMode transferMode, PLCType plcType, string saveUserProgramFilePath, Action<int> progress = null)
        {
            throw new NotImplementedException();
        }

        public override ResultCode WriteUserProgram(TransferMode transferMode, PLCType plcType, string writeUserProgramFilePath, Action<int> progress = null)
        {
            throw new NotImplementedException();
        }
    }
}
