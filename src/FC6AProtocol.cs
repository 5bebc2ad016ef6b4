using System;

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

        public ResultCode ReadComment(TransferMode transferMode, PLCType plcType, string saveCommentPath, Action<int> progress)
        {
            throw new NotImplementedException();
        }

        public ResultCode WriteComment(TransferMode transferMode, PLCType plcType, string writeCommentPath, Action<int> progress)
        {
            throw new NotImplementedException();
        }

        public ResultCode WriteFirmwareExpansionModule(string path, PLCType plcType, ExpansionModuleType moduleType, int slotNo, Action<int, int> progress)
        {
            throw new NotImplementedException();
        }
    }
}
