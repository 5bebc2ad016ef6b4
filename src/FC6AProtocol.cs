using System;
using System.Collections.Generic;

namespace Communications
{
    /// <summary>
    /// Maintenance protocol of the FC6A MicroSmart.
    /// </summary>
    class FC6AProtocol : PLCProtocol
    {
        /// <summary>
        /// The only system files of the web pages that WriteHTMLData writes.
        /// </summary>
        public string[] WebPageEditorSystemFilesToEdit { get; set; }

        /// <summary>
        /// The FT1A's data types, and the FC6A book operand types, which go in the same 4-digit operand field as inputs, outputs and data registers.
        /// </summary>
        private static readonly Dictionary<OperandTypeReadWrite1Bit, DataTypeReadWrite1Bit> BitDataTypes = new Dictionary<OperandTypeReadWrite1Bit, DataTypeReadWrite1Bit>(FT1AProtocol.BitDataTypes)
        {
            { OperandTypeReadWrite1Bit.InputsFC6ABook, DataTypeReadWrite1Bit.Inputs },
            { OperandTypeReadWrite1Bit.OutputsFC6ABook, DataTypeReadWrite1Bit.Outputs }
        };

        private static readonly Dictionary<OperandTypeReadWriteNBytes, DataTypeReadWriteNBytes> BytesDataTypes = new Dictionary<OperandTypeReadWriteNBytes, DataTypeReadWriteNBytes>(FT1AProtocol.BytesDataTypes)
        {
            { OperandTypeReadWriteNBytes.InputsFC6ABook, DataTypeReadWriteNBytes.Inputs },
            { OperandTypeReadWriteNBytes.OutputsFC6ABook, DataTypeReadWriteNBytes.Outputs },
            { OperandTypeReadWriteNBytes.DataRegisterFC6ABook, DataTypeReadWriteNBytes.DataRegistersFT1A }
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

        /// <summary>
        /// Reads the comment data (.cmt) as the user program is read, with its own data type.
        /// </summary>
        public ResultCode ReadComment(TransferMode transferMode, PLCType plcType, string saveCommentPath, Action<int> progress)
        {
            return transferMode == TransferMode.Binary ? ResultCode.ArgumentError : ReadUserProgram(DataTypeReadWriteUserProgram.CommentFC6A, plcType, saveCommentPath, progress);
        }

        /// <summary>
        /// Writes the comment data (.cmt) as the user program is written, with its own data type.
        /// </summary>
        public ResultCode WriteComment(TransferMode transferMode, PLCType plcType, string writeCommentPath, Action<int> progress)
        {
            return transferMode == TransferMode.Binary ? ResultCode.ArgumentError : WriteUserProgram(DataTypeReadWriteUserProgram.CommentFC6A, plcType, writeCommentPath, progress);
        }

        /// <summary>
        /// Sends the firmware image of the HMI module (target "H00") or of the expansion module in slotNo ("E" and the slot as 2 digits).
        /// </summary>
        public ResultCode WriteFirmwareExpansionModule(string path, PLCType plcType, ExpansionModuleType moduleType, int slotNo, Action<int, int> progress)
        {
            return WriteFirmwareImage(path, moduleType == ExpansionModuleType.HMI ? "H00" : "E" + slotNo.ToString("D2"), true, progress);
        }
    }
}
