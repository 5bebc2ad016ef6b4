/*
 * Declares the shared enumerations of the Communications namespace: serial line settings, link and
 * mode selectors, device, series and PLC identifiers, storage and transfer parameters, progress
 * stages and display options. None of them contain logic. Several members have explicit values,
 * and each member after one counts up by one from it; for example, PLCType.FC4A_C16 is 0x31.
 */
namespace Communications
{
    /// <summary>
    /// Each value equals its bits per second, so a cast to int gives the rate. Inside
    /// ProtocolConversionModule this type is hidden by that class's own BaudRate.
    /// </summary>
    public enum BaudRate
    {
        bps115200 = 115200,
        bps57600 = 57600,
        bps38400 = 38400,
        bps19200 = 19200,
        bps9600 = 9600,
        bps4800 = 4800,
        bps2400 = 2400,
        bps1200 = 1200
    }

    public enum DataBits
    {
        bit7 = 7,
        bit8 = 8
    }

    /// <summary>
    /// None is -1 and Master is 0, so Slave1 to Slave15 take 1 to 15. CurrentSetting is set apart
    /// at 255.
    /// </summary>
    public enum PDOILinkType
    {
        None = -1,
        Master = 0,
        Slave1,
        Slave2,
        Slave3,
        Slave4,
        Slave5,
        Slave6,
        Slave7,
        Slave8,
        Slave9,
        Slave10,
        Slave11,
        Slave12,
        Slave13,
        Slave14,
        Slave15,
        CurrentSetting = 255
    }

    /// <summary>
    /// The values are indexes 0 to 3, not rates; bps115200 is 3. Casting one to int does not give
    /// bits per second.
    /// </summary>
    public enum PDOILinkSpeed
    {
        None = -1,
        bps19200 = 0,
        bps38400,
        bps57600,
        bps115200,
        CurrentSetting = 255
    }

	/// <summary>
	/// Unknown is 0 and the modes count up from 1, so CalibrationMode is 8.
	/// </summary>
	public enum PDMode
	{ 
		Unknown = 0,
		RunningMode,
		SystemMode,
		DebugMode,
		HostSimulationMode,
		ProtocolMode,
		DataTransmissionMode,
		SystemTransmissionMode,
		CalibrationMode,

	}
	#region PicaDriver

    /// <summary>
    /// A byte-based enum, so a member casts straight to one byte.
    /// </summary>
    public enum PDPortID : byte 
    {
        PassThrough = 0x30,
    }; 

    /// <summary>
    /// The codes are not contiguous. Unknown is 0xFF, apart from the real series codes.
    /// </summary>
    public enum PDSeriesID
    {
        HG2G = 0x24,
        HG2G_Ethernet = 0x28,
        HG2G_5F = 0x30,
        HG3G = 0x34,
        HG3G_Multimedia = 0x36,
        HG2G_5T = 0x38,
        HG1G = 0x39,
        HG1P = 0x3A,
        HG5G4G3G_V = 0x3C,
        HG2G_V = 0x3D,
        HG2J_7U = 0x80,
        FT2J_7U = 0x90,
        HG1J_4F = 0x81,
        FT1J_4F = 0x91,
        HG4G = 0x40,
        HG4G_V = 0x41,
        HG2G_5TE = 0x42,
        HG1GE = 0x43,
        Unknown = 0xFF
    }

    public enum PDProjectVersion
    {
        NV2NV3 = 3,
        NV4 = 4
    }

    /// <summary>
    /// M and M_SP share 0x03, and D and D_SP share 0x90. Converting those values back to a name
    /// cannot tell the two apart.
    /// </summary>
    public enum PDDeviceID
    {
        LM = 0x70,
        LSM = 0x7A,
        LK = 0x7B,
        LTC = 0x71,
        LEX = 0x7C,
        LEY = 0x7D,
        LBM = 0x73,
        LDR = 0xF0,
        LKR = 0xF7,
        LTD = 0xF1,
        WLEX = 0xFC,
        WLEY = 0xFD,
        LSD = 0xF5,
        LBR = 0xF4,
        LLR = 0xFA,
        M = 0x03,
        M_SP = 0x03,
        R = 0x0F,
        TP = 0x8C,
        CP = 0x8D,
        D = 0x90,
        D_SP = 0x90,
        I = 0x01,
        Q = 0x02,
        TC = 0x8A,
        CC = 0x8B
    }

	/// <summary>
	/// UserData to SelectableInitialization are 1 to 6. The two combined selections sit at 0xFE and
	/// 0xFF.
	/// </summary>
	public enum PDDataType
	{
		UserData = 0x01,
		LoggingData,
		AlarmLogData,
		OperationLogData,
		LKRLKData,
		SelectableInitialization,
		AllDataExceptLKLKR = 0xFE,
		AllData  = 0xFF
	}
	/// <summary>
	/// Zero-based positions 0 to 4, in the same order as the first five PDDataType members, which
	/// start at 1.
	/// </summary>
	public enum DataNoBitposition
	{
		UserData,
		LoggingData,
		AlarmLogData,
		OperationLogData,
		LKRLKData
	}
	public enum PDLogID
	{
		LoggingData = 0x01,
		AlarmLog,
		OperationLog
	}
	/// <summary>
	/// AlarmLog to Recode are 1 to 12. HGAccessFolder, Format and ALL jump to 0x80, 0xFE and 0xFF.
	/// </summary>
	public enum PDFolderType
	{
		AlarmLog = 0x01,
		DataLog,
		Recipe,
		Capture,
		NVData,
		ReservedPicture,
		ReservedMessage,
		OperationLog,
		ReservedSound,
		LDRData,
		Movie,
		Recode,
		HGAccessFolder = 0x80,
		Format = 0xfe,
		ALL = 0xff,
	}

	public enum PDStorageType
	{
		InternalMemory = 0,
		DriveWithAnAccessFolder,
		CFCardSDCardDrive,
		USBCardDrive
	};

	/// <summary>
	/// File is 0x30, so Folder is 0x31.
	/// </summary>
	public enum FileFolderType
	{
		File = 0x30,
		Folder
	}

	public enum PDTransferData
	{
		System = 0x060000,
		Font   = 0x400000
	};

	/// <summary>
	/// Each value is the byte count its name gives.
	/// </summary>
	public enum PDTransferSize
	{
		_128bytes  = 128,
		_256bytes  = 256,
		_512bytes  = 512,
		_1024byte = 1024,
		_2048byte = 2048
	}
    /// <summary>
    /// The values 1 to 5 match the rate codes ACCommandData writes for 9600 to 115200.
    /// </summary>
    public enum PDDataTransferRate
    {
        _9600bps = 0x01,
        _19200bps,
        _38400bps,
        _57600bps,
        _115200bps
    }
	/// <summary>
	/// Every member after None takes the next value in turn, so adding a member in the middle
	/// renumbers all the members after it.
	/// </summary>
	public enum PDProcessingStage
	{
		None = 0,
		CheckPassword,
		CheckSeriesID,
		CheckProject,
		CheckExternalMemory,
		CheckSystemSoftware,
		ReadMemoryCardStatus,
		ReadPDSystemInformation,
		ReadUserDataInformation,
		ReadVersionOfCommunicationDriver,
		ChangingRunningMode,
		ChangingSystemMode,
		ChangingDataTransmissionMode,
		StartingUserDataTransmission,
		StartSystemDownloading,
		DownloadROMData,
		SystemReset,
		ReportingVersion,
		FileConvert,
		Initialization,
		UserDataDownload,
		UserDataDownload_File,
		BackToRunningMode,
		ReadingMode,
		UserDataUpload,
		UserDataUpload_File,
		SettingUpTransmissionSpeed,
		MemoryCardFileDownload,
		MemoryCardFileDownload_File,
		MemoryCardFileUpload_File,
		MemoryCardInitialization_Capture,
		MemoryCardInitialization_AlarmLog,
		MemoryCardInitialization_DataLog,
		MemoryCardInitialization_OperationLog,
		MemoryCardInitialization_Recipe,
		MemoryCardInitialization_Format,
		ReadWordDevice,
		WriteWordDevice,
		Initialization_AlarmLog,
		Initialization_DataLog,
		Initialization_OperationLog,
		Initialization_LKRLKData,
		Initialization_All,
		Cancel,
		ChangeProjectSetting,
		DownloadLoaderProgram,
		ExecuteLoaderProgram,
		LoadingTheProjectInformation,
		ConnectingToOperatorInterface,
		TransferringTheData,
		CheckingTheSendAndReceiveData,
		DisconnectingTheConnection,
		ErasingTheData,
		TransferringTheDataWithoutShowFileName,
		ExcuteLadderProgram,
		Initialization_ControlDevice,
		Initialization_ControlFunctionError,
		SwitchingPort,
		StartInternalPLC,
		StopInternalPLC,
		Initialization_ControlTime,
		Initialization_ControlCount
	}
	#endregion

	/// <summary>
	/// Each group restarts at an explicit value. FC5A_D12 to FC5A_D32 are 0x41 to 0x43. FT1A_12 to
	/// FT1A_48 are 0x50 to 0x53. FC6A_C16E at 0x67 runs without a gap up to NX_CPU_120_EIP at 0x7E.
	/// </summary>
	public enum PLCType
	{
		FC4A_C10 = 0x30,
		FC4A_C16,
		FC4A_D20,
		FC4A_C24,
		FC4A_D40,
		FC4A_D20R = 0x36,
		
		FC5A_C10 = 0x38,
		FC5A_C16,
		FC5A_D12 = 0x41,
		FC5A_C24,
		FC5A_D32,
		FC5A_D16R=0x45,
		
		FT1A_12 = 0x50,
		FT1A_24,
		FT1A_40,
		FT1A_48,
		
		FC6A_C16E = 0x67,
		FC6A_C24E,
		FC6A_C40E,
		FC6B_C16,
		FC6B_C24,
		FC6B_C40,
		FC6A_C40EJ,
		FC6A_D16,
		FC6A_D32,
		FC6B_D16,
		FC6B_D32,

		NX3 = 0x72,
		NX2,
		NX1,
		N5X,
		NX_CPU_512_ECAT,
		NX_CPU_512_MECT,
		NX_CPU_512_EIP,
		NX_CPU_310_ECAT,
		NX_CPU_310_MECT,
		NX_CPU_310_EIP,
		NX_CPU_120_ECAT,
		NX_CPU_120_MECT,
		NX_CPU_120_EIP
	}
	public enum CPUType
	{
		M16C62 = 0,
		M16C65,
		ETC
	}
    public enum PLCMQTTorServerFunctionCmdOptType
    {
        PF = 0,
        MRC,
        MCC,
        MCP,
		SC,
		SP
    }
    #region display enums
    public enum ExpansionModuleType
    {
        None = 0,
        AnalogIO,
        PID,
        COMUNICATION,
        HMI,
        MASTER,
        SLAVE,
        BLUETOOTH,
        DIGITAL
    }


    public enum CpuModuleTypes
    {
        Host,
        Sub
    }

    /// <summary>
    /// Explicit values 0 to 4, so the numbers stay fixed if members are reordered.
    /// </summary>
    public enum ConnectionType
    {
        Serial = 0,
        Bluetooth = 1,
        Ethernet = 2,
        USB = 3,
        EthernetUDP =4
    }

    public enum CurrentOS
    {
        RootFsA = 0,
        RootFsB = 1
    }

    public enum DownloadCheck
    {
        SystemSoftwareInZNXOrZNVIsSmaller = 0,
        SystemSoftwareInZNXOrZNVIsBigger = 1, 
        OSVersionInZNVIsDifferent = 2,
        OSVersionInZNXIsSmaller = 3,
        OSVersionInZNXIsBigger = 4,
        UnableDownloadOSByWifi = 5,
        OSDownloadConfirmMessage = 6,
        ChangeIpConfirmMessage = 7,
        CheckSumErrorMessage = 8
    }

    /// <summary>
    /// Uses short as the underlying type, so a cast gives a 16-bit value.
    /// </summary>
    public enum LinuxDownloadMode : short
    {
        Normal = 0,
        Kernel = 1,
    }

    public enum PLCFileType
    {
        DataLog = 0,
        Recipe = 1,    
        ZLDProj = 2,
        Trace = 3,
    }

    public enum OperandTypeReadWriteNBytes
    {
        Inputs,
        Outputs,
        InternalRelay,
        ForcedInputs, 
	    EnableDisableForceInputs,
	    ForcedOutputs, 
	    EnableDisableForceOutputs,
	    ShiftRegister, 
	    TimersPreset, 
	    TimersCurrent, 
	    CountersPreset, 
	    CountersCurrent, 
	    DataRegisters, 
	    Clock,
        AnalogInputs,
        ExtraDataRegisters,
        DataRegisterFC6ABook,
        InputsFC6ABook,
        OutputsFC6ABook
    }

    /// <summary>
    /// Starts at 0x30, so the four states are 0x30 to 0x33.
    /// </summary>
    public enum ForceCondition
    {
        SuspendedAndNoForced = 0x30,
        ExecutedAndNoforced,
        SuspendedAndForced,
        ExecutedAndforced
    }

    public enum DeviceDataType
    {
        Bit,
        Word
    }

    public enum InnerPLCDataType
    {
        ControlDevice               = 0x5A,  // Z
        ControlFunctionError        = 0x45,  // E
        Timer                       = 0x54,  // T
        Counter                     = 0x43,  // C
    }

    public enum PasswordLevel
    {
        Lv1 = 0,
        Lv2,
        Lv3
    }

    public enum PreCheckState
    {
        CommandAccepted,
        PreCheckIsInProgress,
        PreCheckSucess,
        PreCheckFailed
    }
    #endregion
}
