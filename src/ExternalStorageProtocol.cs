using System;

namespace Communications
{
    /// <summary>
    /// File access to the PLC's external memory.
    /// </summary>
    internal abstract class ExternalStorageProtocol
    {
        public Connection Connection { get; set; }
        public int DeviceNo { get; set; }

        /// <summary>
        /// Set to end a transfer between two blocks.
        /// </summary>
        public bool IsCancel { get; set; }

        public abstract ResultCode GetFolderAndFileList(string path, out FileFolderInfo[] list, int targetDrive = -1);
        public abstract ResultCode DownloadDataFile(string pcSrcPath, string plcDstPath, Action<int> progress);
        public abstract ResultCode UploadDataFile(string plcSrcPath, string pcDstPath, int maxBytesPerDlUnit, bool isEnableDLPacketChange, Action<int> progress);
        public abstract ResultCode DeleteDataFile(string path, Action progress);
        public abstract ResultCode MakeFolder(string path);
        public abstract ResultCode RenameDataFileOrFolder(string beforePath, string afterName);
        public abstract ResultCode Format();
    }
}
