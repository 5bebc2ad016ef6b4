using System;

namespace Communications
{
    /// <summary>
    /// File access to the PLC's SD card.
    /// </summary>
    internal class SDCardProtocol : ExternalStorageProtocol
    {
        public override ResultCode GetFolderAndFileList(string path, out FileFolderInfo[] list, int targetDrive = -1)
        {
            throw new NotImplementedException();
        }

        public override ResultCode DownloadDataFile(string pcSrcPath, string plcDstPath, Action<int> progress)
        {
            throw new NotImplementedException();
        }

        public override ResultCode UploadDataFile(string plcSrcPath, string pcDstPath, int maxBytesPerDlUnit, bool isEnableDLPacketChange, Action<int> progress)
        {
            throw new NotImplementedException();
        }

        public override ResultCode DeleteDataFile(string path, Action progress)
        {
            throw new NotImplementedException();
        }

        public override ResultCode MakeFolder(string path)
        {
            throw new NotImplementedException();
        }

        public override ResultCode RenameDataFileOrFolder(string beforePath, string afterName)
        {
            throw new NotImplementedException();
        }

        public override ResultCode Format()
        {
            throw new NotImplementedException();
        }
    }
}
