namespace Communications.PD
{
    /// <summary>
    /// FTP paths of the operator interface.
    /// </summary>
    internal class FTPUtility
    {
        private static readonly FTPUtility instance = new FTPUtility();

        public static FTPUtility Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Folder of the external memory on the operator interface.
        /// </summary>
        public string ExternalFolderPath { get; set; }
    }
}
