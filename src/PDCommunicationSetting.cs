using System;

namespace Communications
{
	public partial class PDCommunication
	{
		private ResultCode CheckErrorForUnsupportedVersion(PDSystemInfo systemInfo)
		{
			throw new NotImplementedException();
		}

		private ResultCode CheckPassword(string systemVersion, string user, string password, PDUserDataInfo userdataInfo, PasswordLevel level)
		{
			throw new NotImplementedException();
		}

		private void SendStopLFAndLDCommand()
		{
			throw new NotImplementedException();
		}
	}
}
