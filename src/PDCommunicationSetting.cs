using System.Globalization;
using System.IO.Ports;

namespace Communications
{
	public partial class PDCommunication
	{
		/// <summary>
		/// Chooses the link to the operator interface and sets up the protocol on it.
		/// </summary>
		/// <param name="connectionType">Communication method (Ethernet, Serial or USB)</param>
		/// <returns>Success, or ArgumentError for another method</returns>
		public ResultCode InitializeConnection(ConnectionType connectionType)
		{
			switch (connectionType)
			{
				case ConnectionType.Ethernet:
					this.Connection = new EthernetTCPConnection();
					break;
				case ConnectionType.Serial:
					this.Connection = new SerialConnection();
					break;
				case ConnectionType.USB:
					this.Connection = new USBConnection();
					break;
				default:
					return ResultCode.ArgumentError;
			}

			this.PDProtocol = new PDProtocol { Connection = this.Connection };
			return ResultCode.Success;
		}

		/// <summary>
		/// Set Ethernet communication setting value.
		/// </summary>
		/// <param name="ipAddress">Operator interface IP address</param>
		/// <param name="portNo">Port number setting value</param>
		/// <param name="timeout">Time in milliseconds before timeout</param>
		/// <returns>Return Success if successful, ArgumentError if unsuccessful</returns>
		public ResultCode SetEthernetSetting(string ipAddress, ushort portNo, int timeout)
		{
			EthernetTCPConnection connection = this.Connection as EthernetTCPConnection;
			if (connection == null || timeout < 1)
			{
				return ResultCode.ArgumentError;
			}

			connection.IPAdress = ipAddress;
			connection.Port = portNo;
			connection.Timeout = timeout;
			return ResultCode.Success;
		}

		/// <summary>
		/// Set Serial communication setting value.
		/// </summary>
		/// <param name="comPortName">The name of the COM port</param>
		/// <param name="bitRate">Transfer speed</param>
		/// <param name="dataBits">Data bit length</param>
		/// <param name="parity">Parity bits</param>
		/// <param name="stopBits">Stop bits</param>
		/// <param name="timeout">Time in milliseconds before timeout</param>
		/// <returns>Return Success if successful, ArgumentError if unsuccessful</returns>
		public ResultCode SetSerialSetting(string comPortName, BaudRate bitRate, DataBits dataBits, Parity parity, StopBits stopBits, int timeout)
		{
			SerialConnection connection = this.Connection as SerialConnection;
			if (connection == null || string.IsNullOrEmpty(comPortName) || timeout < 1)
			{
				return ResultCode.ArgumentError;
			}

			connection.ComPortName = comPortName;
			connection.BaudRate = bitRate;
			connection.DataBits = dataBits;
			connection.Parity = parity;
			connection.StopBits = stopBits;
			connection.Timeout = timeout;
			return ResultCode.Success;
		}

		/// <summary>
		/// Set USB communication setting value.
		/// </summary>
		/// <param name="deviceName">Device name for identifying the operator interface</param>
		/// <param name="timeout">Time in milliseconds before timeout</param>
		/// <returns>Return Success if successful, ArgumentError if unsuccessful</returns>
		public ResultCode SetUSBSetting(string deviceName, int timeout)
		{
			USBConnection connection = this.Connection as USBConnection;
			if (connection == null || timeout < 1)
			{
				return ResultCode.ArgumentError;
			}

			connection.DeviceName = deviceName;
			connection.Timeout = timeout;
			return ResultCode.Success;
		}

		/// <summary>
		/// Checks that the system software version can be read as a decimal, as the later checks read it.
		/// </summary>
		private ResultCode CheckErrorForUnsupportedVersion(PDSystemInfo systemInfo)
		{
			decimal version;
			if (!decimal.TryParse(systemInfo.SystemVersion, NumberStyles.Number, CultureInfo.InvariantCulture, out version))
			{
				return ResultCode.RequriedSystemVersionError;
			}
			return ResultCode.Success;
		}

		/// <summary>
		/// Checks the user and password against those the project sets for the level.
		/// </summary>
		/// <returns>Success when the project sets no password for the level or when they match, otherwise Failure</returns>
		private ResultCode CheckPassword(string systemVersion, string user, string password, PDUserDataInfo userdataInfo, PasswordLevel level)
		{
			string[] passwords = { userdataInfo.Password1, userdataInfo.Password2, userdataInfo.Password3 };
			string[] users = { userdataInfo.UserNama1, userdataInfo.UserNama2, userdataInfo.UserNama3 };

			if (string.IsNullOrEmpty(passwords[(int)level]))
			{
				return ResultCode.Success;
			}
			if ((string.IsNullOrEmpty(users[(int)level]) || users[(int)level] == user) && passwords[(int)level] == password)
			{
				return ResultCode.Success;
			}
			return ResultCode.Failure;
		}

		/// <summary>
		/// Stops the LF thread of a Linux-series target if one runs; returns at once for other targets.
		/// </summary>
		private void SendStopLFAndLDCommand()
		{
			if (!Helper.IsLinuxSeries)
			{
				return;
			}

			isStopLF = true;
			if (lfThread != null && lfThread.IsAlive)
			{
				lfThread.Join();
			}
			lfThread = null;
		}
	}
}
