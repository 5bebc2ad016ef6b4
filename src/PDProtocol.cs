using System;

namespace Communications
{
	/// <summary>
	/// Maintenance protocol of the HG operator interface.
	/// </summary>
	internal class PDProtocol
	{
		/// <summary>
		/// Set to end a transfer.
		/// </summary>
		public bool IsCancel { get; set; }

		public ResultCode ReadingMode(out PDMode mode)
		{
			throw new NotImplementedException();
		}

		public ResultCode ChangingMode(PDMode request)
		{
			throw new NotImplementedException();
		}

		public ResultCode BackToRunningMode()
		{
			throw new NotImplementedException();
		}

		public ResultCode ReadPDSystemInformation(out PDSystemInfo systemInfo)
		{
			throw new NotImplementedException();
		}

		public ResultCode ReadUserDataInformation(out PDUserDataInfo userDataInfo)
		{
			throw new NotImplementedException();
		}

		public ResultCode ReadVersionOfCommunicationDriver(out PDDriverVersion driverVersion)
		{
			throw new NotImplementedException();
		}

		public ResultCode ReadMemoryCardStatus(PDStorageType storageType, out PDMemoryCardStatus status)
		{
			throw new NotImplementedException();
		}

		public ResultCode DummyUSBMemoryCheck()
		{
			throw new NotImplementedException();
		}

		public ResultCode Initialization(PDDataType dataType)
		{
			throw new NotImplementedException();
		}
	}
}
