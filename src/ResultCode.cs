/*
 * Declares integer-backed enums for operation outcomes, memory-card status codes, transfer format
 * and version comparison; none of these carry any behavior.
 */
namespace Communications
{
    /// <summary>
    /// Values are implicit and count up from zero in declaration order, so Failure is 0 and Success
    /// is 1. Inserting a member shifts every later value, which matters wherever these are cast to
    /// or from int.
    /// </summary>
    public enum ResultCode : int
    {
        Failure,
        Success,
        ArgumentError,
        ConnectionError,
        ConnectionErrorAccess,
        ConnectionErrorMultiDevice,
        CommunicationError,
        Timeout,
        OtherError,
        Protect,
        Prohibit,
        Unsupport,
        IncorrectPassword,
        FileError,
        NoStorageNoPath,
        FormatError,
        Skip,
        Different,
        Exist,
        Cancel,
        ChangePLCStatus_Timeout,
        StartFailure,
        StopFailure,
        USBBootFailure,
        Busy,
        NoExist,
        NoCapacity,
        Continue,
        NoSystemSoftware,
        NoProject,
        UnsupportProject,
        RequriedSystemVersionError,
        ReceivingNGReply,
        WriteProtected,
        AccessControlReadWriteProtected,
        AccessControlWriteProtected,
        AccessControlFWNotSupported,
        UsernameNecessary,
        AccessControlFWNotSupportedHG,
        ZNVNotSupport,
        CheckSumError,
        RuntimeDownloadError,
    }

    /// <summary>
    /// Values are set explicitly, mixing decimal and hex. UserMemorySpaceError is 14 (0x0E), which
    /// is below DeviceAccessError at 0x10, and no member takes the value 4.
    /// </summary>
    public enum ResultCodeMemCard : int
    {
        NoError = 0,
        CommandInvalidError = 1,
        ParameterError = 2,
        CommunicationError = 3,
        DeviceInvalidError = 5,
        DeviceAccessError = 0x10,
        NotFoundError = 0x11,
        FileListCorruptedError = 0x12,
        OverFileListIndexError = 0x13,
        FolderisnotemptyError = 0x14,
        FileFolderalreadyexists = 0x15,
        FileisinusedError = 0x16,
        UserMemorySpaceError = 14
    }

    public enum TransferMode : int
    {
        ASCII,
        Binary
    }

    public enum VersionCompareResult : int
    {
        IsSame,
        IsLess,
        IsBigger,
        IsOnlyCCDifferent,
        IsInvalid
    }
}
