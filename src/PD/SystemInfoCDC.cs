namespace Communications.PD
{
    /// <summary>
    /// System information that a Linux-series operator interface sends as XML (LA command).
    /// </summary>
    public class SystemInfoCDC
    {
        public string ProjectDate { get; set; }
        public string ProjectVersion { get; set; }
        public string ProjectName { get; set; }
        public int IsOpenPasswordDialog { get; set; }
        public string L2fHash { get; set; }
        public short LKCapacity { get; set; }
        public short LKRCapacity { get; set; }
        public string SystemSoftVersion { get; set; }
        public string OSVersion { get; set; }
        public int IsOSExist { get; set; }
        public int CurrentOS { get; set; }
        public string WifiIP { get; set; }
        public string UsingWifi { get; set; }
        public int ResetClick { get; set; }
        public string RunStopStatus { get; set; }
        public string ScanTimeCurrent { get; set; }
        public string ScanTimeMax { get; set; }
        public string ChangeStatus { get; set; }
        public string Calendar { get; set; }
        public string ErrorCode { get; set; }
        public string ExecutionError { get; set; }
        public string ZNVVersion { get; set; }
        public string ExternalFolderPath { get; set; }
    }
}
