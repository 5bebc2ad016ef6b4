using System;
using System.Collections.Generic;

namespace Communications
{
    /// <summary>
    /// Maintenance protocol of the FT1A SmartAXIS.
    /// </summary>
    class FT1AProtocol : PLCProtocol
    {
        /// <summary>
        /// Data type of each operand type of 1-bit reads and writes.
        /// </summary>
        protected readonly Dictionary<OperandTypeReadWrite1Bit, DataTypeReadWrite1Bit> BitDataTypes = new Dictionary<OperandTypeReadWrite1Bit, DataTypeReadWrite1Bit>
        {
            { OperandTypeReadWrite1Bit.Inputs, DataTypeReadWrite1Bit.Inputs },
            { OperandTypeReadWrite1Bit.Outputs, DataTypeReadWrite1Bit.Outputs },
            { OperandTypeReadWrite1Bit.InternalRelay, DataTypeReadWrite1Bit.InternalRelayFT1A },
            { OperandTypeReadWrite1Bit.ShiftRegister, DataTypeReadWrite1Bit.ShiftRegister },
            { OperandTypeReadWrite1Bit.ForcedInputs, DataTypeReadWrite1Bit.ForcedInputs },
            { OperandTypeReadWrite1Bit.EnableDisableForceInputs, DataTypeReadWrite1Bit.EnableDisableForceInputs },
            { OperandTypeReadWrite1Bit.ForcedOutputs, DataTypeReadWrite1Bit.ForcedOutputs },
            { OperandTypeReadWrite1Bit.EnableDisableForceOutputs, DataTypeReadWrite1Bit.EnableDisableForceOutputs }
        };

        /// <summary>
        /// Data type of each operand type of N-byte reads and writes (the FT1A has no extra data registers of the FC5A).
        /// </summary>
        protected readonly Dictionary<OperandTypeReadWriteNBytes, DataTypeReadWriteNBytes> BytesDataTypes = new Dictionary<OperandTypeReadWriteNBytes, DataTypeReadWriteNBytes>
        {
            { OperandTypeReadWriteNBytes.Inputs, DataTypeReadWriteNBytes.Inputs },
            { OperandTypeReadWriteNBytes.Outputs, DataTypeReadWriteNBytes.Outputs },
            { OperandTypeReadWriteNBytes.InternalRelay, DataTypeReadWriteNBytes.InternalRelayFT1A },
            { OperandTypeReadWriteNBytes.ForcedInputs, DataTypeReadWriteNBytes.ForcedInputs },
            { OperandTypeReadWriteNBytes.EnableDisableForceInputs, DataTypeReadWriteNBytes.EnableDisableForceInputs },
            { OperandTypeReadWriteNBytes.ForcedOutputs, DataTypeReadWriteNBytes.ForcedOutputs },
            { OperandTypeReadWriteNBytes.EnableDisableForceOutputs, DataTypeReadWriteNBytes.EnableDisableForceOutputs },
            { OperandTypeReadWriteNBytes.ShiftRegister, DataTypeReadWriteNBytes.ShiftRegister },
            { OperandTypeReadWriteNBytes.TimersPreset, DataTypeReadWriteNBytes.TimersPreset },
            { OperandTypeReadWriteNBytes.TimersCurrent, DataTypeReadWriteNBytes.TimersCurrent },
            { OperandTypeReadWriteNBytes.CountersPreset, DataTypeReadWriteNBytes.CountersPreset },
            { OperandTypeReadWriteNBytes.CountersCurrent, DataTypeReadWriteNBytes.CountersCurrent },
            { OperandTypeReadWriteNBytes.DataRegisters, DataTypeReadWriteNBytes.DataRegistersFT1A },
            { OperandTypeReadWriteNBytes.Clock, DataTypeReadWriteNBytes.Clock },
            { OperandTypeReadWriteNBytes.AnalogInputs, DataTypeReadWriteNBytes.AnalogInputs }
        };

        public override ResultCode Write1Bit(OperandTypeReadWrite1Bit operandType, int operandNo, bool writeBit)
        {
            return BitDataTypes.TryGetValue(operandType, out DataTypeReadWrite1Bit dataType) ? Write1Bit(dataType, operandNo, writeBit) : ResultCode.ArgumentError;
        }

        public override ResultCode Read1Bit(OperandTypeReadWrite1Bit operandType, int operandNo, ref bool readBit)
        {
            return BitDataTypes.TryGetValue(operandType, out DataTypeReadWrite1Bit dataType) ? Read1Bit(dataType, operandNo, ref readBit) : ResultCode.ArgumentError;
        }

        public override ResultCode WriteNBytes(OperandTypeReadWriteNBytes operandType, int operandNo, byte[] writeData)
        {
            return BytesDataTypes.TryGetValue(operandType, out DataTypeReadWriteNBytes dataType) ? WriteNBytes(dataType, operandNo, writeData) : ResultCode.ArgumentError;
        }

        public override ResultCode ReadNBytes(OperandTypeReadWriteNBytes operandType, int operandNo, ref byte[] readData)
        {
            return BytesDataTypes.TryGetValue(operandType, out DataTypeReadWriteNBytes dataType) ? ReadNBytes(dataType, operandNo, ref readData) : ResultCode.ArgumentError;
        }

        /// <summary>
        /// Reads the user program, 2 hex characters a byte; there is no binary transfer.
        /// </summary>
        public override ResultCode ReadUserProgram(TransferMode transferMode, PLCType plcType, string saveUserProgramFilePath, Action<int> progress = null)
        {
            return transferMode == TransferMode.Binary ? ResultCode.ArgumentError : ReadUserProgram(DataTypeReadWriteUserProgram.ASCIIFormatFT1AFT6A, plcType, saveUserProgramFilePath, progress);
        }

        /// <summary>
        /// Writes the user program, 2 hex characters a byte; there is no binary transfer.
        /// </summary>
        public override ResultCode WriteUserProgram(TransferMode transferMode, PLCType plcType, string writeUserProgramFilePath, Action<int> progress = null)
        {
            return transferMode == TransferMode.Binary ? ResultCode.ArgumentError : WriteUserProgram(DataTypeReadWriteUserProgram.ASCIIFormatFT1AFT6A, plcType, writeUserProgramFilePath, progress);
        }
    }
}
