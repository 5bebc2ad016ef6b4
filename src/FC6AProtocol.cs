using System;

namespace Communications
{
    /// <summary>
    /// Maintenance protocol of the FC6A MicroSmart.
    /// </summary>
    class FC6AProtocol : FT1AProtocol
    {
        /// <summary>
        /// The only system files of the web pages that WriteHTMLData writes.
        /// </summary>
        public string[] WebPageEditorSystemFilesToEdit { get; set; }

        /// <summary>
        /// The FT1A's data types, and the FC6A book operand types, which go in the same 4-digit operand field as inputs, outputs and data registers.
        /// </summary>
        public FC6AProtocol()
        {
            BitDataTypes.Add(OperandTypeReadWrite1Bit.InputsFC6ABook, DataTypeReadWrite1Bit.Inputs);
            BitDataTypes.Add(OperandTypeReadWrite1Bit.OutputsFC6ABook, DataTypeReadWrite1Bit.Outputs);
            BytesDataTypes.Add(OperandTypeReadWriteNBytes.InputsFC6ABook, DataTypeReadWriteNBytes.Inputs);
            BytesDataTypes.Add(OperandTypeReadWriteNBytes.OutputsFC6ABook, DataTypeReadWriteNBytes.Outputs);
            BytesDataTypes.Add(OperandTypeReadWriteNBytes.DataRegisterFC6ABook, DataTypeReadWriteNBytes.DataRegistersFT1A);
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
