using System;
using System.Collections.Generic;

namespace Communications
{
    /// <summary>
    /// Maintenance protocol of the PLC: the frames and the commands that every PLC series shares.
    /// </summary>
    internal abstract class PLCProtocol
    {
        /// <summary>
        /// Operand types of 1-bit reads and writes.
        /// </summary>
        public enum OperandTypeReadWrite1Bit
        {
            Inputs,
            Outputs,
            InternalRelay,
            ShiftRegister,
            ForcedInputs,
            EnableDisableForceInputs,
            ForcedOutputs,
            EnableDisableForceOutputs,
            InputsFC6ABook,
            OutputsFC6ABook
        }

        /// <summary>
        /// Data type characters of the clear command.
        /// </summary>
        public enum DataTypeClearData
        {
            All = 'Z',
            Error = 'E',
            Timer = 'T',
            Counter = 'C'
        }

        /// <summary>
        /// Data type characters of 1-bit reads and writes.
        /// </summary>
        protected enum DataTypeReadWrite1Bit
        {
            Inputs = 'x',
            Outputs = 'y',
            InternalRelayFT1A = 'm',
            ShiftRegister = 'r',
            ForcedInputs = 'f',
            EnableDisableForceInputs = 'g',
            EnableDisableForceOutputs = 'h'
        }

        /// <summary>
        /// Data type characters of N-byte reads and writes.
        /// </summary>
        protected enum DataTypeReadWriteNBytes
        {
            Inputs = 'X',
            Outputs = 'Y',
            InternalRelayFT1A = 'M',
            ForcedInputs = 'F',
            EnableDisableForceInputs = 'G',
            ForcedOutputs = 'H',
            EnableDisableForceOutputs = 'J',
            ShiftRegister = 'R',
            TimersPreset = 'T',
            TimersCurrent = 't',
            CountersPreset = 'C',
            CountersCurrent = 'c',
            DataRegistersFT1A = 'D',
            Clock = 'W',
            AnalogInputs = 'U',
            ExtraDataRegistersFC5A = 'A'
        }

        /// <summary>
        /// Data type characters of user program transfers.
        /// </summary>
        protected enum DataTypeReadWriteUserProgram
        {
            ASCIIFormat = 'P',
            ASCIIFormatFT1AFT6A = 'B'
        }

        public Connection Connection { get; set; }
        public int DeviceNo { get; set; } = 0xFF;
        public int Interval { get; set; }
        public int PacketMax { get; set; } = 400;

        public abstract ResultCode Write1Bit(OperandTypeReadWrite1Bit operandType, int operandNo, bool writeBit);
        public abstract ResultCode Read1Bit(OperandTypeReadWrite1Bit operandType, int operandNo, ref bool readBit);
        public abstract ResultCode WriteNBytes(OperandTypeReadWriteNBytes operandType, int operandNo, byte[] writeData);
        public abstract ResultCode ReadNBytes(OperandTypeReadWriteNBytes operandType, int operandNo, ref byte[] readData);
        public abstract ResultCode ReadUserProgram(TransferMode transferMode, PLCType plcType, string saveUserProgramFilePath, Action<int> progress = null);
        public abstract ResultCode WriteUserProgram(TransferMode transferMode, PLCType plcType, string writeUserProgramFilePath, Action<int> progress = null);

        protected ResultCode Write1Bit(DataTypeReadWrite1Bit dataType, int operandNo, bool writeBit)
        {
            throw new NotImplementedException();
        }

        protected ResultCode Read1Bit(DataTypeReadWrite1Bit dataType, int operandNo, ref bool readBit)
        {
            throw new NotImplementedException();
        }

        protected ResultCode WriteNBytes(DataTypeReadWriteNBytes dataType, int operandNo, byte[] writeData)
        {
            throw new NotImplementedException();
        }

        protected ResultCode ReadNBytes(DataTypeReadWriteNBytes dataType, int operandNo, ref byte[] readData)
        {
            throw new NotImplementedException();
        }

        protected virtual ResultCode ReadUserProgram(DataTypeReadWriteUserProgram dataType, PLCType plcType, string saveUserProgramPath, Action<int> progress = null)
        {
            throw new NotImplementedException();
        }

        protected virtual ResultCode WriteUserProgram(DataTypeReadWriteUserProgram dataType, PLCType plcType, string writeUserProgramPath, Action<int> progress = null)
        {
            throw new NotImplementedException();
        }

        protected byte[] MakeRequestCommand(char cont, char? cmd, char? dataType, byte[] data = null)
        {
            throw new NotImplementedException();
        }

        protected ResultCode ReadReplyContinuation(out byte[] receive, int expectedLength)
        {
            throw new NotImplementedException();
        }

        public ResultCode ReadPLCOperatingStatus(out PLCState plcState)
        {
            throw new NotImplementedException();
        }

        public ResultCode ReadPLCSystemProgramVersion(out int version)
        {
            throw new NotImplementedException();
        }

        public ResultCode OperatePLC(PLCState.RunStopState state, int timeout)
        {
            throw new NotImplementedException();
        }

        public ResultCode ReadScanTime(out int current, out int max)
        {
            throw new NotImplementedException();
        }

        public ResultCode ClearData(DataTypeClearData dataType)
        {
            throw new NotImplementedException();
        }

        public ResultCode ConfirmChangedTimerOrCounterPresetValues()
        {
            throw new NotImplementedException();
        }

        public ResultCode EnableOrDisableUserProgramProtection(byte[] password, bool protection, bool isObfuscationSupported)
        {
            throw new NotImplementedException();
        }

        public ResultCode VerifyConnectionAccount(PLCConnectionAccount account)
        {
            throw new NotImplementedException();
        }

        public ResultCode ReadHTMLData(string savePath, List<FileFolderInfo> files, Action<int, int> progress, int targetDrive, int oneTimePacketLength)
        {
            throw new NotImplementedException();
        }

        public ResultCode ReadHTMLData(string savePath, Action<int, int> progress, int targetDrive)
        {
            throw new NotImplementedException();
        }

        public ResultCode WriteHTMLData(string path, Action<int, int> progress, int targetDrive, bool isFC6ABookStandard)
        {
            throw new NotImplementedException();
        }

        public ResultCode WriteFirmware(string path, PLCType plcType, CPUType cpuType, bool force, Connection connection, Action<int, int> progress, CpuModuleTypes cpuModuleType)
        {
            throw new NotImplementedException();
        }

        public ResultCode WritePICFirmware(string path, Action<int> progress)
        {
            throw new NotImplementedException();
        }
    }
}
