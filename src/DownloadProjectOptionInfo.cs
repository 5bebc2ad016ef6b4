/*
 * Mutable on/off choices for a project download, each false until set: forcing system software and
 * OS, sending runtime and fonts, clearing stored device and log data, and running the ladder
 * program.
 */
namespace Communications
{
    public class DownloadProjectOptionInfo
    {
        public bool IsDownloadSystemSoftwareAndOSForcibly { get; set; }

        public bool IsDownloadRuntimeSystem { get; set; }

        public bool IsDownloadFont { get; set; }

        public bool IsClearKeepDevices { get; set; }

        public bool IsClearAlarmLogData { get; set; }

        public bool IsClearDataLogData { get; set; }

        public bool IsClearOperationLogData { get; set; }

        public bool IsExcuteLadderProgram { get; set; }
    }
}
