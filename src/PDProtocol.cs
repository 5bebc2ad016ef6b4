using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Communications.PD;

namespace Communications
{
	/// <summary>
	/// Maintenance protocol of the HG operator interface.
	/// Request: ENQ "00FF" command BCC CR; reply: ACK (no data) or STX (data), device "00", status ('0' OK, '2' NG), data, BCC, CR.
	/// On Ethernet both carry the 18-byte header first.
	/// </summary>
	internal class PDProtocol
	{
		private const char ENQ = '\x05';
		private const char NAK = '\x15';
		private const byte CR = 0x0D;
		private const int HeaderSize = 18;

		private byte sequenceNo;

		/// <summary>
		/// Link to the operator interface.
		/// </summary>
		public Connection Connection { get; set; }

		/// <summary>
		/// Set to end a transfer.
		/// </summary>
		public bool IsCancel { get; set; }

		/// <summary>
		/// XOR of the characters, as 2 upper-case hex characters.
		/// </summary>
		private static string Bcc(string text)
		{
			int bcc = 0;
			foreach (char c in text)
			{
				bcc ^= c;
			}
			return bcc.ToString("X2");
		}

		/// <summary>
		/// Sends a command and receives its reply.
		/// </summary>
		/// <param name="command">Command and its parameters (e.g. "AA02")</param>
		/// <param name="data">Data of the reply</param>
		/// <returns>Success, Timeout, CommunicationError (NAK or broken reply) or ReceivingNGReply</returns>
		private ResultCode SendCommand(string command, out string data)
		{
			data = null;
			bool isEthernet = Connection is EthernetTCPConnection;
			string frame = ENQ + "00FF" + command;
			frame += Bcc(frame) + "\r";

			List<byte> request = new List<byte>(Encoding.ASCII.GetBytes(frame));
			if (isEthernet)
			{
				int length = HeaderSize + request.Count;
				request.InsertRange(0, new byte[] { 0x01, 0x00, (byte)(length >> 8), (byte)length, 0x00, 0x01, 0, 0, 0, 0, 0, 0, 0, 0, sequenceNo++, 0x01, 0x01, 0x01 });
			}
			ResultCode result = Connection.Send(request.ToArray(), request.Count);
			if (result != ResultCode.Success)
			{
				return result;
			}

			// The header is skipped; the frame runs to CR.
			byte[] receive = new byte[HeaderSize];
			if (isEthernet && Connection.Receive(ref receive, HeaderSize) < HeaderSize)
			{
				return ResultCode.Timeout;
			}
			List<byte> reply = new List<byte>();
			do
			{
				if (Connection.Receive(ref receive, 1) < 1)
				{
					return ResultCode.Timeout;
				}
				reply.Add(receive[0]);
			} while (receive[0] != CR);

			string text = Encoding.ASCII.GetString(reply.ToArray());
			if (text.Length < 7 || text[0] == NAK || Bcc(text.Substring(0, text.Length - 3)) != text.Substring(text.Length - 3, 2))
			{
				return ResultCode.CommunicationError;
			}
			if (text[3] == '2')
			{
				return ResultCode.ReceivingNGReply;
			}
			data = text.Substring(4, text.Length - 7);
			return ResultCode.Success;
		}

		/// <summary>
		/// Reads the current mode (AC; reply: mode as 2 hex characters).
		/// </summary>
		public ResultCode ReadingMode(out PDMode mode)
		{
			mode = PDMode.Unknown;
			string data;
			ResultCode result = SendCommand("AC", out data);
			if (result == ResultCode.Success)
			{
				mode = (PDMode)Convert.ToInt32(data, 16);
			}
			return result;
		}

		/// <summary>
		/// Requests a mode (AA + mode as 2 hex characters; AA02 is system mode).
		/// </summary>
		public ResultCode ChangingMode(PDMode request)
		{
			string data;
			return SendCommand("AA" + ((int)request).ToString("X2"), out data);
		}

		/// <summary>
		/// Requests running mode.
		/// </summary>
		public ResultCode BackToRunningMode()
		{
			return ChangingMode(PDMode.RunningMode);
		}

		/// <summary>
		/// Reads the system information (AB).
		/// </summary>
		public ResultCode ReadPDSystemInformation(out PDSystemInfo systemInfo)
		{
			systemInfo = new PDSystemInfo();
			string data;
			ResultCode result = SendCommand("AB", out data);
			if (result == ResultCode.Success && !systemInfo.Deserialize(Encoding.ASCII.GetBytes(data), 0))
			{
				return ResultCode.CommunicationError;
			}
			return result;
		}

		/// <summary>
		/// Reads the project's user data (AD), and for a Linux-series target its system information (LA, SystemInfoCDC XML).
		/// </summary>
		public ResultCode ReadUserDataInformation(out PDUserDataInfo userDataInfo)
		{
			userDataInfo = new PDUserDataInfo();
			string data;
			ResultCode result = SendCommand("AD", out data);
			if (result != ResultCode.Success)
			{
				return result;
			}
			if (!userDataInfo.Deserialize(Encoding.ASCII.GetBytes(data), 0))
			{
				return ResultCode.CommunicationError;
			}

			if (Helper.IsLinuxSeries)
			{
				result = SendCommand("LA", out data);
				if (result != ResultCode.Success)
				{
					return result;
				}
				SystemInfoCDC systemInfoCDC = (SystemInfoCDC)new XmlSerializer(typeof(SystemInfoCDC)).Deserialize(new StringReader(data));
				if (!userDataInfo.SetLAInformation(systemInfoCDC))
				{
					return ResultCode.CommunicationError;
				}
			}
			return ResultCode.Success;
		}

		/// <summary>
		/// Reads the version of the communication driver (AE; reply: the version text).
		/// </summary>
		public ResultCode ReadVersionOfCommunicationDriver(out PDDriverVersion driverVersion)
		{
			driverVersion = new PDDriverVersion();
			string data;
			ResultCode result = SendCommand("AE", out data);
			driverVersion.Version = data;
			return result;
		}

		/// <summary>
		/// Reads the state of a storage (AF + storage type as 2 hex characters; reply "00" available, "01" unavailable).
		/// </summary>
		public ResultCode ReadMemoryCardStatus(PDStorageType storageType, out PDMemoryCardStatus status)
		{
			status = new PDMemoryCardStatus();
			string data;
			ResultCode result = SendCommand("AF" + ((int)storageType).ToString("X2"), out data);
			status.Status = (data == "00") ? PDMemoryCardStatus.State.Available : PDMemoryCardStatus.State.Unavailable;
			return result;
		}

		/// <summary>
		/// Checks that USB memory is present.
		/// </summary>
		/// <returns>Success when it is present, NoStorageNoPath when not</returns>
		public ResultCode DummyUSBMemoryCheck()
		{
			PDMemoryCardStatus status;
			ResultCode result = ReadMemoryCardStatus(PDStorageType.USBCardDrive, out status);
			if (result == ResultCode.Success && status.Status != PDMemoryCardStatus.State.Available)
			{
				return ResultCode.NoStorageNoPath;
			}
			return result;
		}

		/// <summary>
		/// Clears data of the target (BA + data type as 2 hex characters + FFFF).
		/// </summary>
		public ResultCode Initialization(PDDataType dataType)
		{
			string data;
			return SendCommand("BA" + ((int)dataType).ToString("X2") + "FFFF", out data);
		}
	}
}
