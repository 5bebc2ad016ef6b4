/*
 * Runs commands against a target device through a Connection and a PDProtocol. Each public
 * operation packs its protocol steps into a lambda and passes it to ConnectionWrapper, which holds
 * thisLock, opens the link if it is closed, can retry after reconnecting, and afterwards sends
 * stop commands and closes a link it opened. Steps report through an optional progress callback as
 * a stage, a result and a percent. IsSupportSeriesID sets the static Helper.IsLinuxSeries and
 * IsInnerPLCSeries flags, which later retry counts, version checks and OS checks read, so a series
 * check has to run before them. Mode changes go through ChangingMode and ReConnect, which close
 * and reopen the link while the target switches.
 */
using System;
using System.Threading;
using System.Xml.Serialization;
using System.IO.Ports;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management;

namespace Communications
{
	public partial class PDCommunication
	{
		public PDCommunication()
		{
			DebugMode = false;
		}

		#region Private Properties

		/// <summary>
		/// Link used by ConnectionWrapper and ReConnect. If it is null, the first call on it in
		/// ConnectionWrapper throws inside the try block, and the catch turns that into OtherError.
		/// </summary>
		private Connection Connection
		{
			get;
			set;
		}
		private Connection UDPConnection
		{
			get;
			set;
		}
		/// <summary>
		/// Sends every target command used here; Initialize reads its IsCancel flag and resets it
		/// on every exit.
		/// </summary>
		private PDProtocol PDProtocol
		{
			get;
			set;
		}

		#endregion

		#region Public Property

		/// <summary>
		/// Retry
		/// </summary>
		public int Retry
		{
			// Extra attempts ConnectionWrapper makes when retry is requested, so func runs at most
			// Retry + 1 times. With Retry = 2 a call that keeps failing gives three attempts and
			// two reconnects. A value of 0 or less gives a single attempt.
			get;
			set;
		}

		/// <summary>
		/// DataTransferRate
		/// </summary>
		private PDDataTransferRate DataTransferRate
		{
			get;
			set;
		}

		/// <summary>
		/// DataTransferDataBits
		/// </summary>
		private DataBits DataTransferDataBits
		{
			get;
			set;
		}

		/// <summary>
		/// DataTransferParity
		/// </summary>
		private Parity DataTransferParity
		{
			get;
			set;
		}

		/// <summary>
		/// DataTransferStopBits
		/// </summary>
		private StopBits DataTransferStopBits
		{
			get;
			set;
		}
		#endregion

		#region Private Field

		private ZNXFile znxFileForDownload = new ZNXFile();
		private ZNVFile znvFileForDownload = new ZNVFile();
		private string currentTemporaryFolder;
		private string message = "{0},{1}";
		private bool isSendLB;
		private bool isSendLD;
		private volatile bool isStopLF;
		private Thread lfThread;
		public bool DebugMode { get; set; }

		//When reading LKR-LK Data, lock the resource.
		private object thisLock = new object();

		#endregion

		#region Public Field

		public short LKCapacityInZNV;  //The number of allocations for LKR-LK Data in the project.(Unit:00, range:0 - 1,280)

		public short LKRCapacityInZNV; //Number of partitions allocated for LKR Data In project (unit:100, range:0~204800)

		public byte[] HashCodeInZNV = new byte[32]; //Hashcode of current instruction program(or project)

		#endregion

		#region Private Method
		/// <summary>
		/// A null progress callback is skipped. ResultCode.Continue with the -1 defaults marks the
		/// start of a stage. A later call with Success or Failure and an optional percent closes
		/// that stage.
		/// </summary>
		private void _ReportProgress(Action<PDProcessingStage, ResultCode, int, string, int, int> progress, PDProcessingStage stage, ResultCode result = ResultCode.Continue, int percent = -1, string fileName = "", int fileSize = -1, int transferredSize = -1)
		{
			if (progress != null)
			{
				progress(stage, result, percent, fileName, fileSize, transferredSize);
			}
		}

		/// <summary>
		/// Serializes all target traffic under thisLock. The Monitor lock is reentrant, so a lambda
		/// running on this thread could enter it again.
		/// </summary>
		private ResultCode ConnectionWrapper(Func<ResultCode> func, bool retry = false, bool isReconnect = false)
		{
			// Stays null when the link was already open, so the finally block only closes a
			// connection that this call opened itself. That includes the case where Open failed.
			ResultCode? openResult = null;
			lock (thisLock)
			{
				try
				{
					if (!Connection.IsOpen())
					{
						openResult = Connection.Open();
						if (openResult != ResultCode.Success)
							return openResult.Value;
					}

					if (retry)
					{
						ResultCode result = ResultCode.Success;
						// A Linux-series target on a reconnect path always gets 2 retries (three
						// attempts) whatever Retry holds. Every other case uses Retry.
						int retryCount = ((Helper.IsLinuxSeries & isReconnect) ? 2 : Retry); //around LDR reconnection
						do
						{
							result = func();
							if (retryCount < 1) break;
							retryCount--;
							if (Helper.IsLinuxSeries & isReconnect)
							{
								// On the Linux reconnect path this 3 s wait runs after every
								// attempt that still has retries left, even a successful one. The
								// loop only checks success after the wait.
								Thread.Sleep(3000);//LDR waiting time
							}
							if (result != ResultCode.Success)
							{
								// Closes and reopens the link so the next attempt starts on a
								// fresh connection instead of one left in a failed exchange.
								Connection.Close();
								Connection.Open();
							}
						} while (result != ResultCode.Success);
						return result;
					}
					else
						return func();
				}
				catch
				{
					// Any exception from Open or from func, including ones thrown by protocol
					// steps, becomes OtherError for the caller.
					return ResultCode.OtherError;
				}
				finally
				{
					// Runs on every exit path, including an early return after a failed Open,
					// before the link is closed.
					SendStopLFAndLDCommand(); //only LDR, no only return
					if (openResult.HasValue) Connection.Close();
				}
			}
		}

		/// <summary>
		/// Picks a random name under the system temp path until it finds one that does not exist,
		/// then creates it. Returns null if anything throws.
		/// </summary>
		private DirectoryInfo MakeTempFolder()
		{
			string path = string.Empty;
			try
			{
				do
				{
					path = Path.GetTempPath() + Path.GetRandomFileName();
				} while (Directory.Exists(path));
				return Directory.CreateDirectory(path);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// XORs the data as 4-byte words in machine byte order. Trailing bytes past the last full
		/// word are ignored, so a 6-byte array only uses bytes 0–3. An empty array gives 0.
		/// </summary>
		private uint CalcSum4Bytes(byte[] data)
		{
			uint sum = 0;
			for (int i = 0; i < data.Length / 4; i++)
			{
				sum = sum ^ BitConverter.ToUInt32(data, i * 4);
			}
			return sum;
		}

		/// <summary>
		/// Determines if it is a series of supported
		/// </summary>
		/// <param name="id">series code</param>
		/// <returns>Return true for compatible target</returns>
		private bool IsSupportSeriesID(PDSeriesID id)
		{
			// Sets the static Helper flags as well as returning a result, so calling it changes
			// how later code treats the target. There are three groups: no flags set, Linux only,
			// and Linux with the inner PLC. Unknown IDs clear both flags and return false.
			switch (id)
			{
				case PDSeriesID.HG3G:
				case PDSeriesID.HG2G_5F:
				case PDSeriesID.HG3G_Multimedia:
				case PDSeriesID.HG2G_5T:
				case PDSeriesID.HG1G:
				case PDSeriesID.HG1P:
				case PDSeriesID.HG5G4G3G_V:
				case PDSeriesID.HG2G_V:
					Helper.IsLinuxSeries = false;
					Helper.IsInnerPLCSeries = false;
					return true;
				case PDSeriesID.HG4G:
				case PDSeriesID.HG4G_V:
					Helper.IsLinuxSeries = true;
					Helper.IsInnerPLCSeries = false;
					return true;
				case PDSeriesID.HG2G_5TE:
				case PDSeriesID.HG1GE:
					Helper.IsLinuxSeries = true;
					Helper.IsInnerPLCSeries = true;
					return true;
				default:
					Helper.IsLinuxSeries = false;
					Helper.IsInnerPLCSeries = false;
					return false;
			}
		}

		public bool IsSupportZNVVersion(PDSeriesID id, string znvVersion, string runtimeVersion)
		{
			// The || short-circuits, so runtimeVersion is only parsed for a non-Linux target. On a
			// non-Linux runtime below 4.63 (for example "4.62") any ZNV version is accepted and
			// znvVersion is never parsed. Strings that do not parse as invariant decimals throw
			// FormatException.
			if (Helper.IsLinuxSeries || decimal.Parse(runtimeVersion, CultureInfo.InvariantCulture) >= 4.63m)
			{
				// Decimal equality compares values, not scale, so "1.0" matches 1.000m and
				// "2.0010" matches 2.001m.
				decimal version = decimal.Parse(znvVersion, CultureInfo.InvariantCulture);
				// Old-series projects accept only the 1.000 and 1.002 formats. All other series
				// accept only 1.001, 2.001, 1.003 and 2.003.
				if (IsKeepC2f(id))
				{
					if (version == 1.000m || version == 1.002m)
					{
						return true;
					}
				}
				else
				{
					if (version == 1.001m || version == 2.001m || version == 1.003m || version == 2.003m)
					{
						return true;
					}
				}
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Whether it is an old HG series project
		/// </summary>
		/// <param name="id">series code</param>
		/// <returns>true:HG01G,HG02G,HG03G,HG01P；false:New LDR series</returns>
		public bool IsKeepC2f(PDSeriesID id)
		{
			// Unknown series fall to the default and count as old series, matching the old-series
			// group rather than the LDR group.
			switch (id)
			{
				case PDSeriesID.HG2G_5F:
				case PDSeriesID.HG2G_5T:
				case PDSeriesID.HG3G:
				case PDSeriesID.HG3G_Multimedia:
				case PDSeriesID.HG1G:
				case PDSeriesID.HG1P:
					return true;
				case PDSeriesID.HG2G_V:
				case PDSeriesID.HG5G4G3G_V:
				case PDSeriesID.HG4G:
				case PDSeriesID.HG4G_V:
				case PDSeriesID.HG2G_5TE:
				case PDSeriesID.HG1GE:
					return false;
				default:
					return true;
			}
		}

		public bool IsUseReadVersionOfCommunicationDriver(PDSystemInfo system)
		{
			// Only an HG3G, HG2G_5F or HG3G_Multimedia below system version 4.35 skips the
			// driver-version read. For example "4.30" on HG3G gives false, while "4.30" on HG1G
			// gives true. A non-numeric version throws.
			if (Convert.ToDecimal(system.SystemVersion, CultureInfo.InvariantCulture) < 4.35m)
			{
				if (system.SeriesID == PDSeriesID.HG3G || system.SeriesID == PDSeriesID.HG2G_5F || system.SeriesID == PDSeriesID.HG3G_Multimedia)
					return false;
			}
			return true;
		}
		#endregion

		#region Public Method

		/// <summary>
		/// Reconnect
		/// </summary>
		/// <param name="retryInterval">Re-establish the retry interval (unit: ms)</param>
		/// <param name="reconnectInterval">Re-connect the waiting time (unit: ms)</param>
		/// <returns></returns>
		private ResultCode ReConnect(int retryInterval = 5000, int reconnectInterval = 4000)
		{
			int current = 0;                //Unit:ms
			int connectTimeout = 10 * 1000; //Unit:ms

			if (Connection is USBConnection)
			{
				retryInterval = 2000; //Unit:ms
			}
			else
			{
				retryInterval = 5 * 1000; //Unit:ms
			}

			Connection.Close();
			Thread.Sleep(reconnectInterval);
			while (true)
			{
				if (ResultCode.Success == Connection.Open())
				{
					return ResultCode.Success;
				}
				else
				{
					Connection.Close();
					if (current >= connectTimeout)
					{
						break;
					}
					else
					{
						Thread.Sleep(retryInterval);
						current = current + retryInterval;
						continue;
					}
				}
			}
			return ResultCode.ConnectionError;
		}

		/// <summary>
		/// Change the target Mode between system mode and running mode And determine the target series compatibility
		/// </summary>
		/// <returns></returns>
		private ResultCode ChangingMode(PDMode request)
		{
			PDMode mode;
			Stopwatch sw = new Stopwatch();

			sw.Start();
			ResultCode result = PDProtocol.ChangingMode(request);
			Thread.Sleep(1000);
			if (ResultCode.Success == result)
			{
				// Timeout unless the target answers in the requested mode before the loop ends.
				result = ResultCode.Timeout;
				while (sw.ElapsedMilliseconds < 200 * 1000)
				{
					if (ResultCode.Success == ReConnect())
					{
						if (ResultCode.Success == PDProtocol.ReadingMode(out mode) && mode == request)
						{
							result = ResultCode.Success;
							break;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Check access folder exists
		/// </summary>
		/// <param name="timeout">timeout time of the time(unit:ms)</param>
		/// <returns>returns true if the access folder exists</returns>
		private ResultCode CheckExternalMemoryAccessFolder(int timeout)
		{
			// Polls the access-folder drive every 300 ms until it is Available. A protocol error
			// is returned at once. A timeout of zero or less returns NoStorageNoPath without
			// querying.
			Stopwatch sw = new Stopwatch();
			sw.Start();

			while (sw.ElapsedMilliseconds < timeout)
			{
				PDMemoryCardStatus status;
				ResultCode res = PDProtocol.ReadMemoryCardStatus(PDStorageType.DriveWithAnAccessFolder, out status);
				if (res != ResultCode.Success)
					return res;
				if (status.Status == PDMemoryCardStatus.State.Available)
									return ResultCode.Success;
				Thread.Sleep(300);
			}
			return ResultCode.NoStorageNoPath;
		}

		/// <summary>
		/// Check existence of USB drive
		/// </summary>
		/// <param name="timeout">timeout time of the time(unit:ms)</param>
		/// <returns>Returns true if the USB drive exists</returns>
		private ResultCode CheckExternalMemoryUSB(int timeout)
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();

			// The loop body returns on its first pass, so a positive timeout gives exactly one
			// DummyUSBMemoryCheck. Any failure code from it becomes NoStorageNoPath.
			while (sw.ElapsedMilliseconds < timeout)
			{
				ResultCode res = PDProtocol.DummyUSBMemoryCheck();

				if (res != ResultCode.Success)
					return ResultCode.NoStorageNoPath;

				return ResultCode.Success;
			}

			return ResultCode.NoStorageNoPath;
		}

		/// <summary>
		/// Check the external memory(CF memory card,SD memory card,USB memory status
		/// </summary>
		/// <param name="timeout">timeout time of the time(unit:ms)</param>
		/// <returns>Returns true if the memory card exists</returns>
		private ResultCode CheckExternalMemoryCFSD(int timeout)
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();

			// Same polling as the access-folder check but every 30 ms, and against the CF/SD
			// drive.
			while (sw.ElapsedMilliseconds < timeout)
			{
				PDMemoryCardStatus status;
				ResultCode res = PDProtocol.ReadMemoryCardStatus(PDStorageType.CFCardSDCardDrive, out status);
				if (res != ResultCode.Success)
					return res;
				if (status.Status == PDMemoryCardStatus.State.Available)
					return ResultCode.Success;
				Thread.Sleep(30);
			}
			return ResultCode.NoStorageNoPath;
		}

		/// <summary>
		/// Check whether the specified type of memory card exists
		/// </summary>
		/// <param name="storageType">External memory type</param>
		/// <param name="timeout">timeout time of the time(unit:ms)</param>
		/// <returns>Results of the operation</returns>
		public ResultCode IsSDCard(PDStorageType storageType, int timeout)
		{
			ResultCode result = ResultCode.Failure;
			// Any storage type other than USB and CF/SD falls through to the access-folder check.
			Func<ResultCode> func = () =>
			{
				if (storageType == PDStorageType.USBCardDrive)
				{
					result = CheckExternalMemoryUSB(timeout);
				}
				else if (storageType == PDStorageType.CFCardSDCardDrive)
				{
					result = CheckExternalMemoryCFSD(timeout);
				}
				else
				{
					result = CheckExternalMemoryAccessFolder(timeout);
				}

				return result;
			};
			// Runs with retry, so with Retry above 0 a failing check is repeated after a close and
			// reopen. The wrapper's result replaces the value the lambda stored in the captured
			// variable.
			result = ConnectionWrapper(func, true);
			return result;
		}

		/// <summary>
		/// Reading target information
		/// </summary>
		/// <param name="systemInfo">System information read by the target</param>
		/// <param name="userdataInfo">User data information read by the target</param>
		/// <param name="progress">operation progress</param>
		/// <returns></returns>
		private ResultCode ReadTargetInformation(out PDSystemInfo systemInfo, out PDUserDataInfo userdataInfo, Action<PDProcessingStage, ResultCode, int, string, int, int> progress = null)
		{
			// Expects an already open link, since it is only called from inside a wrapped lambda.
			// systemInfo is set by the protocol call even when that call fails.
			userdataInfo = new PDUserDataInfo();

			//Read PDSystem information
			_ReportProgress(progress, PDProcessingStage.ReadPDSystemInformation);
			var result = PDProtocol.ReadPDSystemInformation(out systemInfo);
			if (result != ResultCode.Success)
			{
				_ReportProgress(progress, PDProcessingStage.ReadPDSystemInformation, ResultCode.Failure);
				return result;
			}
			else
			{
				_ReportProgress(progress, PDProcessingStage.ReadPDSystemInformation, ResultCode.Success);
			}

			//Checking supported series
			_ReportProgress(progress, PDProcessingStage.CheckSeriesID);
			// Also sets the Helper series flags that later steps of the caller read.
			if (!IsSupportSeriesID(systemInfo.SeriesID))
			{
				_ReportProgress(progress, PDProcessingStage.CheckSeriesID, ResultCode.Failure);
				return ResultCode.Unsupport;
			}
			else
			{
				_ReportProgress(progress, PDProcessingStage.CheckSeriesID, ResultCode.Success);
			}

			//Read User data information
			_ReportProgress(progress, PDProcessingStage.ReadUserDataInformation);
			result = PDProtocol.ReadUserDataInformation(out userdataInfo);
			if (result != ResultCode.Success)
			{
				_ReportProgress(progress, PDProcessingStage.ReadUserDataInformation, ResultCode.Failure);
				return result;
			}
			else
			{
				_ReportProgress(progress, PDProcessingStage.ReadUserDataInformation, ResultCode.Success);
			}

			return ResultCode.Success;
		}

		/// <summary>
		/// Read target's system information, user data, driver version and memory card information
		/// </summary>
		/// <param name="systemInfo">System information</param>
		/// <param name="userdataInfo">User data information </param>
		/// <param name="driverVersion">Driver version information</param>
		/// <param name="memoryStatus">Memory card status</param>
		/// <param name="progress">Function's delegate for showing progress</param>
		/// <returns>Operation result</returns>
		public ResultCode ReadTargetInformation(out PDSystemInfo systemInfo,
			out PDUserDataInfo userdataInfo,
			out PDDriverVersion driverVersion,
			out PDMemoryCardStatus memoryStatus,
			Action<PDProcessingStage, ResultCode, int, string, int, int> progress = null,
			bool isReconnect = false)
		{
			ResultCode result;

			// Out parameters cannot be captured by a lambda, so the lambda fills these locals
			// instead. The outs are given fresh empty objects first and only receive the read
			// values when the whole sequence succeeds.
			PDSystemInfo tempSystemInfo = new PDSystemInfo();
			PDUserDataInfo tempUserdataInfo = new PDUserDataInfo();
			PDDriverVersion tempDriverVersion = new PDDriverVersion();
			PDMemoryCardStatus tempMemoryStatus = new PDMemoryCardStatus();

			systemInfo = tempSystemInfo;
			userdataInfo = tempUserdataInfo;
			driverVersion = tempDriverVersion;
			memoryStatus = tempMemoryStatus;

			Func<ResultCode> func = () =>
			{
				ResultCode res = ResultCode.Success;

				//Read the current mode
				_ReportProgress(progress, PDProcessingStage.ReadingMode);
				PDMode mode;
				result = PDProtocol.ReadingMode(out mode);
				if (result != ResultCode.Success)
				{
					_ReportProgress(progress, PDProcessingStage.ReadingMode, ResultCode.Failure);
					return result;
				}
				else
				{
					_ReportProgress(progress, PDProcessingStage.ReadingMode, ResultCode.Success,10);
				}

				//Get the target's mode  Determine whether the target was able to communicate.
				_ReportProgress(progress, PDProcessingStage.CheckSystemSoftware);
				// A target in system transmission mode has no runnable system software. A
				// Linux-series target can still be read, so the result is decided only after its
				// series is known.
				if (mode == PDMode.SystemTransmissionMode)
				{
					res = ResultCode.NoSystemSoftware;
				}
				else
				{
					_ReportProgress(progress, PDProcessingStage.CheckSystemSoftware, ResultCode.Success,20);
				}

				//Read System information
				if (res == ResultCode.Success)
				{
					// target is able to communicate
					_ReportProgress(progress, PDProcessingStage.ReadPDSystemInformation);
					result = PDProtocol.ReadPDSystemInformation(out tempSystemInfo);
					if (result != ResultCode.Success)
					{
						_ReportProgress(progress, PDProcessingStage.ReadPDSystemInformation, ResultCode.Failure);
						return result;
					}
					else
					{
						_ReportProgress(progress, PDProcessingStage.ReadPDSystemInformation, ResultCode.Success,30);
					}
				}
				else if (res == ResultCode.NoSystemSoftware)
				{
					// target is unable to communicate
					result = PDProtocol.ReadPDSystemInformation(out tempSystemInfo);
					if (result != ResultCode.Success)
					{
						_ReportProgress(progress, PDProcessingStage.CheckSystemSoftware, ResultCode.Success, 20);
						_ReportProgress(progress, PDProcessingStage.ReadPDSystemInformation, ResultCode.Failure);
						return result;
					}
					else
					{
						IsSupportSeriesID(tempSystemInfo.SeriesID);
						if (!Helper.IsLinuxSeries)
						{
							return res;
						}
						else
						{
							//Linux series
							_ReportProgress(progress, PDProcessingStage.CheckSystemSoftware, ResultCode.Success, 20);
							_ReportProgress(progress, PDProcessingStage.ReadPDSystemInformation);
							_ReportProgress(progress, PDProcessingStage.ReadPDSystemInformation, ResultCode.Success,30);
						}
					}
				}

				//Confirms compliance with our target
				_ReportProgress(progress, PDProcessingStage.CheckSeriesID);
				// Runs the series check again for both paths. This also refreshes the Helper flags
				// used by the OS1 test and by later calls.
				if (!IsSupportSeriesID(tempSystemInfo.SeriesID))
				{
					_ReportProgress(progress, PDProcessingStage.CheckSeriesID, ResultCode.Failure);
					return ResultCode.Unsupport;
				}
				result = CheckErrorForUnsupportedVersion(tempSystemInfo);
				if (result != ResultCode.Success)
				{
					return result;
				}
				else
				{
					_ReportProgress(progress, PDProcessingStage.CheckSeriesID, ResultCode.Success,40);
				}

				//UserData-Read information
				_ReportProgress(progress, PDProcessingStage.ReadUserDataInformation);
				result = PDProtocol.ReadUserDataInformation(out tempUserdataInfo);
				if (result != ResultCode.Success)
				{
					_ReportProgress(progress, PDProcessingStage.ReadUserDataInformation, ResultCode.Failure);
					return result;
				}
				else
				{
					_ReportProgress(progress, PDProcessingStage.ReadUserDataInformation, ResultCode.Success,60);
					if (Helper.IsLinuxSeries && tempUserdataInfo.CurrentOS == 1)
					{
						//Boot in OS1 (NX series)
						return ResultCode.NoSystemSoftware;
					}
				}

				//Reading Communications Driver Version
				if (IsUseReadVersionOfCommunicationDriver(tempSystemInfo))
				{
					_ReportProgress(progress, PDProcessingStage.ReadVersionOfCommunicationDriver);
					// Fills tempDriverVersion only when the target supports the read. Otherwise
					// the empty object made at the start is returned.
					result = PDProtocol.ReadVersionOfCommunicationDriver(out tempDriverVersion);
					if (result != ResultCode.Success)
					{
						_ReportProgress(progress, PDProcessingStage.ReadVersionOfCommunicationDriver, ResultCode.Failure);
						return result;
					}
					else
					{
						_ReportProgress(progress, PDProcessingStage.ReadVersionOfCommunicationDriver, ResultCode.Success,80);
					}
				}

				//Reading of External Memory Information
				_ReportProgress(progress, PDProcessingStage.ReadMemoryCardStatus);
				result = PDProtocol.ReadMemoryCardStatus(PDStorageType.DriveWithAnAccessFolder, out tempMemoryStatus);
				if (result != ResultCode.Success)
				{
					_ReportProgress(progress, PDProcessingStage.ReadMemoryCardStatus, ResultCode.Failure);
					return result;
				}
				else
				{
					_ReportProgress(progress, PDProcessingStage.ReadMemoryCardStatus, ResultCode.Success,100);
				}

				return ResultCode.Success;
			};

			// This reads the flag left by the most recent series check, because this call's own
			// check only runs inside the lambda. So a Linux target is retried on the reconnect
			// path only from the second call onward.
			if (!Helper.IsLinuxSeries)
				result = ConnectionWrapper(func);
			else
				result = ConnectionWrapper(func, true, isReconnect);
			if (result == ResultCode.Success)
			{
				systemInfo = tempSystemInfo;
				userdataInfo = tempUserdataInfo;

				//Password correction (if there is no content in the password, the username is considered empty)
				if (string.IsNullOrEmpty(userdataInfo.Password1))
				{
					userdataInfo.UserNama1 = string.Empty;
				}
				if (string.IsNullOrEmpty(userdataInfo.Password2))
				{
					userdataInfo.UserNama2 = string.Empty;
				}
				if (string.IsNullOrEmpty(userdataInfo.Password3))
				{
					userdataInfo.UserNama3 = string.Empty;
				}
				// Clear for security
				userdataInfo.Password1 = userdataInfo.Password2 = userdataInfo.Password3 = "";

				driverVersion = tempDriverVersion;
				memoryStatus = tempMemoryStatus;
			}
			return result;
		}

		public ResultCode ReadSystemInformation(out PDSystemInfo systemInfo,
			Action<PDProcessingStage, ResultCode, int, string, int, int> progress = null)
		{
			ResultCode result;

			PDSystemInfo tempSystemInfo = new PDSystemInfo();
			systemInfo = tempSystemInfo;

			Func<ResultCode> func = () =>
			{
				//Read the current mode
				_ReportProgress(progress, PDProcessingStage.ReadingMode);
				PDMode mode;
				// The mode is read only to confirm the target answers. Its value is not used, and
				// this operation makes no retry.
				result = PDProtocol.ReadingMode(out mode);
				if (result != ResultCode.Success)
				{
					_ReportProgress(progress, PDProcessingStage.ReadingMode, ResultCode.Failure);
					return result;
				}
				else
				{
					_ReportProgress(progress, PDProcessingStage.ReadingMode, ResultCode.Success);
				}

				_ReportProgress(progress, PDProcessingStage.ReadPDSystemInformation);
				result = PDProtocol.ReadPDSystemInformation(out tempSystemInfo);
				if (result != ResultCode.Success)
				{
					_ReportProgress(progress, PDProcessingStage.ReadPDSystemInformation, ResultCode.Failure);
					return result;
				}
				else
				{
					_ReportProgress(progress, PDProcessingStage.ReadPDSystemInformation, ResultCode.Success);
				}
				return ResultCode.Success;
			};
			result = ConnectionWrapper(func);
			if (result == ResultCode.Success)
			{
				systemInfo = tempSystemInfo;
			}
			return result;
		}

		/// <summary>
		/// Initializes the target device
		/// </summary>
		/// <param name="dataType">Category of data to be initialized</param>
		/// <param name="user">user name</param>
		/// <param name="password">password</param>
		/// <param name="progress">operation progress</param>
		/// <returns></returns>
		public ResultCode Initialize(PDDataType dataType, string user = "", string password = "",
			Action<PDProcessingStage, ResultCode, int, string, int, int> progress = null)
		{
			// Order matters: the mode and series are confirmed before the password check, and the
			// password check comes before the target is switched to system mode. Initialization
			// only runs in system mode, and the target is returned to running mode afterwards.
			Func<ResultCode> func = () =>
			{
				// Tracks the mode the target is believed to be in, so the finally block knows
				// whether a cancel leaves it outside running mode.
				PDMode currentMode = PDMode.Unknown;
				ResultCode result = ResultCode.OtherError;

				try
				{
					// Read the current mode
					_ReportProgress(progress, PDProcessingStage.ReadingMode);
					result = PDProtocol.ReadingMode(out currentMode);
					if (result != ResultCode.Success)
					{
						_ReportProgress(progress, PDProcessingStage.ReadingMode, ResultCode.Failure);
						return result;
					}
					else
					{
						_ReportProgress(progress, PDProcessingStage.ReadingMode, ResultCode.Success, 10);
					}

					// Confirm connection Determine whether target system can communicate
					_ReportProgress(progress, PDProcessingStage.CheckSystemSoftware);
					if (currentMode == PDMode.SystemTransmissionMode)
					{
						_ReportProgress(progress, PDProcessingStage.CheckSystemSoftware, ResultCode.Failure);
						return ResultCode.NoSystemSoftware;
					}
					else
					{
						_ReportProgress(progress, PDProcessingStage.CheckSystemSoftware, ResultCode.Success, 20);
					}

					// Read the target information
					PDSystemInfo systemInfo = new PDSystemInfo();
					PDUserDataInfo userdataInfo = new PDUserDataInfo();

					// Uses the private overload, which sets the Helper series flags read by
					// CheckErrorForUnsupportedVersion next.
					result = ReadTargetInformation(out systemInfo, out userdataInfo, progress);
					if (result != ResultCode.Success)
					{
						return result;
					}
					else
					{
						result = CheckErrorForUnsupportedVersion(systemInfo);
						if (result != ResultCode.Success)
						{
							return result;
						}
					}

					// Confirmation of security authority
					_ReportProgress(progress, PDProcessingStage.CheckPassword, ResultCode.Continue, 40);
					// Checks the Lv1 credentials against the user data just read from the target.
					// Any failure is reported as IncorrectPassword, whatever code CheckPassword
					// returned.
					result = CheckPassword(systemInfo.SystemVersion, user, password, userdataInfo, PasswordLevel.Lv1);

					if (result != ResultCode.Success)
					{
						_ReportProgress(progress, PDProcessingStage.CheckPassword, ResultCode.Failure);
						return ResultCode.IncorrectPassword;
					}
					else
					{
						_ReportProgress(progress, PDProcessingStage.CheckPassword, ResultCode.Success, 50);
					}

					// Change to target mode to edit mode
					_ReportProgress(progress, PDProcessingStage.ChangingSystemMode);

					result = ChangingMode(PDMode.SystemMode);
					if (result != ResultCode.Success)
					{
						_ReportProgress(progress, PDProcessingStage.ChangingSystemMode, ResultCode.Failure);
						return result;
					}
					else
					{
						currentMode = PDMode.SystemMode;
						_ReportProgress(progress, PDProcessingStage.ChangingSystemMode, ResultCode.Success, 70);
					}

					//Operation of Cancel
					if (PDProtocol.IsCancel)
						return result = ResultCode.Cancel;

					//Initialize target data
					PDProcessingStage stage = PDProcessingStage.None;

					if (dataType == PDDataType.AlarmLogData)
					{
						stage = PDProcessingStage.Initialization_AlarmLog;
					}
					else if (dataType == PDDataType.LoggingData)
					{
						stage = PDProcessingStage.Initialization_DataLog;
					}
					else if (dataType == PDDataType.OperationLogData)
					{
						stage = PDProcessingStage.Initialization_OperationLog;
					}
					else if (dataType == PDDataType.LKRLKData)
					{
						stage = PDProcessingStage.Initialization_LKRLKData;
					}
					else if (dataType == PDDataType.AllData)
					{
						stage = PDProcessingStage.Initialization_All;
					}
					else
					{
						// An unlisted data type returns Cancel after the switch to system mode.
						// The finally block therefore treats it like a user cancel and sends the
						// target back to running mode.
						return result = ResultCode.Cancel;
					}

					_ReportProgress(progress, stage);
					result = PDProtocol.Initialization(dataType);
					if (result != ResultCode.Success)
					{
						_ReportProgress(progress, stage, ResultCode.Failure);
						return result;
					}
					else
					{
						_ReportProgress(progress, stage, ResultCode.Success, 90);
					}

					// Backed to the original mode
					_ReportProgress(progress, PDProcessingStage.BackToRunningMode);
					result = PDProtocol.BackToRunningMode();
					if (result != ResultCode.Success)
					{
						_ReportProgress(progress, PDProcessingStage.BackToRunningMode, ResultCode.Failure);
						return result;
					}

					// Set as soon as the target accepts the command, before reconnecting, so a
					// later cancel path will not send BackToRunningMode a second time.
					currentMode = PDMode.RunningMode;
					result = ReConnect();
					if (result != ResultCode.Success)
					{
						_ReportProgress(progress, PDProcessingStage.BackToRunningMode, ResultCode.Failure);
						return result;
					}
					else
					{
						_ReportProgress(progress, PDProcessingStage.BackToRunningMode, ResultCode.Success, 100);
					}

					return ResultCode.Success;
				}
				finally
				{
					// Runs on every exit of the lambda, but only a Cancel result triggers the
					// cleanup. Errors and exceptions leave the target in whatever mode it reached.
					if (result == ResultCode.Cancel)
					{
						_ReportProgress(progress, PDProcessingStage.Cancel);

						// Backed to the original mode
						if (currentMode != PDMode.RunningMode)
						{
							// Waits 10 s before sending the target back to running mode. The
							// outcome is only reported, not returned.
							Thread.Sleep(10 * 1000);
							_ReportProgress(progress, PDProcessingStage.BackToRunningMode);
							if (ResultCode.Success != PDProtocol.BackToRunningMode())
							{
								_ReportProgress(progress, PDProcessingStage.BackToRunningMode, ResultCode.Failure);
							}
							else
							{
								_ReportProgress(progress, PDProcessingStage.BackToRunningMode, ResultCode.Success);
							}
						}
					}
					// Cleared on every exit, including exceptions, so a stale cancel request
					// cannot stop the next operation.
					PDProtocol.IsCancel = false;
				}
			};
			// Runs without retry: a failure partway through is not repeated, since steps such as
			// the mode change and initialization have already taken effect on the target.
			return ConnectionWrapper(func);
		}
		#endregion
	}
}
