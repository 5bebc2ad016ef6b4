namespace Communications
{
    /// <summary>
    /// A file or folder on the PLC's external memory.
    /// </summary>
    public class FileFolderInfo
    {
        public FileFolderType Type { get; private set; }
        public string Name { get; private set; }

        /// <summary>
        /// Files and folders in this folder (set when subfolders are read).
        /// </summary>
        public FileFolderInfo[] FileList { get; set; }

        public FileFolderInfo(FileFolderType type, string name)
        {
            Type = type;
            Name = name;
        }
    }
}
