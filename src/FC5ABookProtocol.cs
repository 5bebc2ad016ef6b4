/*
 * Translates the generic operand-based PLC calls into this protocol's data-type codes and passes
 * each accepted request to the data-type overloads from the PLCProtocol base class. Each of the
 * four bit and byte accessors is a fixed lookup table: the operand value picks one DataType value,
 * and any operand missing from the table gets ArgumentError before anything is sent. Internal
 * relays and data registers use their FT1A codes and extra data registers use the FC5A code; every
 * other case keeps its name. User program transfer rejects binary mode and otherwise uses the
 * ASCII format code. The class holds no fields of its own.
 */
using System;

namespace Communications
{
    class FC5ABookProtocol : PLCProtocol
    {
        /// <summary>
        /// Turns the operand kind into the bit-level DataType code and passes the device number and
        /// value on unchanged. This method does not check the range of the number.
        /// </summary>
        public override ResultCode Write1Bit(OperandTypeReadWrite1Bit deviceType, int deviceNo, bool writeBit)
        {
            DataTypeReadWrite1Bit dataType;
            switch (deviceType)
            {
                case OperandTypeReadWrite1Bit.Inputs:
                    dataType = DataTypeReadWrite1Bit.Inputs;
                    break;

                case OperandTypeReadWrite1Bit.Outputs:
                    dataType = DataTypeReadWrite1Bit.Outputs;
                    break;

                // Internal relays are the only 1-bit case whose code name differs from the operand
                // name. They use the FT1A relay code.
                case OperandTypeReadWrite1Bit.InternalRelay:
                    dataType = DataTypeReadWrite1Bit.InternalRelayFT1A;
                    break;

                case OperandTypeReadWrite1Bit.ShiftRegister:
                    dataType = DataTypeReadWrite1Bit.ShiftRegister;
                    break;

                case OperandTypeReadWrite1Bit.ForcedInputs:
                    dataType = DataTypeReadWrite1Bit.ForcedInputs;
                    break;

                case OperandTypeReadWrite1Bit.EnableDisableForceInputs:
                    dataType = DataTypeReadWrite1Bit.EnableDisableForceInputs;
                    break;

                case OperandTypeReadWrite1Bit.ForcedOutputs:
                    dataType = DataTypeReadWrite1Bit.ForcedOutputs;
                    break;

                case OperandTypeReadWrite1Bit.EnableDisableForceOutputs:
                    dataType = DataTypeReadWrite1Bit.EnableDisableForceOutputs;
                    break;

                // Any operand value outside these eight cases returns ArgumentError, and the
                // connection is never used.
                default:
                    return ResultCode.ArgumentError;

            }

            // The first argument is a DataType value, so overload resolution calls the inherited
            // data-type Write1Bit rather than this method. Its result code is returned unchanged.
            return Write1Bit(dataType, deviceNo, writeBit);
        }

        /// <summary>
        /// Uses the same eight-case table as Write1Bit. Only the forwarded call assigns readBit, so
        /// on ArgumentError the variable keeps whatever value the caller passed in.
        /// </summary>
        public override ResultCode Read1Bit(OperandTypeReadWrite1Bit operandType, int operandNo, ref bool readBit)
        {
            DataTypeReadWrite1Bit dataType;
            switch (operandType)
            {
                case OperandTypeReadWrite1Bit.Inputs:
                    dataType = DataTypeReadWrite1Bit.Inputs;
                    break;

                case OperandTypeReadWrite1Bit.Outputs:
                    dataType = DataTypeReadWrite1Bit.Outputs;
                    break;

                case OperandTypeReadWrite1Bit.InternalRelay:
                    dataType = DataTypeReadWrite1Bit.InternalRelayFT1A;
                    break;

                case OperandTypeReadWrite1Bit.ShiftRegister:
                    dataType = DataTypeReadWrite1Bit.ShiftRegister;
                    break;

                case OperandTypeReadWrite1Bit.ForcedInputs:
                    dataType = DataTypeReadWrite1Bit.ForcedInputs;
                    break;

                case OperandTypeReadWrite1Bit.EnableDisableForceInputs:
                    dataType = DataTypeReadWrite1Bit.EnableDisableForceInputs;
                    break;

                case OperandTypeReadWrite1Bit.ForcedOutputs:
                    dataType = DataTypeReadWrite1Bit.ForcedOutputs;
                    break;

                case OperandTypeReadWrite1Bit.EnableDisableForceOutputs:
                    dataType = DataTypeReadWrite1Bit.EnableDisableForceOutputs;
                    break;

                default:
                    // Unknown operands fail here, before the ref argument is touched.
                    return ResultCode.ArgumentError;

            }

            // Passing readBit by ref lets the inherited overload write the bit straight into the
            // caller's variable.
            return Read1Bit(dataType, operandNo, ref readBit);
        }

        /// <summary>
        /// The byte-level table accepts sixteen operand kinds, adding timers, counters, clock and
        /// analog inputs to the bit-level set. writeData is passed on as given, and this method
        /// checks neither its length nor null.
        /// </summary>
        public override ResultCode WriteNBytes(OperandTypeReadWriteNBytes operandType, int operandNo, byte[] writeData)
        {
            DataTypeReadWriteNBytes dataType;

            switch (operandType)
            {
                case OperandTypeReadWriteNBytes.Inputs:
                    dataType = DataTypeReadWriteNBytes.Inputs;
                    break;

                case OperandTypeReadWriteNBytes.Outputs:
                    dataType = DataTypeReadWriteNBytes.Outputs;
                    break;

                case OperandTypeReadWriteNBytes.InternalRelay:
                    dataType = DataTypeReadWriteNBytes.InternalRelayFT1A;
                    break;

                case OperandTypeReadWriteNBytes.ForcedInputs:
                    dataType = DataTypeReadWriteNBytes.ForcedInputs;
                    break;

                case OperandTypeReadWriteNBytes.EnableDisableForceInputs:
                    dataType = DataTypeReadWriteNBytes.EnableDisableForceInputs;
                    break;

                case OperandTypeReadWriteNBytes.ForcedOutputs:
                    dataType = DataTypeReadWriteNBytes.ForcedOutputs;
                    break;

                case OperandTypeReadWriteNBytes.EnableDisableForceOutputs:
                    dataType = DataTypeReadWriteNBytes.EnableDisableForceOutputs;
                    break;

                case OperandTypeReadWriteNBytes.ShiftRegister:
                    dataType = DataTypeReadWriteNBytes.ShiftRegister;
                    break;

                case OperandTypeReadWriteNBytes.TimersPreset:
                    dataType = DataTypeReadWriteNBytes.TimersPreset;
                    break;

                case OperandTypeReadWriteNBytes.TimersCurrent:
                    dataType = DataTypeReadWriteNBytes.TimersCurrent;
                    break;

                case OperandTypeReadWriteNBytes.CountersPreset:
                    dataType = DataTypeReadWriteNBytes.CountersPreset;
                    break;

                case OperandTypeReadWriteNBytes.CountersCurrent:
                    dataType = DataTypeReadWriteNBytes.CountersCurrent;
                    break;

                // Data registers use the FT1A code. With internal relays and extra data registers,
                // this is one of three byte-level cases whose code name differs from the operand
                // name.
                case OperandTypeReadWriteNBytes.DataRegisters:
                    dataType = DataTypeReadWriteNBytes.DataRegistersFT1A;
                    break;

                case OperandTypeReadWriteNBytes.Clock:
                    dataType = DataTypeReadWriteNBytes.Clock;
                    break;

                case OperandTypeReadWriteNBytes.AnalogInputs:
                    dataType = DataTypeReadWriteNBytes.AnalogInputs;
                    break;

                // Extra data registers are the only case that uses an FC5A-suffixed code.
                case OperandTypeReadWriteNBytes.ExtraDataRegisters:
                    dataType = DataTypeReadWriteNBytes.ExtraDataRegistersFC5A;
                    break;

                default:
                    // Operands not listed return ArgumentError without any traffic.
                    return ResultCode.ArgumentError;
            }

            // Overload resolution on the DataType argument sends this to the inherited data-type
            // WriteNBytes, whose result is returned as is.
            return WriteNBytes(dataType, operandNo, writeData);
        }

        /// <summary>
        /// Uses the same sixteen-case table as WriteNBytes. readData is passed by ref, so the
        /// inherited overload can replace the caller's array. If the operand is rejected, the array
        /// stays as the caller supplied it.
        /// </summary>
        public override ResultCode ReadNBytes(OperandTypeReadWriteNBytes operandType, int operandNo, ref byte[] readData)
        {
            DataTypeReadWriteNBytes dataType;

            switch (operandType)
            {
                case OperandTypeReadWriteNBytes.Inputs:
                    dataType = DataTypeReadWriteNBytes.Inputs;
                    break;

                case OperandTypeReadWriteNBytes.Outputs:
                    dataType = DataTypeReadWriteNBytes.Outputs;
                    break;

                case OperandTypeReadWriteNBytes.InternalRelay:
                    dataType = DataTypeReadWriteNBytes.InternalRelayFT1A;
                    break;

                case OperandTypeReadWriteNBytes.ForcedInputs:
                    dataType = DataTypeReadWriteNBytes.ForcedInputs;
                    break;

                case OperandTypeReadWriteNBytes.EnableDisableForceInputs:
                    dataType = DataTypeReadWriteNBytes.EnableDisableForceInputs;
                    break;

                case OperandTypeReadWriteNBytes.ForcedOutputs:
                    dataType = DataTypeReadWriteNBytes.ForcedOutputs;
                    break;

                case OperandTypeReadWriteNBytes.EnableDisableForceOutputs:
                    dataType = DataTypeReadWriteNBytes.EnableDisableForceOutputs;
                    break;

                case OperandTypeReadWriteNBytes.ShiftRegister:
                    dataType = DataTypeReadWriteNBytes.ShiftRegister;
                    break;

                case OperandTypeReadWriteNBytes.TimersPreset:
                    dataType = DataTypeReadWriteNBytes.TimersPreset;
                    break;

                case OperandTypeReadWriteNBytes.TimersCurrent:
                    dataType = DataTypeReadWriteNBytes.TimersCurrent;
                    break;

                case OperandTypeReadWriteNBytes.CountersPreset:
                    dataType = DataTypeReadWriteNBytes.CountersPreset;
                    break;

                case OperandTypeReadWriteNBytes.CountersCurrent:
                    dataType = DataTypeReadWriteNBytes.CountersCurrent;
                    break;

                case OperandTypeReadWriteNBytes.DataRegisters:
                    dataType = DataTypeReadWriteNBytes.DataRegistersFT1A;
                    break;

                case OperandTypeReadWriteNBytes.Clock:
                    dataType = DataTypeReadWriteNBytes.Clock;
                    break;

                case OperandTypeReadWriteNBytes.AnalogInputs:
                    dataType = DataTypeReadWriteNBytes.AnalogInputs;
                    break;

                case OperandTypeReadWriteNBytes.ExtraDataRegisters:
                    dataType = DataTypeReadWriteNBytes.ExtraDataRegistersFC5A;
                    break;

                default:
                    // Rejection happens before the forwarded call, so readData is untouched on
                    // this path.
                    return ResultCode.ArgumentError;

            }

            return ReadNBytes(dataType, operandNo, ref readData);
        }

        /// <summary>
        /// Binary transfer is refused outright. Every other TransferMode value goes to the ASCII
        /// format code, so plcType, the path and progress are used only on that branch.
        /// </summary>
        public override ResultCode ReadUserProgram(TransferMode transferMode, PLCType plcType, string saveUserProgramFilePath, Action<int> progress = null)
        {
            if (transferMode == TransferMode.Binary)
            {
                return ResultCode.ArgumentError;
            }
            else
            {
                // Calls the protected data-type overload, which this class does not override. The
                // base class version therefore receives plcType, the path and the progress
                // callback unchanged.
                return ReadUserProgram(DataTypeReadWriteUserProgram.ASCIIFormat, plcType, saveUserProgramFilePath, progress);
            }
        }

        /// <summary>
        /// Follows the same rule as ReadUserProgram: Binary returns ArgumentError, and any other
        /// mode goes to the base overload with the ASCII format code.
        /// </summary>
        public override ResultCode WriteUserProgram(TransferMode transferMode, PLCType plcType, string writeUserProgramFilePath, Action<int> progress = null)
        {
            if (transferMode == TransferMode.Binary)
            {
                return ResultCode.ArgumentError;
            }
            else
            {
                // progress may be null. It is passed on as is, so the base overload decides
                // whether and when to call it.
                return WriteUserProgram(DataTypeReadWriteUserProgram.ASCIIFormat, plcType, writeUserProgramFilePath, progress);
            }
        }
    }
}
