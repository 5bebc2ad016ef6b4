using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;

namespace Communications
{
    /// <summary>
    /// One Connection, one PLCProtocol and one SDCardProtocol, all set up by InitializeConnection.
    /// Call it, then the Set...Setting for the connection type, before any operation. PLC
    /// operations run through ConnectionWrapper, which opens the connection when needed and closes
    /// it only if that call opened it.
    /// </summary>
    public class PLCCommunication
    {
        private PLCType PLCType { get; set; }
        private Connection Connection { get; set; }
        private PLCProtocol PLCProtocol { get; set; }
        private ExternalStorageProtocol StorageProtocol { get; set; }
        /// <summary>
        /// Extra attempts ConnectionWrapper makes when retry is true; 0 means one attempt.
        /// </summary>
        public int Retry { get; set; }
        /// <summary>
        /// When true, DownloadProgram keeps its extracted temp files.
        /// </summary>
        public bool DebugMode { get; set; }
        /// <summary>
        /// Null means CheckConnectionAccount lets every operation through.
        /// </summary>
        private PLCConnectionAccount PLCAccount { get; set; }

        /// <summary>
        /// Serializes all ConnectionWrapper calls. It is reentrant, so nested calls on the same
        /// thread pass.
        /// </summary>
        private object thisLock = new object();

        /// <summary>
        /// Sets the setting values ​​and initializes the connection method.
        /// </summary>
        /// <param name="connectionType">Communication method</param>
        /// <param name="plcType">PLC type</param>
        /// <param name="deviceNo">Device number (0 to 31)</param>
        /// <param name="version">System program version</param>
        /// <returns>Return the execution result (Success succeeded or Failure failed)</returns>
        public ResultCode InitializeConnection(ConnectionType connectionType, int deviceNo, PLCType plcType = PLCType.FT1A_48, int? version = null)
        {
            // SetPLCSetting sets PLCType again. An unknown connectionType returns before that and
            // keeps the previous Connection.
            this.PLCType = plcType;

            switch (connectionType)
            {
                case ConnectionType.Ethernet:
                    this.Connection = new EthernetTCPConnection();
                    break;
                case ConnectionType.Serial:
                    this.Connection = new SerialConnection();
                    break;
                case ConnectionType.Bluetooth:
                    this.Connection = new BluetoothConnection();
                    break;
                case ConnectionType.USB:
                    this.Connection = new USBConnection();
                    break;
                default:
                    return ResultCode.ArgumentError;
            }

            // SetPLCSetting copies this.Connection into the protocols, so the connection object
            // has to be created first.
            return SetPLCSetting(plcType, deviceNo, version);
        }

        /// <summary>
        /// Updates the communication protocol of the library based on the set values ​​of the communication method (plcType, version).
        /// </summary>
        /// <param name="plcType">PLC type</param>
        /// <param name="deviceNo">Device number (0 to 31)</param>
        /// <param name="version">System program version</param>
        /// <returns>Return the execution result (Success succeeded or Failure failed)</returns>
        public ResultCode SetPLCSetting(PLCType plcType, int deviceNo, int? version = null)
        {
            // Check range 
            if (deviceNo != 0xFF)
            {
                // Device numbers 0 to 247 are accepted, and 0xFF (255) bypasses the range check.
                if ((deviceNo < 0) || (247 < deviceNo))
                {
                    return ResultCode.ArgumentError;
                }
            }

            // PLCType is stored before the protocol switch. An unsupported type therefore returns
            // ArgumentError with PLCType already changed and the previous PLCProtocol kept.
            this.PLCType = plcType;

            // Save setting values ​​of the communication protocol before changing the communication protocol. (Communication interval and maximum number of communication characters per communication frame)
            int saveInterval = -1;
            // -1 marks that no protocol existed before. The first call keeps the new protocol's
            // own defaults; later calls carry the current Interval and PacketMax over to the new
            // object.
            int savePacketMax = -1;
            if (this.PLCProtocol != null)
            {
                saveInterval = this.PLCProtocol.Interval;
                savePacketMax = this.PLCProtocol.PacketMax;
            }

            // Determine protocol based on plcType and version
            switch (plcType)
            {
                case PLCType.FC4A_C10:
                case PLCType.FC4A_C16:
                case PLCType.FC4A_C24:
                case PLCType.FC4A_D20:
                case PLCType.FC4A_D20R:
                case PLCType.FC4A_D40:
                case PLCType.FC5A_C10:
                case PLCType.FC5A_C16:
                case PLCType.FC5A_C24:
                    this.PLCProtocol = new FC5ABrickFC4AProtocol();
                    break;
                case PLCType.FC5A_D12:
                    // A null version selects FC5ABookProtocol. Version 120 selects
                    // FC5ABrickFC4AProtocol, and 121 selects FC5ABookProtocol.
                    if (version != null && version <= 120)
                    {
                        this.PLCProtocol = new FC5ABrickFC4AProtocol();
                    }
                    else
                    {
                        this.PLCProtocol = new FC5ABookProtocol();
                    }
                    break;
                case PLCType.FC5A_D32:
                case PLCType.FC5A_D16R:
                    // Same rule for FC5A_D32 and FC5A_D16R, with 240 as the limit.
                    if (version != null && version <= 240)
                    {
                        this.PLCProtocol = new FC5ABrickFC4AProtocol();
                    }
                    else
                    {
                        this.PLCProtocol = new FC5ABookProtocol();
                    }
                    break;
                case PLCType.FT1A_12:
                case PLCType.FT1A_24:
                case PLCType.FT1A_40:
                case PLCType.FT1A_48:
                    this.PLCProtocol = new FT1AProtocol();
                    break;
                case PLCType.FC6A_C16E:
                case PLCType.FC6A_C24E:
                case PLCType.FC6A_C40E:
                case PLCType.FC6A_C40EJ:
                case PLCType.FC6A_D16:
                case PLCType.FC6A_D32:
                case PLCType.FC6B_C16:
                case PLCType.FC6B_C24:
                case PLCType.FC6B_C40:
                case PLCType.FC6B_D16:
                case PLCType.FC6B_D32:
                    this.PLCProtocol = new FC6AProtocol();
                    break;
                default:
                    return ResultCode.ArgumentError;
            }

            // Protocol settings
            this.StorageProtocol = new SDCardProtocol();
            // Both protocols share the one Connection, so this must run after Connection is set,
            // as InitializeConnection does. A new SDCardProtocol also starts with IsCancel in its
            // initial state.
            this.PLCProtocol.Connection = StorageProtocol.Connection = this.Connection;
            this.PLCProtocol.DeviceNo = StorageProtocol.DeviceNo = deviceNo;

            // Restore communication packets only if setting changes.
            if ((saveInterval != -1) && (savePacketMax != -1))
            {
                this.PLCProtocol.Interval = saveInterval;
                this.PLCProtocol.PacketMax = savePacketMax;
            }

            return ResultCode.Success;
        }

        /// <summary>
        /// Get PLC information.
        /// </summary>
        public void GetPLCSetting(ref PLCType plcType, ref ConnectionType connectionType, ref int deviceNo)
        {
            // PLC type.
            plcType = this.PLCType;

            // Communication method
            switch (this.Connection)
            {
                case EthernetTCPConnection connection:
                    connectionType = ConnectionType.Ethernet;
                    break;
                case SerialConnection connection:
                    connectionType = ConnectionType.Serial;
                    break;
                case USBConnection connection:
                    connectionType = ConnectionType.USB;
                    break;
                case BluetoothConnection connection:
                    connectionType = ConnectionType.Bluetooth;
                    break;
                // With no known connection, connectionType keeps the value the caller passed in.
                default:
                    break;
            }

            // Device number
            deviceNo = this.PLCProtocol.DeviceNo;
        }

        public ConnectionType? GetConnectionType()
        {
            // Communication method
            switch (this.Connection)
            {
                case EthernetTCPConnection connection:
                    return ConnectionType.Ethernet;
                case SerialConnection connection:
                    return ConnectionType.Serial;
                case USBConnection connection:
                    return ConnectionType.USB;
                case BluetoothConnection connection:
                    return ConnectionType.Bluetooth;
                default:
                    // Null when no connection has been created yet.
                    return null;
            }
        }

        /// <summary>
        /// Change to Bluetooth communication mode. It can only be used with serial or Bluetooth connections.
        /// </summary>
        /// <returns>Return Success if the conversion is successful, and Failure if it is not</returns>
        public ResultCode CreateBluetoothCommunication()
        {
            // Only serial and Bluetooth connections take the isBluetooth flag here. It is set
            // before Open is called.
            if ((this.Connection != null) && (((this.Connection is SerialConnection) || (this.Connection is BluetoothConnection))))
            {
                this.Connection.isBluetooth = true;
                // The connection stays open after return. ConnectionWrapper then reuses it and,
                // because isBluetooth is set, only resets IsCancel.
                return this.Connection.Open();
            }

            return ResultCode.Failure;
        }

        /// <summary>
        /// Terminate  Bluetooth communications. It can only be used with serial or Bluetooth connections.
        /// </summary>
        /// <returns>Return Success if the conversion is successful, and Failure if it is not</returns>
        public ResultCode TerminateBluetoothCommunication()
        {
            if ((this.Connection != null) && (((this.Connection is SerialConnection) || (this.Connection is BluetoothConnection))))
            {
                this.Connection.isBluetooth = false;
                return this.Connection.Close();
            }

            return ResultCode.Failure;
        }

        /// <summary>
        /// Set Serial communication setting value.
        /// </summary>
        /// <param name="comPortName">The name of the COM port</param>
        /// <param name="bitRate">The transfer speed that goes with it as a communication setting</param>
        /// <param name="dataBits">The data bit length that goes with it as a communication setting</param>
        /// <param name="parity">Communication setting parity bits</param>
        /// <param name="stopBits">Stop bits that go with it as a communication setting</param>
        /// <param name="timeout">Time in milliseconds before timeout</param>
        /// <param name="dlPacketMax">The maximum number of communication characters per communication frame</param>
        /// <param name="dlInterval">Communication interval in millisecond</param>
        /// <param name="useBlueTooth">Whether or not to use</param>
        /// <returns>Return Success if successful, ArgumentError if unsuccessful</returns>
        public ResultCode SetSerialSetting(string comPortName, BaudRate bitRate, DataBits dataBits, Parity parity, StopBits stopBits, int timeout, int dlPacketMax, int dlInterval, bool useBlueTooth = false)
        {
            try
            {
                // The catch turns any exception, such as a null PLCProtocol, into ArgumentError.
                // Connection fields written before the exception stay changed.
                SerialConnection connection = this.Connection as SerialConnection;

                // Type check
                if (connection == null)
                {
                    return ResultCode.ArgumentError;
                }

                // Value check
                if (string.IsNullOrEmpty(comPortName) || timeout < 1)
                {
                    return ResultCode.ArgumentError;
                }

                connection.ComPortName = comPortName;
                connection.BaudRate = bitRate;
                connection.DataBits = dataBits;
                connection.Parity = parity;
                connection.StopBits = stopBits;
                connection.Timeout = timeout;
                connection.isBluetooth = useBlueTooth;

                // dlPacketMax and dlInterval are not range-checked. They stay on the protocol, and
                // SetPLCSetting carries them over to a later protocol.
                this.PLCProtocol.PacketMax = dlPacketMax;
                this.PLCProtocol.Interval = dlInterval;
            }
            catch
            {
                return ResultCode.ArgumentError;
            }

            return ResultCode.Success;
        }

        /// <summary>
        /// Get the Serial communication setting values.
        /// </summary>
        /// <param name="comPortName">The name of the COM port</param>
        /// <param name="bitRate">The transfer speed that goes with it as a communication setting</param>
        /// <param name="dataBits">The data bit length to be paired as a communication setting</param>
        /// <param name="parity">Communication setting parity bits</param>
        /// <param name="stopBits">Stop bits that go with it as a communication setting</param>
        /// <param name="timeout">Time in milliseconds before timeout</param>
        /// <param name="dlPacketMax">The maximum number of communication characters per communication frame</param>
        /// <param name="dlInterval">Communication interval in millisecond</param>
        /// <returns>Return Success if successful, ArgumentError if unsuccessful</returns>
        public ResultCode GetSerialSetting(ref string comPortName, ref BaudRate bitRate, ref DataBits dataBits, ref Parity parity, ref StopBits stopBits, ref int timeout, ref int dlPacketMax, ref int dlInterval)
        {
            SerialConnection connection = this.Connection as SerialConnection;

            // Type check
            if (connection == null)
            {
                return ResultCode.ArgumentError;
            }

            comPortName = connection.ComPortName;
            bitRate = connection.BaudRate;
            dataBits = connection.DataBits;
            parity = connection.Parity;
            stopBits = connection.StopBits;
            timeout = connection.Timeout;

            dlPacketMax = this.PLCProtocol.PacketMax;
            dlInterval = this.PLCProtocol.Interval;

            return ResultCode.Success;
        }

        /// <summary>
        /// Set Bluetooth communication setting value.
        /// </summary>
        /// <param name="aMacAddress">PLC MAC address</param>
        /// <param name="timeout">Time in milliseconds before timeout</param>
        /// <param name="dlPacketMax">The maximum number of communication characters per communication frame</param>
        /// <param name="dlInterval">Communication interval in millisecond</param>
        /// <returns>Return Success if successful, ArgumentError if unsuccessful</returns>
        public ResultCode SetBluetoothSetting(string aMacAddress, int timeout, int dlPacketMax, int dlInterval)
        {
            try
            {
                BluetoothConnection connection = this.Connection as BluetoothConnection;

                // Type check
                if (connection == null)
                {
                    return ResultCode.ArgumentError;
                }

                // Value check
                if (string.IsNullOrEmpty(aMacAddress) || timeout < 1)
                {
                    return ResultCode.ArgumentError;
                }

                connection.mMacAddress = aMacAddress;
                connection.Timeout = timeout;

                this.PLCProtocol.PacketMax = dlPacketMax;
                this.PLCProtocol.Interval = dlInterval;
            }
            catch
            {
                return ResultCode.ArgumentError;
            }

            return ResultCode.Success;
        }

        /// <summary>
        /// Get the Bluetooth communication setting values.
        /// </summary>
        /// <param name="aMacAddress">PLC MAC address</param>
        /// <param name="timeout">Time in milliseconds before timeout</param>
        /// <param name="dlPacketMax">The maximum number of communication characters per communication frame</param>
        /// <param name="dlInterval">Communication interval in millisecond</param>
        /// <returns>Return Success if successful, ArgumentError if unsuccessful</returns>
        public ResultCode GetBluetoothSetting(ref string aMacAddress, ref int timeout, ref int dlPacketMax, ref int dlInterval)
        {
            BluetoothConnection connection = this.Connection as BluetoothConnection;

            // Type check
            if (connection == null)
            {
                return ResultCode.ArgumentError;
            }

            aMacAddress = connection.mMacAddress;
            timeout = connection.Timeout;

            dlPacketMax = this.PLCProtocol.PacketMax;
            dlInterval = this.PLCProtocol.Interval;

            return ResultCode.Success;
        }

        /// <summary>
        /// Set Ethernet communication setting value.
        /// </summary>
        /// <param name="ipAddress">PLC IP address</param>
        /// <param name="portNo">Port number setting value</param>
        /// <param name="timeout">Time in milliseconds before timeout (Connection: Not used. Send, Receive: used)</param>
        /// <param name="dlPacketMax">The maximum number of communication characters per communication frame</param>
        /// <param name="dlInterval">Communication interval in millisecond</param>
        /// <returns>Return Success if successful, ArgumentError if unsuccessful</returns>
        public ResultCode SetEthernetSetting(string ipAddress, ushort portNo, int timeout, int dlPacketMax, int dlInterval)
        {
            try
            {
                EthernetTCPConnection connection = this.Connection as EthernetTCPConnection;

                // Type check
                if (connection == null)
                {
                    return ResultCode.ArgumentError;
                }

                // Value check
                if (timeout < 1)
                {
                    return ResultCode.ArgumentError;
                }

                // Only timeout is checked; ipAddress is stored as given.
                connection.IPAdress = ipAddress;
                connection.Port = portNo;
                connection.Timeout = timeout;

                this.PLCProtocol.PacketMax = dlPacketMax;
                this.PLCProtocol.Interval = dlInterval;

            }
            catch
            {
                return ResultCode.ArgumentError;
            }

            return ResultCode.Success;
        }

        /// <summary>
        /// Get the Ethernet communication setting values.
        /// </summary>
        /// <param name="ipAddress">PLC IP address</param>
        /// <param name="portNo">Port number setting value</param>
        /// <param name="timeout">Time in milliseconds before timeout (Connection: Not used. Send, Receive: used)</param>
        /// <param name="dlPacketMax">The maximum number of communication characters per communication frame</param>
        /// <param name="dlInterval">Communication interval in millisecond</param>
        /// <returns>Return Success if successful, ArgumentError if unsuccessful</returns>
        public ResultCode GetEthernetSetting(ref string ipAddress, ref ushort portNo, ref int timeout, ref int dlPacketMax, ref int dlInterval)
        {
            try
            {
                EthernetTCPConnection connection = this.Connection as EthernetTCPConnection;

                // Type check
                if (connection == null)
                {
                    return ResultCode.ArgumentError;
                }

                ipAddress = connection.IPAdress;
                // Port is narrowed to ushort to match SetEthernetSetting.
                portNo = (ushort)connection.Port;
                timeout = connection.Timeout;

                dlPacketMax = this.PLCProtocol.PacketMax;
                dlInterval = this.PLCProtocol.Interval;
            }
            catch
            {
                return ResultCode.ArgumentError;
            }

            return ResultCode.Success;
        }

        /// <summary>
        /// Set USB communication setting value.
        /// </summary>
        /// <param name="deviceName">Device name for identifying PLC</param>
        /// <param name="timeout">Time in milliseconds before timeout</param>
        /// <param name="dlPacketMax">The maximum number of communication characters per communication frame</param>
        /// <param name="dlInterval">Communication interval in millisecond</param>
        /// <returns>Return Success if successful, ArgumentError if unsuccessful</returns>
        public ResultCode SetUSBSetting(string deviceName, int timeout, int dlPacketMax, int dlInterval)
        {
            try
            {
                USBConnection connection = this.Connection as USBConnection;

                // Type check
                if (connection == null)
                {
                    return ResultCode.ArgumentError;
                }

                // Value check
                if (timeout < 1)
                {
                    return ResultCode.ArgumentError;
                }

                // deviceName is stored as given; only timeout is checked.
                connection.DeviceName = deviceName;
                connection.Timeout = timeout;

                this.PLCProtocol.PacketMax = dlPacketMax;
                this.PLCProtocol.Interval = dlInterval;
            }
            catch
            {
                return ResultCode.ArgumentError;
            }

            return ResultCode.Success;
        }

        /// <summary>
        /// Get the USB communication setting values.
        /// </summary>
        /// <param name="deviceName">Device name for identifying PLC</param>
        /// <param name="timeout">Time in milliseconds before timeout</param>
        /// <param name="dlPacketMax">The maximum number of communication characters per communication frame</param>
        /// <param name="dlInterval">Communication interval in millisecond</param>
        /// <returns>Return Success if successful, ArgumentError if unsuccessful</returns>
        public ResultCode GetUSBSetting(ref string deviceName, ref int timeout, ref int dlPacketMax, ref int dlInterval)
        {
            try
            {
                USBConnection connection = this.Connection as USBConnection;

                // Type check
                if (connection == null)
                {
                    return ResultCode.ArgumentError;
                }

                deviceName = connection.DeviceName;
                timeout = connection.Timeout;

                dlPacketMax = this.PLCProtocol.PacketMax;
                dlInterval = this.PLCProtocol.Interval;
            }
            catch
            {
                return ResultCode.ArgumentError;
            }

            return ResultCode.Success;
        }

        /// <summary>
        /// Set the connection account to be used in external connections.
        /// The account will be passed on every communication until the function is called again.
        /// </summary>
        /// <param name="account">Account used for connection certification</param>
        public void SetPLCAccount(PLCConnectionAccount account)
        {
            // CheckConnectionAccount checks this account at the start of most operations. A null
            // or non-mobile account skips the check.
            this.PLCAccount = account;
        }

        public PLCConnectionAccount GetPLCAccount()
        {
            return this.PLCAccount;
        }

        /// <summary>
        /// Get the PLCstate.
        /// </summary>
        /// <param name="plcState">PLC state</param>
        /// <returns>Return Success if successful, CommunicationError if unsuccessful</returns>
        public ResultCode GetPLCState(out PLCState plcState)
        {
            PLCState tempPlcState = default(PLCState);
            Func<ResultCode> func = () =>
            {
                return GetPLCStateSubFunction(ref tempPlcState);
            };

            ResultCode result = ConnectionWrapper(func, retry: true, isConnectedForceKeep: false);

            // plcState is set even when result is not Success; it then holds whatever the
            // sub-function left.
            plcState = tempPlcState;

            return result;
        }

        /// <summary>
        /// Acquire the access token.
        /// (For iOS Application MACRO START instruction. System protocol version is required in SetPLCSetting())
        /// </summary>
        /// <param name="accessToken">PLC Access token</param>
        /// <returns>Return Success if successful, CommunicationError if unsuccessful</returns>
        public ResultCode GetAccessToken(out byte[] accessToken)
        {
            PLCState tempPlcState = default(PLCState);
            Func<ResultCode> func = () =>
            {
                return GetPLCStateSubFunction(ref tempPlcState);
            };

            // isConnectedForceKeep true leaves a connection opened here open after return, so
            // following calls reuse it.
            ResultCode result = ConnectionWrapper(func, retry: true, isConnectedForceKeep: true);

            // The token is cloned, so the caller's array is separate from tempPlcState. A null
            // token gives an empty array, and so does a failed call.
            accessToken = (byte[])tempPlcState.AccessToken?.Clone() ?? new byte[0];

            return result;
        }

        private ResultCode GetPLCStateSubFunction(ref PLCState tempPlcState)
        {
            ResultCode ret = this.PLCProtocol.ReadPLCOperatingStatus(out tempPlcState);

            if (ret != ResultCode.Success)
            {
                return ret;
            }

            // The account is checked against the type the PLC reports, so this can only happen
            // after the status read.
            ret = CheckConnectionAccount(PLCConnectionAccount.ExecutionType.Read, this.PLCAccount, tempPlcState.PLCType);
            if (ret != ResultCode.Success)
            {
                return ret;
            }

            // Registers 8005 and 8006 are read only when the status does not already carry this
            // data.
            if (!tempPlcState.isAdditionalData(tempPlcState.PLCType))
            {
                byte[] tempResult = new byte[2];

                ret = this.PLCProtocol.ReadNBytes(OperandTypeReadWriteNBytes.DataRegisters, 8005, ref tempResult);

                if (ret != ResultCode.Success)
                {
                    return ret;
                }

                // Register words arrive high byte first. Reversing them on little-endian hosts
                // lets ToUInt16 read them: bytes 0x12, 0x34 give 0x1234. Every 2-byte register
                // read in this class does the same.
                if (BitConverter.IsLittleEndian)
                {
                    tempResult = tempResult.Reverse().ToArray();
                }

                tempPlcState.GeneralErrorCodes = BitConverter.ToUInt16(tempResult, 0);

                ret = this.PLCProtocol.ReadNBytes(OperandTypeReadWriteNBytes.DataRegisters, 8006, ref tempResult);

                if (ret != ResultCode.Success)
                {
                    return ret;
                }

                if (BitConverter.IsLittleEndian)
                {
                    tempResult = tempResult.Reverse().ToArray();
                }

                tempPlcState.UserProgramExecutionErrorCodes = BitConverter.ToUInt16(tempResult, 0);
            }

            return ResultCode.Success;
        }

        /// <summary>
        /// Close the conneciton.
        /// </summary>
        /// <returns>Return Success if successful, OtherError if unsuccessful</returns>
        public ResultCode ConnectionClose()
        {
            try
            {
                // A null Connection throws here, and the catch turns that into OtherError.
                if (this.Connection.IsOpen())
                {
                    this.Connection.Close();
                }
            }
            catch
            {
                return ResultCode.OtherError;
            }

            return ResultCode.Success;
        }

        /// <summary>
        /// Execute PLC.
        /// </summary>
        /// <param name="timeout">Time in milliseconds before timeout</param>
        /// <returns>Return result code</returns>
        public ResultCode StartPLC(int timeout)
        {
            Func<ResultCode> func = () =>
            {

                ResultCode ret = CheckConnectionAccount(PLCConnectionAccount.ExecutionType.Write, this.PLCAccount, this.PLCType);
                if (ResultCode.Success != ret)
                {
                    return ret;
                }

                PLCState plcstate = default(PLCState);
                ret = this.PLCProtocol.OperatePLC(PLCState.RunStopState.Running, timeout);

                // Only a timeout is examined further; any other failure is reported as
                // CommunicationError.
                if (ret == ResultCode.ChangePLCStatus_Timeout)
                {
                    if (isFC6A(this.PLCType))
                    {
                        bool forcedIO = false;
                        bool keepOutputs = false;

                        // The results of these three reads are not checked. A failed bit read
                        // leaves its flag false, so StartFailure is not reported in that case.
                        this.PLCProtocol.ReadPLCOperatingStatus(out plcstate);

                        this.PLCProtocol.Read1Bit(PLCProtocol.OperandTypeReadWrite1Bit.InternalRelay, 8000, ref forcedIO);

                        this.PLCProtocol.Read1Bit(PLCProtocol.OperandTypeReadWrite1Bit.InternalRelay, 8073, ref keepOutputs);

                        // The USB boot state is checked before the two flags.
                        if (plcstate.PLCOperatingStatus == PLCState.RunStopState.USBboot)
                        {
                            return ResultCode.USBBootFailure;
                        }

                        // StartFailure only when forcedIO is on and keepOutputs is off. Every
                        // other FC6A timeout, and every timeout on other types, gives Failure.
                        if (forcedIO && !keepOutputs)
                        {
                            return ResultCode.StartFailure;
                        }

                        return ResultCode.Failure;
                    }

                    return ResultCode.Failure;
                }
                else if (ret != ResultCode.Success)
                {
                    return ResultCode.CommunicationError;
                }

                return ResultCode.Success;
            };

            return ConnectionWrapper(func, retry: true);
        }

        /// <summary>
        /// Stops the PLC.
        /// </summary>
        /// <param name="timeout">Time in milliseconds before timeout</param>
        /// <returns>Returns the execution result (ResultCode defined in Communications)</returns>
        public ResultCode StopPLC(int timeout)
        {
            Func<ResultCode> func = () =>
            {

                ResultCode ret = CheckConnectionAccount(PLCConnectionAccount.ExecutionType.Write, this.PLCAccount, this.PLCType);
                if (ResultCode.Success != ret)
                {
                    return ret;
                }

                PLCState plcstate = default(PLCState);
                ret = this.PLCProtocol.OperatePLC(PLCState.RunStopState.Stop, timeout);

                if (ret == ResultCode.ChangePLCStatus_Timeout)
                {
                    this.PLCProtocol.ReadPLCOperatingStatus(out plcstate);

                    // A stop timeout while the PLC reports USBboot falls through to Success. Any
                    // other reported state gives StopFailure.
                    if (plcstate.PLCOperatingStatus != PLCState.RunStopState.USBboot)
                    {
                        return ResultCode.StopFailure;
                    }
                }
                else if (ret != ResultCode.Success)
                {
                    return ResultCode.CommunicationError;
                }

                return ResultCode.Success;
            };

            return ConnectionWrapper(func, retry: true);
        }

        /// <summary>
        /// Read the user program from the TOUCHWIN book. (obfuscation is not supported)
        /// Reads user programs and comments from FC6A series TOUCH WIN. (obfuscation is supported)
        /// </summary>
        /// <param name="saveProgramPath">Saved program path (file path)</param>
        /// <param name="transferMode">Forward the packet to the upper layer in bulk or part</param>
        /// <param name="isObfuscationSupported">Set to true if the tool supports obfuscation</param>
        /// <param name="ObfuscationUsed">Returns true if the read program is obfuscated</param>
        /// <param name="progress">Delegate to pass the progress information (In the case of FC6A, set the progress status from the beginning of reading the comment to the end)</param>
        /// <param name="isDeleteCMTFile">If set to false, it will not be deleted after reading. Set to true unless it is being used internally by the tool (optional)</param>
        /// <returns>Return the execution result</returns>
        public ResultCode UploadProgram(string saveProgramPath, TransferMode transferMode, bool isObfuscationSupported, out bool ObfuscationUsed, Action<int> progress = null, bool isDeleteCMTFile = true)
        {
            bool reqObfuscation = false;

            Func<ResultCode> func = () =>
            {

                string tempCode = string.Empty;
                string tempComment = string.Empty;

                try
                {
                    ResultCode ret = CheckConnectionAccount(PLCConnectionAccount.ExecutionType.Read, this.PLCAccount, this.PLCType);
                    if (ResultCode.Success != ret)
                    {
                        return ret;
                    }

                    PLCState plcstate;
                    if (ResultCode.Success != this.PLCProtocol.ReadPLCOperatingStatus(out plcstate))
                    {
                        return ResultCode.CommunicationError;
                    }

                    // Protection and prohibit are told apart: the protection values give Protect,
                    // the prohibit values give Prohibit. Both are checked before any transfer.
                    if (plcstate.Protection == PLCState.UserProgramProtection.ReadProtection || plcstate.Protection == PLCState.UserProgramProtection.ReadAndWriteProtection)
                    {
                        return ResultCode.Protect;
                    }

                    if (plcstate.Protection == PLCState.UserProgramProtection.ReadProhibit || plcstate.Protection == PLCState.UserProgramProtection.WriteProtectionAndReadProhibit)
                    {
                        return ResultCode.Prohibit;
                    }

                    // The .cod (and, for FC6A, the .cmt) sit beside saveProgramPath with the
                    // extension changed: "a.zld" gives "a.cod".
                    tempCode = Path.ChangeExtension(saveProgramPath, ".cod");

                    ret = this.PLCProtocol.ReadUserProgram(transferMode, this.PLCType, tempCode, progress);

                    if (ret != ResultCode.Success)
                    {
                        if (ret == ResultCode.FileError)
                        {
                            return ResultCode.FileError;
                        }
                        else if (ret == ResultCode.NoProject)
                        {
                            return ResultCode.NoProject;
                        }
                        else
                        {
                            return ResultCode.CommunicationError;
                        }
                    }

                    FC6AProtocol fc6aProtocol = this.PLCProtocol as FC6AProtocol;
                    if (fc6aProtocol != null)
                    {
                        // When the tool supports obfuscation, the tool determines whether or not the read PLC project is obfuscated.
                        if (isObfuscationSupported)
                        {
                            // Retrieve whether or not obfuscation is enabled from program (.cod) disabled byte
                            int codeOffsetForObfuscation = 7;

                            FileInfo codFile = new FileInfo(tempCode);
                            if (codFile.Exists)
                            {
                                byte[] data = new byte[codFile.Length];
                                using (FileStream fs = new FileStream(tempCode, FileMode.Open, FileAccess.Read))
                                using (BinaryReader br = new BinaryReader(fs))
                                {
                                    br.Read(data, 0, data.Length);
                                }

                                if (1 == data[codeOffsetForObfuscation])
                                {
                                    reqObfuscation = true;
                                }
                            }
                        }

                        tempComment = Path.ChangeExtension(saveProgramPath, ".cmt");

                        // The comment is read after the program, so both files exist when
                        // MakeZLDFile combines them.
                        ret = fc6aProtocol.ReadComment(transferMode, this.PLCType, tempComment, progress);

                        if (ret != ResultCode.Success)
                        {
                            if (ret == ResultCode.FileError)
                            {
                                return ResultCode.FileError;
                            }
                            else
                            {
                                return ResultCode.CommunicationError;
                            }
                        }

                        // MakeZLDFile asks the PLC for its state and firmware version over the
                        // same open connection to fill the header.
                        ret = MakeZLDFile(saveProgramPath, tempCode, tempComment);
                        if (ret != ResultCode.Success)
                        {
                            return ret;
                        }
                    }
                    else
                    {
                        ret = MakeZLDFile(saveProgramPath, tempCode);
                        if (ret != ResultCode.Success)
                        {
                            return ret;
                        }
                    }

                    return ResultCode.Success;
                }
                finally
                {
                    // The .cod is always removed. The .cmt is removed only when isDeleteCMTFile is
                    // true, so a caller that reads it afterwards must pass false.
                    if (File.Exists(tempCode))
                    {
                        File.Delete(tempCode);
                    }
                    if (isDeleteCMTFile && File.Exists(tempComment))
                    {
                        File.Delete(tempComment);
                    }
                }
            };

            // No retry here: a failed upload is not repeated.
            ResultCode result = ConnectionWrapper(func, isConnectedForceKeep: false);

            ObfuscationUsed = reqObfuscation;
            return result;
        }


        /// <summary>
        /// Read FC6A series comment data only.
        /// </summary>
        /// <param name="saveCmtPath">Saved comment path (file path)</param>
        /// <param name="transferMode">Forward the packet to the upper layer in bulk or part</param>
        /// <param name="progress">Delegate to pass the progress information</param>
        /// <returns>Return the execution result</returns>
        public ResultCode UploadFC6ACommentDataOnly(string saveCmtPath, TransferMode transferMode, Action<int> progress = null)
        {
            Func<ResultCode> func = () =>
            {

                string tempComment = string.Empty;
                ResultCode ret = ResultCode.ArgumentError;

                try
                {
                    ResultCode retCheck = CheckConnectionAccount(PLCConnectionAccount.ExecutionType.Read, this.PLCAccount, this.PLCType);
                    if (ResultCode.Success != retCheck)
                    {
                        return retCheck;
                    }

                    PLCState plcstate;
                    if (ResultCode.Success != this.PLCProtocol.ReadPLCOperatingStatus(out plcstate))
                    {
                        return ResultCode.CommunicationError;
                    }

                    if (plcstate.Protection == PLCState.UserProgramProtection.ReadProtection || plcstate.Protection == PLCState.UserProgramProtection.ReadAndWriteProtection)
                    {
                        return ResultCode.Protect;
                    }

                    if (plcstate.Protection == PLCState.UserProgramProtection.ReadProhibit || plcstate.Protection == PLCState.UserProgramProtection.WriteProtectionAndReadProhibit)
                    {
                        return ResultCode.Prohibit;
                    }

                    // Only FC6A protocols carry comments; any other protocol returns
                    // CommunicationError.
                    FC6AProtocol fc6aProtocol = this.PLCProtocol as FC6AProtocol;
                    if (fc6aProtocol != null)
                    {
                        tempComment = Path.ChangeExtension(saveCmtPath, ".cmt");

                        ret = fc6aProtocol.ReadComment(transferMode, this.PLCType, tempComment, progress);

                        if (ret != ResultCode.Success)
                        {
                            if (ret == ResultCode.FileError)
                            {
                                return ResultCode.FileError;
                            }
                            else
                            {
                                return ResultCode.CommunicationError;
                            }
                        }

                        // The .cmt is copied to saveCmtPath through memory in one piece, then
                        // removed in finally.
                        FileInfo cmtFileInfo = new FileInfo(tempComment);
                        if (!cmtFileInfo.Exists)
                        {
                            return ResultCode.ArgumentError;
                        }

                        byte[] data = new byte[cmtFileInfo.Length];
                        using (FileStream fs = new FileStream(tempComment, FileMode.Open, FileAccess.Read))
                        using (BinaryReader br = new BinaryReader(fs))
                        {
                            br.Read(data, 0, data.Length);
                        }

                        using (FileStream fs = new FileStream(saveCmtPath, FileMode.Create))
                        using (BinaryWriter bw = new BinaryWriter(fs))
                        {
                            bw.Write(data);
                        }
                    }
                    else
                    {
                        return ResultCode.CommunicationError;
                    }

                    return ResultCode.Success;
                }
                finally
                {
                    if (File.Exists(tempComment))
                    {
                        File.Delete(tempComment);
                    }
                }
            };

            return ConnectionWrapper(func, isConnectedForceKeep: false);
        }

        /// <summary>
        /// Downloads a user program.
        /// </summary>
        /// <param name="dlProgramPath">Download user program path (file path)</param>
        /// <param name="transferMode">Forward the packet to the upper layer in bulk or part</param>
        /// <param name="isStopPLC">Stops the PLC before executing (if true, stop the PLC)</param>
        /// <param name="stopTimeout">Time in milliseconds before timeout when stopping</param>
        /// <param name="keepOutputPLC">Keep the output of the PLC (enable only if PLC stop)</param>
        /// <param name="requiredSystemVersion">The system version required for the downloaded user program</param>
        /// <param name="progress">Delegate for passing progress information</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode DownloadProgram(string dlProgramPath, TransferMode transferMode, bool isStopPLC, int stopTimeout, bool keepOutputPLC, out ushort requiredSystemVersion, Action<int> progress = null)
        {
            ushort reqVersion = 0;

            Func<ResultCode> func = () =>
            {

                string tempCode = string.Empty;
                string tempComment = string.Empty;

                try
                {
                    // The steps run in this order so that nothing is stopped or written until the
                    // account, protection, firmware version and file checks have all passed.
                    ResultCode retCheck = CheckConnectionAccount(PLCConnectionAccount.ExecutionType.Write, this.PLCAccount, this.PLCType);
                    if (ResultCode.Success != retCheck)
                    {
                        return retCheck;
                    }

                    // Projects with passwords set cannot be downloaded.
                    ResultCode ret;
                    // ReadPLCOperatingStatus, GetFirmwareVersion and StopPLC all run on the
                    // connection this call opened; the nested wrapper calls do not close it.
                    PLCState plcstate;
                    if (ResultCode.Success != this.PLCProtocol.ReadPLCOperatingStatus(out plcstate))
                    {
                        return ResultCode.CommunicationError;
                    }

                    if (plcstate.Protection == PLCState.UserProgramProtection.WriteProtection || plcstate.Protection == PLCState.UserProgramProtection.ReadAndWriteProtection || plcstate.Protection == PLCState.UserProgramProtection.WriteProtectionAndReadProhibit)
                    {
                        return ResultCode.Protect;
                    }

                    // Check if the downloaded project can be downloaded.
                    int plcVersion, revision;
                    if (ResultCode.Success != this.GetFirmwareVersion(out plcVersion, out revision))
                    {
                        return ResultCode.CommunicationError;
                    }

                    // plcVersion is the decimal form, such as 140, so the cast to ushort keeps it.
                    ret = CheckZLDFile(this.PLCType, (ushort)plcVersion, dlProgramPath, out reqVersion);
                    if (ret != ResultCode.Success)
                    {
                        return ret;
                    }

                    // isStopPLC false writes the program to a running PLC; stopTimeout and
                    // keepOutputPLC are then not used.
                    if (isStopPLC)
                    {
                        // Stop the PLC; the result of StopPLC below is the one kept.
                        this.PLCProtocol.OperatePLC(PLCState.RunStopState.Stop, stopTimeout);

                        if (keepOutputPLC)
                        {
                            // M8025 is set only when keepOutputPLC is true, between the direct
                            // stop and StopPLC. A failed write returns before StopPLC runs.
                            if (ResultCode.Success != this.PLCProtocol.Write1Bit(PLCProtocol.OperandTypeReadWrite1Bit.InternalRelay, 8025, true))
                            {
                                return ResultCode.CommunicationError;
                            }
                        }

                        ResultCode stopPLCResult = StopPLC(stopTimeout);
                        if (ResultCode.Success != stopPLCResult)
                        {
                            return stopPLCResult;
                        }
                    }

                    // The .cod and .cmt go to the system temp folder under the .zld file's name;
                    // FileMode.Create overwrites any file already there.
                    string tempDir = System.IO.Path.GetTempPath();
                    string tempFileName = Path.GetFileName(dlProgramPath);
                    string tempPath = tempDir + tempFileName;

                    tempCode = Path.ChangeExtension(tempPath, ".cod");

                    FC6AProtocol fc6aProtocol = this.PLCProtocol as FC6AProtocol;
                    if (fc6aProtocol != null)
                    {
                        tempComment = Path.ChangeExtension(tempPath, ".cmt");

                        // Every PLC-side failure from PullZLDFile, including ArgumentError for a
                        // file that does not exist, is reported as FileError.
                        ret = PullZLDFile(dlProgramPath, tempCode, tempComment);

                        if (ret != ResultCode.Success)
                        {
                            return ResultCode.FileError;
                        }
                    }
                    else
                    {
                        ret = PullZLDFile(dlProgramPath, tempCode);

                        if (ret != ResultCode.Success)
                        {
                            return ResultCode.FileError;
                        }

                    }

                    ret = this.PLCProtocol.WriteUserProgram(transferMode, this.PLCType, tempCode, progress);

                    if (ret != ResultCode.Success)
                    {
                        if (ret == ResultCode.FileError)
                        {
                            return ResultCode.FileError;
                        }
                        else if (ret == ResultCode.ArgumentError)
                        {
                            return ResultCode.ArgumentError;
                        }
                        else
                        {
                            return ResultCode.CommunicationError;
                        }
                    }

                    // The comment is written only after the program has been written. A failure
                    // here leaves the new program in the PLC.
                    if (fc6aProtocol != null)
                    {
                        ret = fc6aProtocol.WriteComment(transferMode, this.PLCType, tempComment, progress);

                        if (ret != ResultCode.Success)
                        {
                            if (ret == ResultCode.FileError)
                            {
                                return ResultCode.FileError;
                            }
                            else if (ret == ResultCode.ArgumentError)
                            {
                                return ResultCode.ArgumentError;
                            }
                            else
                            {
                                return ResultCode.CommunicationError;
                            }
                        }
                    }

                    return ResultCode.Success;
                }
                finally
                {
                    // With DebugMode on, the extracted files stay in the temp folder after the
                    // call.
                    if (!this.DebugMode)
                    {
                        if (File.Exists(tempCode))
                        {
                            File.Delete(tempCode);
                        }

                        if (File.Exists(tempComment))
                        {
                            File.Delete(tempComment);
                        }
                    }
                }
            };

            ResultCode result = ConnectionWrapper(func, isConnectedForceKeep: false);

            // reqVersion is set by CheckZLDFile inside func, so it is 0 when the call fails before
            // that step.
            requiredSystemVersion = reqVersion;
            return result;
        }

        /// <summary>
        /// Sets the user program's protection (on or off) and password.
        /// </summary>
        /// <param name="protection">Whether to protect (true: enable, false: disable)</param>
        /// <param name="password">User program password data (indefinite in case of protection = false. For TOUCH WIN Brick, not a null terminated string.)</param>
        /// <param name="isObfuscationSupported">Set to true if the tool supports obfuscation</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode ChangeUserProgramProtection(bool protection, byte[] password, bool isObfuscationSupported)
        {
            Func<ResultCode> func = () =>
            {

                // No account check here. With retry on, IncorrectPassword is repeated like any
                // other failure, with a reconnect each time, up to Retry more times.
                ResultCode ret = this.PLCProtocol.EnableOrDisableUserProgramProtection(password, protection, isObfuscationSupported);

                if (ret != ResultCode.Success)
                {
                    if (ret == ResultCode.IncorrectPassword)
                    {
                        return ResultCode.IncorrectPassword;
                    }
                    else
                    {
                        return ResultCode.CommunicationError;
                    }
                }

                return ResultCode.Success;
            };

            return ConnectionWrapper(func, retry: true);
        }

        /// <summary>
        /// Read the Web Pages folder files.
        /// </summary>
        /// <param name="saveHTMLPath">HTML files path</param>
        /// <param name="progress">Delegate for passing progress information</param>
        /// <param name="targetDrive">Unused in FC6A Series.</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode UploadCustomHTML(string saveHTMLPath, Action<int, int> progress, int targetDrive)
        {
            Func<ResultCode> func = () =>
            {

                // Acquire PLCType in order to handle the FC6A brick specification, which has expansion parts behind them, and the FC6A book specification, which does not.
                PLCState plcstate;
                if (ResultCode.Success != this.PLCProtocol.ReadPLCOperatingStatus(out plcstate))
                {
                    return ResultCode.CommunicationError;
                }

                // Support is decided by the type the PLC reports.
                if (!IsPLCSupportsCustomHTML(plcstate.PLCType))
                {
                    return ResultCode.Unsupport;
                }

                ResultCode ret = ResultCode.Failure;
                // For FC6A brick and book standard types the files are listed first and passed to
                // ReadHTMLData; for other types ReadHTMLData is given no list.
                if (IsFC6ABrick(plcstate.PLCType) || IsFC6ABookStandard(plcstate.PLCType))
                {
                    List<FileFolderInfo> files;
                    // If listing fails, ret stays Failure and ends as CommunicationError.
                    if (ResultCode.Success == RecurGettingFileList("/", true, out files, targetDrive))
                    {
                        //  Maximum number of packet downloads per time. In the case of FC6A book specification, because the priority is to improve communication speed, the limit of the maximum number of packet downloads per time will be relaxed.
                        int iOneTimePacketLength = 128;
                        // The chunk size follows the configured this.PLCType, while the branch
                        // above follows the reported type. Only FC6A_D16 and FC6A_D32 get 1024.
                        if (IsFC6ABookStandard(this.PLCType))
                        {
                            iOneTimePacketLength = 1024;
                        }

                        ret = this.PLCProtocol.ReadHTMLData(saveHTMLPath, files, progress, targetDrive, iOneTimePacketLength);
                    }
                }
                else
                {
                    ret = this.PLCProtocol.ReadHTMLData(saveHTMLPath, progress, targetDrive);
                }

                if (ret != ResultCode.Success)
                {
                    if (ret == ResultCode.FileError)
                    {
                        return ResultCode.FileError;
                    }
                    else
                    {
                        return ResultCode.CommunicationError;
                    }
                }

                return ResultCode.Success;
            };

            return ConnectionWrapper(func);
        }

        /// <summary>
        /// Download the contents in the Web Pages folder.
        /// </summary>
        /// <param name="dlHTMLPath">HTML folder path</param>
        /// <param name="stopTimeout">Time in milliseconds before timeout when stop the PLC</param>
        /// <param name="progress">Delegate for passing progress information</param>
        /// <param name="targetDrive">Unused in FC6A Series.</param>
        /// <param name="isOnlineEdit">Downloads only the web page (false: stop PLC and download, true: download while activated)</param>
        /// <param name="filesNotCovered">The edit system file path to be applied by multiple member functions (online editing and complete web page editing)</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode DownloadCustomHTML(string dlHTMLPath, int stopTimeout, Action<int, int> progress, int targetDrive, bool isOnlineEdit = false, string[] filesNotCovered = null)
        {
            Func<ResultCode> func = () =>
            {

                // Specify the file root path if it is not null.
                if (filesNotCovered != null && this.PLCProtocol is FC6AProtocol)
                {
                    ((FC6AProtocol)this.PLCProtocol).WebPageEditorSystemFilesToEdit = filesNotCovered;
                }

                // Acquire PLCType in order to handle the FC6A brick specification, which has expansion parts behind them, and the FC6A book specification, which does not.
                PLCState plcstate;
                // The file list set above stays on the FC6A protocol object for later calls. Both
                // the reported type and the configured type must support custom HTML.
                if (ResultCode.Success != this.PLCProtocol.ReadPLCOperatingStatus(out plcstate))
                {
                    return ResultCode.CommunicationError;
                }

                if (!IsPLCSupportsCustomHTML(plcstate.PLCType))
                {
                    return ResultCode.Unsupport;
                }

                if (!IsPLCSupportsCustomHTML(this.PLCType))
                {
                    return ResultCode.Unsupport;
                }

                if (!isOnlineEdit)
                {
                    // StopPLC reuses the open connection. Any failure to stop is reported as
                    // CommunicationError.
                    if (ResultCode.Success != StopPLC(stopTimeout))
                    {
                        return ResultCode.CommunicationError;
                    }
                }

                // The last argument is true only for FC6A_D16 and FC6A_D32.
                var ret = this.PLCProtocol.WriteHTMLData(dlHTMLPath, progress, targetDrive, IsFC6ABookStandard(this.PLCType));

                if (ret != ResultCode.Success)
                {
                    if (ret == ResultCode.FileError)
                    {
                        return ResultCode.FileError;
                    }
                    else if (ret == ResultCode.Timeout)
                    {
                        return ResultCode.Timeout;
                    }
                    else if (ret == ResultCode.ReceivingNGReply)
                    {
                        return ResultCode.ReceivingNGReply;
                    }

                    return ResultCode.CommunicationError;
                }

                return ResultCode.Success;
            };

            return ConnectionWrapper(func);
        }

        /// <summary>
        /// Obtains the file/folder information described directly under the specified route.
        /// </summary>
        /// <param name="searchPath">Search path (All folders specify "/")</param>
        /// <param name="includeSubFolder">Whether to include subfolders</param>
        /// <param name="fileList">Obtained file information</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode GetFileList(string searchPath, bool includeSubFolder, out FileFolderInfo[] fileList)
        {
            ResultCode result;
            List<FileFolderInfo> tempFileList = null;
            fileList = null;

            Func<ResultCode> func = () =>
                {
                    ResultCode ret = CheckConnectionAccount(PLCConnectionAccount.ExecutionType.Read, this.PLCAccount, this.PLCType);
                    if (ResultCode.Success != ret)
                    {
                        return ret;
                    }

                    if (!IsSupportExternalMemoryAccess(this.PLCType))
                    {
                        return ResultCode.Unsupport;
                    }

                    // result is overwritten by the wrapper's own result after func returns.
                    result = RecurGettingFileList(searchPath, includeSubFolder, out tempFileList);

                    if (result != ResultCode.Success)
                    {
                        if (result == ResultCode.NoStorageNoPath)
                        {
                            return ResultCode.NoStorageNoPath;
                        }
                        else
                        {
                            return ResultCode.CommunicationError;
                        }
                    }

                    return ResultCode.Success;
                };

            result = ConnectionWrapper(func, isConnectedForceKeep: false);

            // Generate a list of file and folder information after sorting
            if (result == ResultCode.Success)
            {
                // tempFileList is filled inside func and converted only on Success, so fileList is
                // null on any failure.
                fileList = tempFileList.ToArray();
            }

            return result;
        }

        /// <summary>
        /// Obtains the file and folder information described directly under the specified route up to the specified hierarchy.
        /// </summary>
        /// <param name="searchPath">Search path (for all folders，"/")</param>
        /// <param name="includeSubFolderLevel">The number of levels included in the subfolder (0: only the search path specified, 1: up to the first level of the search path specified)</param>
        /// <param name="fileList">Obtained file and folder information</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode GetFileList(string searchPath, int includeSubFolderLevel, out FileFolderInfo[] fileList)
        {
            ResultCode result;
            List<FileFolderInfo> tempFileList = null;
            fileList = null;

            Func<ResultCode> func = () =>
            {
                ResultCode ret = CheckConnectionAccount(PLCConnectionAccount.ExecutionType.Read, this.PLCAccount, this.PLCType);
                if (ResultCode.Success != ret)
                {
                    return ret;
                }

                if (!IsSupportExternalMemoryAccess(this.PLCType))
                {
                    return ResultCode.Unsupport;
                }

                result = RecurGettingFileList(searchPath, includeSubFolderLevel, out tempFileList);

                if (result != ResultCode.Success)
                {
                    if (result == ResultCode.NoStorageNoPath)
                    {
                        return ResultCode.NoStorageNoPath;
                    }
                    else
                    {
                        return ResultCode.CommunicationError;
                    }
                }

                return ResultCode.Success;
            };

            result = ConnectionWrapper(func, isConnectedForceKeep: false);

            // Generate a list of file and folder information after sorting
            if (result == ResultCode.Success)
            {
                fileList = tempFileList.ToArray();
            }

            return result;
        }

        // Get file / folder information recursively (decide how many levels are retrieved)
        // false (do not include subfolders): Retrieve files / folders only from the specified route (if it is a file, get that file)
        // true (Include subfolder): Recursively search from the specified route until the end (If it is a file, get that file)
        private ResultCode RecurGettingFileList(string searchPath, bool includeSubFolder, out List<FileFolderInfo> fileList, int targetDrive = -1)
        {
            // Temporary file and folder list
            fileList = new List<FileFolderInfo>();

            // Get file / folder information directly under the search route
            FileFolderInfo[] tempFileList;
            // targetDrive -1 is what the file operations pass; UploadCustomHTML passes its own
            // drive.
            ResultCode ret = StorageProtocol.GetFolderAndFileList(searchPath, out tempFileList, targetDrive);

            if (ret != ResultCode.Success)
            {
                return ret;
            }

            for (int loop = 0; loop < tempFileList.Length; loop++)  // Limit of maximum number of acquisitions is not considered in this function
            {
                if (tempFileList[loop].Type == FileFolderType.Folder)
                {
                    // Skip "." and "..", because following them would make an infinite loop.
                    if (tempFileList[loop].Name.Equals(".") || tempFileList[loop].Name.Equals(".."))
                    {
                        // continue also keeps "." and ".." out of fileList, so callers never see
                        // them.
                        continue;
                    }

                    // If the operator said to include subfolders.
                    if (includeSubFolder)
                    {
                        // Recursively retrieve file information in this folder.
                        List<FileFolderInfo> subFileFolder;
                        // The join adds "/" only when needed: "/" and "a" give "/a", "/a" and "b"
                        // give "/a/b". An error in any subfolder aborts the whole listing.
                        ret = RecurGettingFileList(searchPath + (searchPath.EndsWith("/") ? "" : "/") + tempFileList[loop].Name, includeSubFolder, out subFileFolder, targetDrive);
                        if (ret != ResultCode.Success)
                        {
                            return ret;
                        }

                        // If there is a file in the folder, create with the information of that file.
                        // If there is no file, create with the information of that folder.
                        tempFileList[loop].FileList = subFileFolder.ToArray();
                    }
                }

                // Add file information
                fileList.Add(tempFileList[loop]);
            }

            return ResultCode.Success;
        }

        // Get file / folder information recursively (decide how many levels are retrieved)
        // Specify how many levels are retrieved
        // When the specified value is 0 In each level, the file and folder information directly under the specified route can be acquired.
        private ResultCode RecurGettingFileList(string searchPath, int includeSubFolderLevel, out List<FileFolderInfo> fileList, int targetDrive = -1)
        {
            // Get file / folder information directly under the search route
            ResultCode ret = RecurGettingFileList(searchPath, false, out fileList, targetDrive);

            if (ret != ResultCode.Success)
            {
                return ret;
            }

            // The first pass above lists only the direct entries, without "." and "..". Level 0
            // stops here. Level 1 adds each subfolder's direct entries as its FileList, level 2
            // one level more, and so on. A negative level never reaches 0, so it descends to the
            // bottom of the tree.
            if (includeSubFolderLevel == 0)
            {
                return ResultCode.Success;
            }

            // Search only files under the search route(only one level)
            for (int i = 0; i < fileList.Count; i++) // Limit of maximum number of acquisitions is not considered in this function
            {
                // Get subfolders only
                if (fileList[i].Type == FileFolderType.Folder && !fileList[i].Name.Equals(".") && !fileList[i].Name.Equals(".."))
                {
                    List<FileFolderInfo> subFolderFileList = new List<FileFolderInfo>();

                    // Retrieve folder entities up to the specified level
                    ret = RecurGettingFileList(searchPath + (searchPath.EndsWith("/") ? "" : "/") + fileList[i].Name, includeSubFolderLevel - 1, out subFolderFileList, targetDrive);
                    if (ret != ResultCode.Success)
                    {
                        return ret;
                    }

                    // Record the acquisition result
                    fileList[i].FileList = subFolderFileList.ToArray();
                }
            }

            return ResultCode.Success;
        }

        /// <summary>
        /// Downloads file.
        /// </summary>
        /// <param name="srcPath">Download source path (FileFullPath or DirectoryFullPath)</param>
        /// <param name="dstPath">Download destination path (DirectoryFullPathOfPLC)</param>
        /// <param name="progress">Delegate for passing progress information</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode DownloadFile(string srcPath, string dstPath, Action<int> progress = null)
        {
            ResultCode result;

            Func<ResultCode> func = () =>
            {
                ResultCode ret = CheckConnectionAccount(PLCConnectionAccount.ExecutionType.Write, this.PLCAccount, this.PLCType);
                if (ResultCode.Success != ret)
                {
                    return ret;
                }

                // Downloading needs the FC6A family range; FT1A types can list, upload, rename,
                // create, delete and format, but not download.
                if (!IsSupportExternalMemoryDownloadAccess(this.PLCType))
                {
                    return ResultCode.Unsupport;
                }

                //-----------------------------------
                // File or folder
                //-----------------------------------
                if (File.Exists(srcPath))
                {
                    // A source file goes directly into dstPath: dstPath "/d" and file "a.txt" give
                    // "/d/a.txt".
                    string newFilePath = (dstPath.EndsWith("/") ? dstPath : dstPath + "/") + Path.GetFileName(srcPath);

                    result = StorageProtocol.DownloadDataFile(srcPath, newFilePath, progress);

                    // Cancel delete processing (file)
                    if (result == ResultCode.Cancel)
                    {
                        // A cancelled transfer leaves a partial file, which is deleted here. The
                        // delete result is ignored, and Cancel is still returned.
                        StorageProtocol.DeleteDataFile(newFilePath, null);
                    }
                }
                else if (Directory.Exists(srcPath))
                {
                    // A source folder is recreated under dstPath with its own name, contents
                    // included.
                    result = RecurDownloadingFile(srcPath, dstPath, progress);
                }
                else
                {
                    return ResultCode.ArgumentError;
                }

                if (result != ResultCode.Success)
                {
                    if (result == ResultCode.FileError)
                    {
                        return ResultCode.FileError;
                    }
                    else if (result == ResultCode.NoStorageNoPath)
                    {
                        return ResultCode.NoStorageNoPath;
                    }
                    else if (result == ResultCode.WriteProtected)
                    {
                        return ResultCode.WriteProtected;
                    }
                    else if (result == ResultCode.Cancel)
                    {
                        return ResultCode.Cancel;
                    }
                    else
                    {
                        return ResultCode.CommunicationError;
                    }
                }

                return ResultCode.Success;
            };

            return ConnectionWrapper(func);
        }

        // Download recursively (files and folders in the specified folder)
        private ResultCode RecurDownloadingFile(string srcPath, string dstPath, Action<int> progress = null)
        {
            // Get the name of the source folder
            string folderName = Path.GetFileName(srcPath);

            // Create a folder with the source folder name at the root (newly create if it does not exist) (the original folder name does not change."There is no overwrite flag)
            ResultCode result = StorageProtocol.MakeFolder((dstPath.EndsWith("/") ? dstPath : dstPath + "/") + folderName);
            if (result != ResultCode.NoStorageNoPath && result != ResultCode.Success)  // Do not exist or do not stop because abnormal situation can be ignored
            {
                return result;
            }

            // Download files under folder (need to encode because of multilingual)
            foreach (var file in Directory.GetFiles(srcPath))
            {
                // Files are sent before subfolders. The first failure stops the rest, and only a
                // cancelled file is removed.
                string tempPath = (dstPath.EndsWith("/") ? dstPath : dstPath + "/") + folderName + "/" + Path.GetFileName(file);

                result = StorageProtocol.DownloadDataFile(file, tempPath, progress);

                if (result != ResultCode.Success)
                {
                    // Cancel delete processing (file)
                    if (result == ResultCode.Cancel)
                    {
                        StorageProtocol.DeleteDataFile(tempPath, null);
                    }
                    return result;
                }
            }

            // Download folders under folder
            foreach (var folder in Directory.GetDirectories(srcPath))
            {
                // Each subfolder recurses with dstPath/folderName as its parent, so the nesting
                // matches the source.
                result = RecurDownloadingFile(folder, (dstPath.EndsWith("/") ? dstPath : dstPath + "/") + folderName, progress);

                if (result != ResultCode.Success)
                {
                    return result;
                }
            }

            return ResultCode.Success;
        }

        /// <summary>
        /// Uploads file.
        /// </summary>
        /// <param name="type">Upload source type (file or folder)</param>
        /// <param name="srcPath">Upload source route (FileFullPath or DirectoryFullPathOfPLC)</param>
        /// <param name="dstPath">Upload destination path (DirectoryFullPath)</param>
        /// <param name="progress">Delegate for passing progress information</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode UploadFile(FileFolderType type, string srcPath, string dstPath, Action<int> progress = null)
        {
            ResultCode result;
            // Backslashes become "/" before func runs, so the EndsWith("/") joins below see one
            // kind of separator.
            dstPath = dstPath.Replace(@"\", "/");

            Func<ResultCode> func = () =>
            {
                ResultCode ret = CheckConnectionAccount(PLCConnectionAccount.ExecutionType.Read, this.PLCAccount, this.PLCType);
                if (ResultCode.Success != ret)
                {
                    return ret;
                }

                if (!IsSupportExternalMemoryAccess(this.PLCType))
                {
                    return ResultCode.Unsupport;
                }

                //-----------------------------------
                // Get path information
                //-----------------------------------
                string dir = Path.GetDirectoryName(srcPath);
                dir = dir.Equals(@"\") ? "" : dir;  // For root directories, clears "\" so that it is empty (String.Empty)
                string name = Path.GetFileName(srcPath);

                //-----------------------------------
                // Upload files or folders
                //-----------------------------------
                if (type == FileFolderType.File)
                {
                    //  Maximum number of packet downloads per time. In the case of FC6A book specification, because the priority is to improve communication speed, the limit of the maximum number of packet downloads per time will be relaxed.
                    int maxBytesPerDlUnit = 128;
                    // FC6A_D16 and FC6A_D32 send up to 1472 bytes per unit and allow the packet
                    // size to change; every other type uses 128.
                    bool isEnableDLPacketChange = false;
                    if (IsFC6ABookStandard(this.PLCType))
                    {
                        maxBytesPerDlUnit = 1472;
                        isEnableDLPacketChange = true;
                    }

                    // file 
                    result = StorageProtocol.UploadDataFile(srcPath, (dstPath.EndsWith("/") ? dstPath : dstPath + "/") + name, maxBytesPerDlUnit, isEnableDLPacketChange, progress);
                }
                else if (type == FileFolderType.Folder)
                {
                    // Folder
                    result = RecurUploadingFile(srcPath, dstPath, progress);
                }
                else
                {
                    // A type that is neither File nor Folder returns NoStorageNoPath.
                    return ResultCode.NoStorageNoPath;
                }

                if (result != ResultCode.Success)
                {
                    if (result == ResultCode.FileError)
                    {
                        return ResultCode.FileError;
                    }
                    else if (result == ResultCode.NoStorageNoPath)
                    {
                        return ResultCode.NoStorageNoPath;
                    }
                    else if (result == ResultCode.Cancel)
                    {
                        return ResultCode.Cancel;
                    }
                    else
                    {
                        return ResultCode.CommunicationError;
                    }
                }

                return ResultCode.Success;
            };

            return ConnectionWrapper(func);
        }

        // Upload folder recursively (do not create folders under the name of the destination folder)(since PC is "/" delimited)
        private ResultCode RecurUploadingFile(string srcPath, string dstPath, Action<int> progress = null)
        {
            // Because the path of PC and the path of PLC are independent, there is no absolute distinction between PC and PLC here.

            // Create a folder under the destination path with the shape of the source folder (create if it does not exist)
            string newDstPath = (dstPath.EndsWith("/") ? dstPath : dstPath + "/") + Path.GetFileName(srcPath);
            // The local folder is created before the PLC folder is listed, so it remains even when
            // the listing fails. An existing folder is left as it is.
            Directory.CreateDirectory(newDstPath);

            // Get file / folder information at source path
            FileFolderInfo[] fileFolderList;
            ResultCode ret = StorageProtocol.GetFolderAndFileList(srcPath, out fileFolderList);

            if (ret != ResultCode.Success)
            {
                return ret;
            }

            for (int i = 0; i < fileFolderList.Length; i++)
            {
                // Split file and folder processing
                // file
                if (fileFolderList[i].Type == FileFolderType.File)
                {
                    //  Maximum number of packet downloads per time. In the case of FC6A book specification, because the priority is to improve communication speed, the limit of the maximum number of packet downloads per time will be relaxed.
                    int maxBytesPerDlUnit = 128;
                    bool isEnableDLPacketChange = false;
                    if (IsFC6ABookStandard(this.PLCType))
                    {
                        maxBytesPerDlUnit = 1472;
                        isEnableDLPacketChange = true;
                    }

                    // Upload files under folder
                    ret = StorageProtocol.UploadDataFile((srcPath.EndsWith("/") ? srcPath : srcPath + "/") + fileFolderList[i].Name, (newDstPath.EndsWith("/") ? newDstPath : newDstPath + "/") + fileFolderList[i].Name, maxBytesPerDlUnit, isEnableDLPacketChange, progress);

                    if (ret != ResultCode.Success)
                    {
                        return ret;
                    }
                }
                // Do not upload "." or ".." folders under the folder
                else if (!fileFolderList[i].Name.Equals(".") && !fileFolderList[i].Name.Equals(".."))
                {
                    // Folder
                    ret = RecurUploadingFile((srcPath.EndsWith("/") ? srcPath : srcPath + "/") + fileFolderList[i].Name, newDstPath, progress);

                    if (ret != ResultCode.Success)
                    {
                        return ret;
                    }
                }
            }

            return ResultCode.Success;
        }

        /// <summary>
        /// Renames a file.
        /// </summary>
        /// <param name="beforePath">Before name change (file or folder path)</param>
        /// <param name="afterName">After name change (new file name or folder name)</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode RenameFile(string beforePath, string afterName)
        {
            ResultCode result;

            Func<ResultCode> func = () =>
            {
                ResultCode ret = CheckConnectionAccount(PLCConnectionAccount.ExecutionType.Write, this.PLCAccount, this.PLCType);
                if (ResultCode.Success != ret)
                {
                    return ret;
                }

                if (!IsSupportExternalMemoryAccess(this.PLCType))
                {
                    return ResultCode.Unsupport;
                }

                //-----------------------------------
                // Get file or folder list
                //-----------------------------------
                List<FileFolderInfo> fileList = null;
                // The listing is of the folder that holds beforePath. Any listing error, including
                // NoStorageNoPath, is reported as CommunicationError.
                result = RecurGettingFileList(Path.GetDirectoryName(beforePath), false, out fileList, -1);  // Excludes ".." ,"."

                if (result != ResultCode.Success)
                {
                    return ResultCode.CommunicationError;
                }

                foreach (var file in fileList)
                {
                    // The comparison ignores case, so renaming "a.txt" to "A.TXT" returns Exist:
                    // the file itself is in the list.
                    if (string.Compare(file.Name, afterName, true) == 0)    // Don't care case
                    {
                        // Cancel renaming if the destination is a file or folder with the same name
                        return ResultCode.Exist;
                    }
                }

                //-----------------------------------
                // rename
                //-----------------------------------
                result = StorageProtocol.RenameDataFileOrFolder(beforePath, afterName);

                if (result != ResultCode.Success)
                {
                    if (result == ResultCode.NoStorageNoPath)
                    {
                        return ResultCode.NoStorageNoPath;
                    }
                    else
                    {
                        return ResultCode.CommunicationError;
                    }
                }

                return ResultCode.Success;
            };

            return ConnectionWrapper(func);
        }

        /// <summary>
        /// To make folder.
        /// </summary>
        /// <param name="makeFolderPath">To make folder path (specify a new folder name)</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode MakeFolder(string makeFolderPath)
        {
            ResultCode result;

            Func<ResultCode> func = () =>
            {
                ResultCode ret = CheckConnectionAccount(PLCConnectionAccount.ExecutionType.Write, this.PLCAccount, this.PLCType);
                if (ResultCode.Success != ret)
                {
                    return ret;
                }

                if (!IsSupportExternalMemoryAccess(this.PLCType))
                {
                    return ResultCode.Unsupport;
                }

                //-----------------------------------
                // Get file or folder list
                //-----------------------------------
                List<FileFolderInfo> fileList = null;
                result = RecurGettingFileList(Path.GetDirectoryName(makeFolderPath), false, out fileList, -1);  // Excludes ".." ,"."

                if (result != ResultCode.Success)
                {
                    return ResultCode.CommunicationError;
                }

                // Same case-insensitive rule: "Data" is refused when "DATA" already exists.
                string makeFolderName = Path.GetFileName(makeFolderPath);
                foreach (var file in fileList)
                {
                    if (string.Compare(file.Name, makeFolderName, true) == 0)    // Don't care case
                    {
                        // Cancel the creation of a folder if the folder path (specified by the argument) has a file or folder with the same name
                        return ResultCode.Exist;
                    }
                }

                //-----------------------------------
                // During creation
                //-----------------------------------
                result = StorageProtocol.MakeFolder(makeFolderPath);

                if (result != ResultCode.Success)
                {
                    if (result == ResultCode.NoStorageNoPath)
                    {
                        return ResultCode.NoStorageNoPath;
                    }
                    else if (result == ResultCode.WriteProtected)
                    {
                        return ResultCode.WriteProtected;
                    }
                    else
                    {
                        return ResultCode.CommunicationError;
                    }
                }

                return ResultCode.Success;
            };

            return ConnectionWrapper(func);
        }

        /// <summary>
        /// Delete the file.
        /// </summary>
        /// <param name="type">Feletion target type (FileFolderInfo)</param>
        /// <param name="deletePath">path of deletion target</param>
        /// <param name="progress">Delegate for passing progress information</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode DeleteFile(FileFolderType type, string deletePath, Action progress = null)
        {
            ResultCode result;

            Func<ResultCode> func = () =>
            {
                ResultCode ret = CheckConnectionAccount(PLCConnectionAccount.ExecutionType.Write, this.PLCAccount, this.PLCType);
                if (ResultCode.Success != ret)
                {
                    return ret;
                }

                if (!IsSupportExternalMemoryAccess(this.PLCType))
                {
                    return ResultCode.Unsupport;
                }

                //-----------------------------------
                // Get file or folder path
                //-----------------------------------
                // Get path information
                string dir = Path.GetDirectoryName(deletePath);
                dir = dir.Equals(@"\") ? "" : dir;  // For root directories, clears "\" so that it is empty (String.Empty)
                string name = Path.GetFileName(deletePath);

                //-----------------------------------
                // Delete files or folders
                //-----------------------------------
                if (type == FileFolderType.File)
                {
                    // file
                    result = StorageProtocol.DeleteDataFile(deletePath, progress);
                }
                else if (type == FileFolderType.Folder)
                {
                    // Folder
                    result = RecurDeleteFile(deletePath, progress);
                }
                else
                {
                    return ResultCode.NoStorageNoPath;
                }

                if (result != ResultCode.Success)
                {
                    if (result == ResultCode.NoStorageNoPath)
                    {
                        return ResultCode.NoStorageNoPath;
                    }
                    else if (result == ResultCode.WriteProtected)
                    {
                        return ResultCode.WriteProtected;
                    }
                    else
                    {
                        return ResultCode.CommunicationError;
                    }
                }

                return ResultCode.Success;
            };

            return ConnectionWrapper(func);
        }

        // Delete folders and files recursively
        private ResultCode RecurDeleteFile(string deletePath, Action progress = null)
        {
            // Get file and folder lists
            FileFolderInfo[] fileFolderList;
            ResultCode ret = StorageProtocol.GetFolderAndFileList(deletePath, out fileFolderList);

            if (ret != ResultCode.Success)
            {
                return ret;
            }

            for (int i = 0; i < fileFolderList.Length; i++) // Maximum number of acquired sheets Do not impose restrictions in this feature
            {
                // Split file and folder processing
                if (fileFolderList[i].Type == FileFolderType.File)
                {
                    // Delete file
                    ret = StorageProtocol.DeleteDataFile((deletePath.EndsWith("/") ? deletePath : deletePath + "/") + fileFolderList[i].Name, progress);

                    if (ret != ResultCode.Success)
                    {
                        return ret;
                    }
                }
                else
                {
                    // Except for the acquisition results "." and "..", recursively delete folders under folders
                    if (!fileFolderList[i].Name.Equals(".") && !fileFolderList[i].Name.Equals(".."))
                    {
                        ret = RecurDeleteFile((deletePath.EndsWith("/") ? deletePath : deletePath + "/") + fileFolderList[i].Name, progress);

                        if (ret != ResultCode.Success)
                        {
                            return ret;
                        }
                    }
                }
            }

            // Delete folders
            ret = StorageProtocol.DeleteDataFile(deletePath, progress);

            // The folder itself is deleted, through DeleteDataFile, only after every entry below
            // it. A failure partway through leaves the entries already deleted gone.
            if (ret != ResultCode.Success)
            {
                return ret;
            }

            return ResultCode.Success;
        }

        /// <summary>
        /// Initializes the memory card.
        /// </summary>
        /// <param name="timeout">Time to wait for format completion in milliseconds</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode FormatStorage(int timeout)
        {
            ResultCode result;

            Func<ResultCode> func = () =>
            {
                ResultCode ret = CheckConnectionAccount(PLCConnectionAccount.ExecutionType.Write, this.PLCAccount, this.PLCType);
                if (ResultCode.Success != ret)
                {
                    return ret;
                }

                PLCState plcstate = default(PLCState);
                // The result of this read is not checked. plcstate.PLCType only chooses the status
                // register below: 8253 for FC6A types, 8195 for the others.
                this.PLCProtocol.ReadPLCOperatingStatus(out plcstate);

                // The support check uses the configured this.PLCType, not the type the PLC
                // reported.
                if (!IsSupportExternalMemoryAccess(this.PLCType))
                {
                    return ResultCode.Unsupport;
                }

                result = StorageProtocol.Format();
                if (result != ResultCode.Success)
                {
                    if (result == ResultCode.WriteProtected)
                    {
                        return ResultCode.WriteProtected;
                    }

                    return ResultCode.CommunicationError;
                }

                // Start timeout count
                Stopwatch sw = new Stopwatch();
                sw.Start();

                // Wait for processing to complete(wait until timeout even if error occurs)
                short sdState;
                // Polls with no pause between reads until the stopwatch passes timeout. The check
                // comes before the first read, so a timeout of 0 or less returns Timeout without
                // reading the status.
                do
                {
                    // Timeout
                    if (sw.ElapsedMilliseconds >= timeout)
                    {
                        return ResultCode.Timeout;
                    }

                    // Get status
                    byte[] state = new byte[2];
                    if (isFC6A(plcstate.PLCType))
                    {
                        result = this.PLCProtocol.ReadNBytes(OperandTypeReadWriteNBytes.DataRegisters, 8253, ref state);
                    }
                    else
                    {
                        result = this.PLCProtocol.ReadNBytes(OperandTypeReadWriteNBytes.DataRegisters, 8195, ref state);
                    }

                    if (result != ResultCode.Success)
                    {
                        return ResultCode.CommunicationError;
                    }

                    if (BitConverter.IsLittleEndian)
                    {
                        state = state.Reverse().ToArray();
                    }

                    sdState = BitConverter.ToInt16(state, 0);

                    // Format error check
                    if ((sdState & 0x41) >= 0x41)
                    {
                        // The mask 0x41 leaves 0x00, 0x01, 0x40 or 0x41, and only 0x41 (both bits
                        // set) passes ">= 0x41". The loop ends on 0x40: bit 6 set and bit 0 clear.
                        // 0x00 and 0x01 keep polling. Examples: sdState 0x00C1 gives FormatError,
                        // 0x0040 gives Success.
                        return ResultCode.FormatError;
                    }

                } while ((sdState & 0x41) != 0x40);

                return ResultCode.Success;
            };

            return ConnectionWrapper(func);
        }

        /// <summary>
        /// Update the firmware.
        /// </summary>
        /// <param name="dlFirmwarePath">File path to be downloaded (PLC type determined at the time of discovery)</param>
        /// <param name="cpuType">CPU type (because it is determined at the time of discovery, it is not verified here, but should be verified on the application side if necessary)</param>
        /// <param name="force">Forced update flag (true: high same version, false: high version only)</param>
        /// <param name="progress">Delegate for passing progress information</param>
        /// <param name="cpuModuleType">CPU module type (Search result, read-only)</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode DownloadFirmware(string dlFirmwarePath, CPUType cpuType, bool force, Action<int, int> progress = null, CpuModuleTypes cpuModuleType = CpuModuleTypes.Host)
        {
            Func<ResultCode> func = () =>
            {
                ResultCode ret = CheckConnectionAccount(PLCConnectionAccount.ExecutionType.Write, this.PLCAccount, this.PLCType);
                if (ResultCode.Success != ret)
                {
                    return ret;
                }

                // Only StopFailure is passed through; every other failure becomes
                // CommunicationError.
                ResultCode resultCode = this.PLCProtocol.WriteFirmware(dlFirmwarePath, this.PLCType, cpuType, force, this.Connection, progress, cpuModuleType);
                if (resultCode == ResultCode.StopFailure)
                {
                    return ResultCode.StopFailure;
                }
                else if (resultCode != ResultCode.Success)
                {
                    return ResultCode.CommunicationError;
                }

                return ResultCode.Success;
            };

            return ConnectionWrapper(func);
        }

        /// <summary>
        /// Download firmware for PIC.
        /// </summary>
        /// <param name="dlPICFirmwarePath">File path to be downloaded</param>
        /// <param name="progress">Delegate for passing progress information</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode DownloadPICFirmware(string dlPICFirmwarePath, Action<int> progress = null)
        {
            Func<ResultCode> func = () =>
            {
                // The PLC is stopped with a fixed 3000 ms timeout before the write. Any failure to
                // stop gives CommunicationError.
                if (StopPLC(3000) != ResultCode.Success)
                {
                    return ResultCode.CommunicationError;
                }

                return this.PLCProtocol.WritePICFirmware(dlPICFirmwarePath, progress) == ResultCode.Success
                    ? ResultCode.Success
                    : ResultCode.CommunicationError;
            };

            return ConnectionWrapper(func);
        }

        /// <summary>
        /// Get the PIC firmware version.
        /// </summary>
        /// <param name="version">Version number</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode GetPICFirmwareVersion(out int version)
        {
            ResultCode result;
            int tempVersion = 0;

            Func<ResultCode> func = () =>
            {
                byte[] tempGetVersion = new byte[2];

                result = this.PLCProtocol.ReadNBytes(OperandTypeReadWriteNBytes.DataRegisters, 8283, ref tempGetVersion);

                if (result != ResultCode.Success)
                {
                    return ResultCode.CommunicationError;
                }

                if (BitConverter.IsLittleEndian)
                {
                    tempGetVersion = tempGetVersion.Reverse().ToArray();
                }

                // Register 8283 is returned as a plain unsigned word. version stays 0 on failure.
                tempVersion = BitConverter.ToUInt16(tempGetVersion, 0);

                return ResultCode.Success;
            };

            result = ConnectionWrapper(func, retry: true);

            version = tempVersion;

            return result;
        }

        /// <summary>
        /// Get the version.
        /// </summary>
        /// <param name="version">Version (BCD representation)</param>
        /// <param name="revision">Revision</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode GetFirmwareVersion(out int version, out int revision)
        {
            ResultCode result;
            // temp is the raw word from ReadPLCSystemProgramVersion. version and revision stay 0
            // unless the read succeeds.
            int temp = version = revision = 0;

            Func<ResultCode> func = () =>
            {
                result = this.PLCProtocol.ReadPLCSystemProgramVersion(out temp);

                if (result != ResultCode.Success)
                {
                    return ResultCode.CommunicationError;
                }

                return ResultCode.Success;
            };

            result = ConnectionWrapper(func, retry: true);

            if (result == ResultCode.Success)
            {

                // version
                int intVer = temp & 0x0FFF;
                int.TryParse(intVer.ToString("X3"), out version);

                // revision
                revision = (temp & 0xF000) >> 12;
            }

            return result;
        }

        /// <summary>
        /// Get the scan time.
        /// </summary>
        /// <param name="current">Current value</param>
        /// <param name="max">Maximum value</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode GetScanTime(out int current, out int max)
        {
            ResultCode result;
            int tempCurrent = 0;
            int tempMax = 0;

            Func<ResultCode> func = () =>
                {
                    result = this.PLCProtocol.ReadScanTime(out tempCurrent, out tempMax);

                    if (result != ResultCode.Success)
                    {
                        return ResultCode.CommunicationError;
                    }

                    return ResultCode.Success;
                };

            result = ConnectionWrapper(func, retry: true);

            // Both outputs are set whatever the result; they are 0 unless the read filled them.
            current = tempCurrent;
            max = tempMax;

            return result;
        }

        /// <summary>
        /// Get the SD card state flag.
        /// </summary>
        /// <param name="exist">A flag for SD card insertion status</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode IsSDCard(out bool exist)
        {
            exist = false;
            ushort state = 0;

            Func<ResultCode> func = () =>
            {
                // Acquisition status
                byte[] tempGetState = new byte[2];
                if (ResultCode.Success != this.PLCProtocol.ReadNBytes(OperandTypeReadWriteNBytes.DataRegisters, 8031, ref tempGetState))
                {
                    return ResultCode.CommunicationError;
                }

                if (BitConverter.IsLittleEndian)
                {
                    tempGetState = tempGetState.Reverse().ToArray();
                }

                state = BitConverter.ToUInt16(tempGetState, 0);

                return ResultCode.Success;
            };

            ResultCode result = ConnectionWrapper(func, retry: true);

            if (result == ResultCode.Success)
            {
                // FC6A types test only bit 1, so 0x0006 counts as inserted. Other types need the
                // whole word to be 2 or 3, so 0x0006 does not count.
                if (isFC6A(this.PLCType))
                {
                    if ((state & 0x0002) == 0x0002)
                    {
                        exist = true; // PMCR File set
                        return result;
                    }
                }
                else
                {
                    // When the card is full, the bit of the SD card state flag may be in an unstable state.
                    // Treat as an inserted state to proceed with the process.
                    if (state == 0x0002 || state == 0x0003)
                    {
                        exist = true; // PMCR File set
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Obtains the date and time of the counter.
        /// </summary>
        /// <param name="calender">Calender</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode GetCalender(out DateTime calender)
        {
            DateTime tempdate = default(DateTime);
            calender = tempdate;

            Func<ResultCode> func = () =>
            {
                // Acquisition status
                byte[] tempGetState = new byte[14];
                // Seven 2-byte words from the clock. Each word is BCD, so printing it in hex gives
                // its decimal digits: 0x0017 prints "17". The fourth word (bytes 6 and 7) is left
                // out of the text.
                if (ResultCode.Success != this.PLCProtocol.ReadNBytes(OperandTypeReadWriteNBytes.Clock, 0, ref tempGetState))
                {
                    return ResultCode.CommunicationError;
                }

                string strdate;
                if (BitConverter.IsLittleEndian)
                {
                    // Reversing all 14 bytes makes each word readable on a little-endian host, but
                    // it also reverses the word order. The first word therefore ends up at offset
                    // 12 and the last at 0, and the offsets below allow for that.
                    tempGetState = tempGetState.Reverse().ToArray();
                    strdate = "20" + BitConverter.ToInt16(tempGetState, 12).ToString("X2") + @"/" + BitConverter.ToInt16(tempGetState, 10).ToString("X2") + @"/" + BitConverter.ToInt16(tempGetState, 8).ToString("X2") + " " + BitConverter.ToInt16(tempGetState, 4).ToString("X2") + ":" + BitConverter.ToInt16(tempGetState, 2).ToString("X2") + ":" + BitConverter.ToInt16(tempGetState, 0).ToString("X2");
                }
                else
                {
                    strdate = "20" + BitConverter.ToInt16(tempGetState, 0).ToString("X2") + @"/" + BitConverter.ToInt16(tempGetState, 2).ToString("X2") + @"/" + BitConverter.ToInt16(tempGetState, 4).ToString("X2") + " " + BitConverter.ToInt16(tempGetState, 8).ToString("X2") + ":" + BitConverter.ToInt16(tempGetState, 10).ToString("X2") + ":" + BitConverter.ToInt16(tempGetState, 12).ToString("X2");
                }

                // DateTime.TryParse reads the text with the current culture. Text it cannot read,
                // such as one made from a non-BCD word, gives CommunicationError, and calender
                // stays default.
                if (!DateTime.TryParse(strdate, out tempdate))
                {
                    return ResultCode.CommunicationError;
                }

                return ResultCode.Success;
            };

            ResultCode result = ConnectionWrapper(func, retry: true);

            if (result == ResultCode.Success)
            {
                calender = tempdate;
            }

            return result;
        }

        /// <summary>
        /// Get the CPU type.
        /// </summary>
        /// <param name="cpuType">CPU type</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode GetCPU(out CPUType cpuType)
        {
            CPUType tempType = CPUType.ETC;

            Func<ResultCode> func = () =>
            {
                // Acquisition status
                byte[] tempGetCPUType = new byte[2];
                if (ResultCode.Success != this.PLCProtocol.ReadNBytes(OperandTypeReadWriteNBytes.DataRegisters, 8004, ref tempGetCPUType))
                {
                    return ResultCode.CommunicationError;
                }

                if (BitConverter.IsLittleEndian)
                {
                    tempGetCPUType = tempGetCPUType.Reverse().ToArray();
                }

                // Only bit 15 of register 8004 is used: 0x8001 gives CPUType 1, 0x7FFF gives 0.
                tempType = (CPUType)((BitConverter.ToUInt16(tempGetCPUType, 0) >> 15).Equals(1) ? 1 : 0);
                return ResultCode.Success;
            };

            ResultCode result = ConnectionWrapper(func, retry: true);

            cpuType = tempType;

            return result;
        }

        /// <summary>
        /// Get the battery voltage.
        /// </summary>
        /// <param name="address">address</param>
        /// <param name="batteryVoltage">Acquired battery level</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode GetBatteryVoltage(int address, out ushort batteryVoltage)
        {
            byte[] temp = new byte[2] {0, 0};
            Func<ResultCode> func = () =>
            {
                // Acquisition status
                return ResultCode.Success == this.PLCProtocol.ReadNBytes(OperandTypeReadWriteNBytes.DataRegisters, address, ref temp)
                    ? ResultCode.Success : ResultCode.CommunicationError;
            };

            // batteryVoltage is set even when result is not Success. temp starts as two zero
            // bytes, so a read that never filled it gives 0.
            ResultCode result = ConnectionWrapper(func, retry: true);

            if (BitConverter.IsLittleEndian)
            {
                temp = temp.Reverse().ToArray();
            }

            batteryVoltage = BitConverter.ToUInt16(temp, 0);

            return result;
        }

        /// <summary>
        /// Acquires the information of the expansion module mounted on the option board, the expansion cassette, and the HMI module.
        /// </summary>
        /// <param name="info">Acquired module information</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode GetExpansionAndHMIModuleInformation(out ExpansionModuleInformation[] info)
        {
            info = null;

            // The slot count comes from the configured this.PLCType: 63 for FC6A_D16 and FC6A_D32,
            // 15 for the others.
            int maxSlotNo = GetMaxSlotNumber(this.PLCType);

            // One entry per slot, plus one more at index maxSlotNo that is read from register
            // 8120.
            ExpansionModuleInformation[] tempInfo = new ExpansionModuleInformation[maxSlotNo + 1];

            Func<ResultCode> func = () =>
            {
                byte[] tempGetExpansionModuleInfo;
                for (int i = 0; i < maxSlotNo; i++)
                {
                    tempGetExpansionModuleInfo = new byte[4];

                    // Each slot is 4 bytes, which is two registers, hence the step of 2: slot 0 is
                    // at 8470, slot 14 at 8498, and with 63 slots the last is at 8594.
                    if (ResultCode.Success != this.PLCProtocol.ReadNBytes(OperandTypeReadWriteNBytes.DataRegisters, (8470 + i * 2), ref tempGetExpansionModuleInfo))
                    {
                        return ResultCode.CommunicationError;
                    }

                    tempInfo[i].Deserialize(PLCType, tempGetExpansionModuleInfo, 0);
                }

                tempGetExpansionModuleInfo = new byte[4];

                if (ResultCode.Success != this.PLCProtocol.ReadNBytes(OperandTypeReadWriteNBytes.DataRegisters, 8120, ref tempGetExpansionModuleInfo))
                {
                    return ResultCode.CommunicationError;
                }

                tempInfo[maxSlotNo].Deserialize(PLCType, tempGetExpansionModuleInfo, 0);

                return ResultCode.Success;
            };

            ResultCode result = ConnectionWrapper(func, retry: true);

            if (result == ResultCode.Success)
            {
                info = tempInfo;
            }

            return result;
        }

        /// <summary>
        /// Acquires the information of the expansion module attached to the master / slave module that is determined when the I / O automatic recognition mode of the option board or expansion battery is all.
        /// </summary>
        /// <param name="info">Acquired module information</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode GetExpansionMasterSlaveModuleInformation(out ExpansionModuleMasterSlaveInformation[] info)
        {
            info = null;

            // 16 entries: index 0 is the master, and slaves follow from index 1.
            ExpansionModuleMasterSlaveInformation[] tempInfo = new ExpansionModuleMasterSlaveInformation[16];

            Func<ResultCode> func = () =>
            {
                // Information acquisition of master module
                byte[] tempGetExpansionMasterModuleInfo = new byte[4];
                if (ResultCode.Success != this.PLCProtocol.ReadNBytes(OperandTypeReadWriteNBytes.DataRegisters, 8596, ref tempGetExpansionMasterModuleInfo))
                {
                    return ResultCode.CommunicationError;
                }

                tempInfo[0].Deserialize(tempGetExpansionMasterModuleInfo, 0);

                if (tempInfo[0].ID != 0x002C)
                {
                    // If the module is not a communication module (ID value is not 002C), the number of recognized modules will be zero.
                    tempInfo[0].SlaveCnt = 0;
                }
                else
                {
                    // Information acquisition of slave module
                    byte[] tempGetExpansionSlaveModuleInfo = new byte[40];

                    if (ResultCode.Success != this.PLCProtocol.ReadNBytes(OperandTypeReadWriteNBytes.DataRegisters, 8598, ref tempGetExpansionSlaveModuleInfo))
                    {
                        return ResultCode.CommunicationError;
                    }

                    // The 40 bytes hold ten 4-byte slave records, slave i at byte i × 4. A
                    // SlaveCnt above 10 reads past the buffer, and the exception ends as
                    // OtherError.
                    for (int i = 0; i < tempInfo[0].SlaveCnt; i++)
                    {
                        tempInfo[i + 1].Deserialize(tempGetExpansionSlaveModuleInfo, (i * 4));
                    }
                }

                return ResultCode.Success;
            };

            ResultCode result = ConnectionWrapper(func, retry: true);

            if (result == ResultCode.Success)
            {
                info = tempInfo;
            }

            return result;
        }

        /// <summary>
        /// Obtains the information of the expansion module for Bluetooth installed on the option board.
        /// </summary>
        /// <param name="info">Acquired module information</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode GetExpansionModuleBluetoothInformation(out ExpansionModuleBluetoothInformation[] info)
        {
            info = null;

            ExpansionModuleBluetoothInformation[] tempInfo = new ExpansionModuleBluetoothInformation[3];

            Func<ResultCode> func = () =>
            {
                byte[] tempGetExpansionModuleBluetoothInfo = new byte[12];
                if (ResultCode.Success != this.PLCProtocol.ReadNBytes(OperandTypeReadWriteNBytes.DataRegisters, 8122, ref tempGetExpansionModuleBluetoothInfo))
                {
                    return ResultCode.CommunicationError;
                }

                // The 12 bytes from register 8122 are three 4-byte records.
                for (int i = 0; i < 3; i++)
                {
                    tempInfo[i].Deserialize(tempGetExpansionModuleBluetoothInfo, (i * 4));
                }

                return ResultCode.Success;
            };

            ResultCode result = ConnectionWrapper(func, retry: true);

            if (result == ResultCode.Success)
            {
                info = tempInfo;
            }

            return result;
        }

        /// <summary>
        /// Updates the firmware of the FC6A series expansion module and HMI module.
        /// </summary>
        /// <param name="dlFirmwarePath">File path to be downloaded</param>
        /// <param name="exModuleType">Expansion module type</param>
        /// <param name="slotNo">The slot number of the expansion module installed in the option board or expansion cassette (ignored when downloading the HMI module)</param>
        /// <param name="progress">Delegate for passing progress information</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode DownloadFirmwareExpansionModule(string dlFirmwarePath, ExpansionModuleType exModuleType, int slotNo, Action<int, int> progress = null)
        {
            Func<ResultCode> func = () =>
            {
                FC6AProtocol fc6aProtocol = this.PLCProtocol as FC6AProtocol;

                // Only FC6A protocols are accepted. Any write failure becomes CommunicationError.
                if (fc6aProtocol == null)
                {
                    return ResultCode.Unsupport;
                }

                if (fc6aProtocol.WriteFirmwareExpansionModule(dlFirmwarePath, this.PLCType, exModuleType, slotNo, progress) != ResultCode.Success)
                {
                    return ResultCode.CommunicationError;
                }

                return ResultCode.Success;
            };

            return ConnectionWrapper(func);
        }

        /// <summary>
        /// Forcibly cancels communication.
        /// </summary>
        public void Cancel()
        {
            // Only StorageProtocol sees this flag. ConnectionWrapper clears it when it opens a
            // connection, or on Bluetooth, so a Cancel made before an operation starts has no
            // effect on it. This throws if SetPLCSetting has not run.
            this.StorageProtocol.IsCancel = true;
        }

        /// <summary>
        /// Generic read method for Device Data.
        /// </summary>
        /// <param name="type">Device Type</param>
        /// <param name="address">The count for address of data to read</param>
        /// <param name="count">The count of the data to read</param>
        /// <param name="data">Data</param>
        /// <returns>Response to the command</returns>
        public ResultCode ReadDeviceData(OperandTypeReadWriteNBytes type, int address, int count, out byte[] data)
        {
            // On failure data is an empty array, not null.
            data = new byte[0];

            byte[] tempData = new byte[count];

            // maxNum caps one block request at 200 bytes, which for bit devices is 1600 bits.
            int maxNum = 200;
            int bitCountInOneByte = 8;

            Func<ResultCode> readData = () =>
            {

                ResultCode ret = CheckConnectionAccount(PLCConnectionAccount.ExecutionType.Read, this.PLCAccount, this.PLCType);
                if (ResultCode.Success != ret)
                {
                    return ret;
                }

                if (IsBitDevice(type))
                {
                    List<byte> results = new List<byte>();
                    bool bitData = false;
                    int devAddress = address;
                    while (count > 0)
                    {
                        // remainer is the number of whole bytes still left. 20 bits give 2 bytes,
                        // so 16 bits come by block read and the last 4 come one at a time through
                        // Read1Bit.
                        int remainer = count / bitCountInOneByte;
                        if (remainer > 0)
                        {
                            byte[] buffer = new byte[remainer > maxNum ? maxNum : remainer];
                            if (ResultCode.Success != this.PLCProtocol.ReadNBytes(type, devAddress, ref buffer))
                            {
                                return ResultCode.CommunicationError;
                            }

                            // Bitwise processing
                            for (int tempLoop = 0; tempLoop < buffer.Length; tempLoop++)
                            {
                                byte curByte = buffer[tempLoop];
                                for (int loop = 0; loop < bitCountInOneByte; loop++)
                                {
                                    // Bit 0 of each received byte belongs to the lowest address of
                                    // that byte.
                                    byte val = (byte)(1 << loop);
                                    bitData = ((curByte & val) > 0);
                                    devAddress++;
                                    count--;
                                    results.Add((byte)(bitData ? 1 : 0));
                                    // For octal-style operands, any address whose last decimal
                                    // digit is 8 or 9 is skipped: 10 bits from address 0 cover 0
                                    // to 7, 10 and 11. The next block read starts at the address
                                    // reached this way.
                                    if (ShouldBeInTalviniaOctalFormat(type))
                                    {
                                        while (!IsInTalviniaOctalFormat(devAddress))
                                        {
                                            devAddress++;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (ResultCode.Success != this.PLCProtocol.Read1Bit(get1BitType(type), devAddress, ref bitData))
                            {
                                return ResultCode.CommunicationError;
                            }

                            devAddress++;
                            count--;
                            results.Add((byte)(bitData ? 1 : 0));
                            if (ShouldBeInTalviniaOctalFormat(type))
                            {
                                while (!IsInTalviniaOctalFormat(devAddress))
                                {
                                    devAddress++;
                                }
                            }
                        }
                    }

                    // Bit devices return one byte per bit, each 0 or 1, so data.Length equals the
                    // requested count.
                    tempData = results.ToArray();
                }
                else
                {
                    // Word devices: count is in bytes and address in 2-byte words, so address
                    // advances by half the chunk. A count of 450 reads 200, 200 and 50 bytes at
                    // address, address + 100 and address + 200.
                    while (count > 0)
                    {
                        byte[] buffer = new byte[count > maxNum ? maxNum : count];
                        if (ResultCode.Success != this.PLCProtocol.ReadNBytes(type, address, ref buffer))
                        {
                            return ResultCode.CommunicationError;
                        }

                        // The copy goes after the bytes already read, at tempData.Length - count.
                        Array.Copy(buffer, 0, tempData, tempData.Length - count, buffer.Length);
                        address += buffer.Length / 2;
                        count -= buffer.Length;
                    }
                }

                return ResultCode.Success;
            };

            ResultCode result = ConnectionWrapper(readData, retry: true);
            if (result == ResultCode.Success)
            {
                data = tempData;
            }

            return result;
        }

        /// <summary>
        /// Generic write method for Device Data.
        /// </summary>
        /// <param name="type">Device Type</param>
        /// <param name="address">Address to write</param>
        /// <param name="data">Data to write</param>
        /// <returns>Response to the command</returns>
        public ResultCode WriteDeviceData(OperandTypeReadWriteNBytes type, int address, byte[] data)
        {
            int maxNum = 200;
            // data is read before the wrapper and outside its catch. For bit devices it holds one
            // byte per bit; otherwise it holds the raw bytes to write.
            int count = data.Length;
            int bitCountInOneByte = 8;

            Func<ResultCode> writeData = () =>
            {
                ResultCode ret = CheckConnectionAccount(PLCConnectionAccount.ExecutionType.Write, this.PLCAccount, this.PLCType);
                if (ResultCode.Success != ret)
                {
                    return ret;
                }

                if (IsBitDevice(type))
                {
                    int devAddress = address;
                    while (count > 0)
                    {
                        int remainer = count / bitCountInOneByte;
                        if (remainer > 0)
                        {
                            byte[] buffer = new byte[remainer > maxNum ? maxNum : remainer];
                            // tempAddress keeps this block's start address. devAddress moves on
                            // past it, skipping 8 and 9 endings for octal-style operands, and
                            // becomes the start of the next block.
                            int tempAddress = devAddress;

                            // Pack bits
                            for (int tempLoop = 0; tempLoop < buffer.Length; tempLoop++)
                            {
                                byte curByte = 0;
                                for (int loop = 0; loop < bitCountInOneByte; loop++)
                                {
                                    // Each element is shifted into place without masking, so an
                                    // element other than 0 or 1 sets extra bits: a 3 at bit 0 also
                                    // sets bit 1.
                                    curByte |= (byte)(data[data.Length - count] << loop);
                                    devAddress++;
                                    count--;

                                    if (ShouldBeInTalviniaOctalFormat(type))
                                    {
                                        while (!IsInTalviniaOctalFormat(devAddress))
                                        {
                                            devAddress++;
                                        }
                                    }
                                }

                                buffer[tempLoop] = curByte;
                            }

                            if (ResultCode.Success != this.PLCProtocol.WriteNBytes(type, tempAddress, buffer))
                            {
                                return ResultCode.CommunicationError;
                            }
                        }
                        else
                        {
                            // A single bit is written as on only when its element is exactly 1.
                            if (ResultCode.Success != this.PLCProtocol.Write1Bit(get1BitType(type), devAddress, (data[data.Length - count] == 1)))
                            {
                                return ResultCode.CommunicationError;
                            }

                            devAddress++;
                            count--;

                            if (ShouldBeInTalviniaOctalFormat(type))
                            {
                                while (!IsInTalviniaOctalFormat(devAddress))
                                {
                                    devAddress++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    while (count > 0)
                    {
                        byte[] buffer = new byte[count > maxNum ? maxNum : count];

                        Array.Copy(data, data.Length - count, buffer, 0, buffer.Length);

                        if (ResultCode.Success != this.PLCProtocol.WriteNBytes(type, address, buffer))
                        {
                            return ResultCode.CommunicationError;
                        }

                        // Same address and count arithmetic as ReadDeviceData: a 200-byte chunk
                        // advances address by 100 words.
                        address += buffer.Length / 2;
                        count -= buffer.Length;
                    }
                }

                return ResultCode.Success;
            };

            return ConnectionWrapper(writeData, retry: true);
        }

        /// <summary>
        /// Get the PLC type of the user program (.zld file).
        /// </summary>
        /// <param name="zldFilePath">Download source zld file path</param>
        /// <param name="plcType">PLC type</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode GetPLCType(string zldFilePath, out PLCType plcType)
        {
            // plcType stays FC4A_C10 on every failure return, so check the result before using it.
            plcType = PLCType.FC4A_C10;

            try
            {
                FileInfo loFileInfo = new FileInfo(zldFilePath);
                if (!loFileInfo.Exists)
                {
                    return ResultCode.ArgumentError;
                }

                // A file shorter than the offsets read below throws, and the catch turns that into
                // FileError.
                byte[] data = new byte[loFileInfo.Length];
                using (FileStream fs = new FileStream(zldFilePath, FileMode.Open, FileAccess.Read))
                using (BinaryReader br = new BinaryReader(fs))
                {
                    br.Read(data, 0, data.Length);
                }

                // Offset 2 holds the format version in every layout. The code-only MakeZLDFile
                // writes 1 and the code-and-comment MakeZLDFile writes 2; 3 is only read. Other
                // values give FileError.
                ushort tempVersion = BitConverter.ToUInt16(data, 2);

                if (tempVersion == 1)
                {
                    // 整合性チェック
                    if (BitConverter.ToUInt16(data, 0) != CalcCRC(data, 2))
                    {
                        return ResultCode.FileError;
                    }

                    // An unknown type code maps to (PLCType)0 and still returns Success.
                    plcType = ConvertPLCTypeZLDToPLC(BitConverter.ToUInt16(data, 4));
                }
                else if (tempVersion == 2)
                {
                    byte[] tempData = new byte[84];
                    Array.Copy(data, 8, tempData, 0, 84);

                    // 整合性チェック
                    if (BitConverter.ToUInt16(data, 4) != CalcCRC(tempData))
                    {
                        return ResultCode.FileError;
                    }

                    plcType = ConvertPLCTypeZLDToPLC(BitConverter.ToUInt16(data, 8));
                }
                else if (tempVersion == 3)
                {
                    ushort tempPartsCount = BitConverter.ToUInt16(data, 14);
                    ushort tempCrc = BitConverter.ToUInt16(data, 4);

                    // Example: with 2 parts, the header checked from offset 8 is 12 + 2 × 24 = 60
                    // bytes.
                    int tempHeaderSize = 12 + (tempPartsCount * 24);
                    byte[] tempHeader = new byte[tempHeaderSize];
                    Array.Copy(data, 8, tempHeader, 0, tempHeaderSize);

                    // 整合性チェック
                    if (tempCrc != CalcCRC(tempHeader))
                    {
                        return ResultCode.FileError;
                    }

                    plcType = ConvertPLCTypeZLDToPLC(BitConverter.ToUInt16(data, 8));
                }
                else
                {
                    return ResultCode.FileError;
                }
            }
            catch
            {
                return ResultCode.FileError;
            }

            return ResultCode.Success;
        }

        /// <summary>
        /// All data clearings.
        /// </summary>
        /// <returns>Processing result</returns>
        public ResultCode ClearDataAll()
        {
            ResultCode result;

            Func<ResultCode> func = () =>
            {
                result = this.PLCProtocol.ClearData(PLCProtocol.DataTypeClearData.All);

                if (result != ResultCode.Success)
                {
                    return ResultCode.CommunicationError;
                }

                return ResultCode.Success;
            };

            result = ConnectionWrapper(func, retry: true);

            return result;
        }

        /// <summary>
        /// Self-diagnosis error, user error clearing.
        /// </summary>
        /// <returns>Processing result</returns>
        public ResultCode ClearError()
        {
            ResultCode result;

            Func<ResultCode> func = () =>
            {
                result = this.PLCProtocol.ClearData(PLCProtocol.DataTypeClearData.Error);

                if (result != ResultCode.Success)
                {
                    return ResultCode.CommunicationError;
                }

                return ResultCode.Success;
            };

            result = ConnectionWrapper(func, retry: true);

            return result;
        }

        /// <summary>
        /// Data clear with timer or counter.
        /// </summary>
        /// <returns>Processing result</returns>
        public ResultCode ClearTimerCounter()
        {
            ResultCode result;

            Func<ResultCode> func = () =>
            {
                result = this.PLCProtocol.ClearData(PLCProtocol.DataTypeClearData.Timer);

                if (result != ResultCode.Success)
                {
                    return ResultCode.CommunicationError;
                }

                // Timers are cleared before counters. With retry on, a counter failure repeats
                // both.
                result = this.PLCProtocol.ClearData(PLCProtocol.DataTypeClearData.Counter);

                if (result != ResultCode.Success)
                {
                    return ResultCode.CommunicationError;
                }

                return ResultCode.Success;
            };

            result = ConnectionWrapper(func, retry: true);

            return result;
        }


        /// <summary>
        /// Number in talvinia/octal format
        /// </summary>
        /// <param name="number">Target value</param>
        /// <returns>true: in talvinia/octal format, false: otherwise</returns>
        public bool IsInTalviniaOctalFormat(int number)
        {
            // Only the last decimal digit matters: 17 is accepted, 18 is not, and 120 is.
            return ((number % 10) < 8);
        }

        /// <summary>
        /// Verifies whether a given operand should be specified in talvinia/octal format for communications or not.
        /// </summary>
        /// <param name="operandType">Target operand type</param>
        /// <returns>true: should specify in talvinia/octal format, false: otherwise</returns>
        public bool ShouldBeInTalviniaOctalFormat(OperandTypeReadWriteNBytes operandType)
        {
            bool shouldBeInTalviniaOctalFormat = false;

            // ShiftRegister is a bit device but not octal-style. AnalogInputs is octal-style but
            // not a bit device, and this flag is only consulted in the bit-device paths.
            switch (operandType)
            {
                case OperandTypeReadWriteNBytes.Inputs:
                case OperandTypeReadWriteNBytes.Outputs:
                case OperandTypeReadWriteNBytes.InternalRelay:
                case OperandTypeReadWriteNBytes.AnalogInputs:
                case OperandTypeReadWriteNBytes.InputsFC6ABook:
                case OperandTypeReadWriteNBytes.OutputsFC6ABook:
                    shouldBeInTalviniaOctalFormat = true;
                    break;
                default:
                    shouldBeInTalviniaOctalFormat = false;
                    break;
            }

            return shouldBeInTalviniaOctalFormat;
        }

        /// <summary>
        /// Set confirm flag for changed timer or counter preset values.
        /// </summary>
        /// <returns>Processing result</returns>
        public ResultCode ConfirmChangedTimerOrCounterPresetValues()
        {
            ResultCode result;

            Func<ResultCode> func = () =>
            {
                result = this.PLCProtocol.ConfirmChangedTimerOrCounterPresetValues();

                if (result != ResultCode.Success)
                {
                    return ResultCode.CommunicationError;
                }

                return ResultCode.Success;
            };

            result = ConnectionWrapper(func, retry: true);

            return result;
        }


        /// <summary>
        /// Get Max Slot Number
        /// </summary>
        public int GetMaxSlotNumber(PLCType plcType)
        {
            // 63 only for FC6A_D16 and FC6A_D32.
            if (IsFC6ABookStandard(plcType))
            {
                return 63;
            }
            else
            {
                return 15;
            }
        }

        /// <summary>
        /// Gets the PLC type set by the communication library.
        /// </summary>
        /// <returns>PLC type</returns>
        public PLCType GetCommunicatePLCType()
        {
            return this.PLCType;
        }

        // Extraction process
        private ResultCode PullZLDFile(string zldPath, string codPath, string cmtPath)
        {
            try
            {
                // Any exception in here becomes FileError through the catch. This includes an
                // offset or size beyond the end of a truncated file.
                FileInfo loFileInfo = new FileInfo(zldPath);
                if (!loFileInfo.Exists)
                {
                    return ResultCode.ArgumentError;
                }

                byte[] data = new byte[loFileInfo.Length];
                using (FileStream fs = new FileStream(zldPath, FileMode.Open, FileAccess.Read))
                using (BinaryReader br = new BinaryReader(fs))
                {
                    br.Read(data, 0, data.Length);
                }

                // Only versions 3 and 2 carry a comment part. Version 1 files go through the
                // two-argument overload, and any other value is FileError.
                ushort tempVersion = BitConverter.ToUInt16(data, 2);

                if (tempVersion == 3)
                {
                    ushort tempPartsCount = BitConverter.ToUInt16(data, 14);
                    ushort tempCrc = BitConverter.ToUInt16(data, 4);
                    // The header is 12 fixed bytes plus 24 per part: a parts count of 2 gives 12 +
                    // 48 = 60 bytes, checked from offset 8. A count that runs past the end of the
                    // file makes Array.Copy throw, and the catch turns that into FileError.
                    int tempHeaderSize = 12 + (tempPartsCount * 24);
                    byte[] tempHeader = new byte[tempHeaderSize];
                    Array.Copy(data, 8, tempHeader, 0, tempHeaderSize);

                    // Check data integrity
                    if (tempCrc != CalcCRC(tempHeader))
                    {
                        return ResultCode.FileError;
                    }

                    // Does it match the model number of the PLC you are connected to?
                    if (BitConverter.ToInt16(data, 8) != ConvertPLCTypePLCToZLD(PLCType))
                    {
                        // If the PLC to be downloaded and the connected PLC do not match
                        return ResultCode.FileError;
                    }

                    // For version 3, the code offset and size are read from 24 and 28 and the
                    // comment offset and size from 48 and 52. These are the places MakeZLDFile
                    // writes them; unlike version 2, the start positions come from the file rather
                    // than being fixed.
                    int codeOffset = BitConverter.ToInt32(data, 24);
                    byte[] codeData = new byte[BitConverter.ToInt32(data, 28)];
                    Array.Copy(data, codeOffset, codeData, 0, codeData.Length);

                    // Check data integrity
                    if (BitConverter.ToUInt16(data, 32) != CalcCRC(codeData))
                    {
                        return ResultCode.FileError;
                    }

                    // Writing a program file
                    using (FileStream fs = new FileStream(codPath, FileMode.Create))
                    using (BinaryWriter bw = new BinaryWriter(fs))
                    {
                        bw.Write(codeData, 0, codeData.Length);
                    }

                    // The .cod is already on disk when the comment CRC is checked below. A bad
                    // comment therefore still leaves it there; DownloadProgram deletes it in its
                    // finally block unless DebugMode is set.
                    int commentOffset = BitConverter.ToInt32(data, 48);
                    byte[] commentData = new byte[BitConverter.ToInt32(data, 52)];
                    Array.Copy(data, commentOffset, commentData, 0, commentData.Length);

                    // Check data integrity
                    if (BitConverter.ToUInt16(data, 56) != CalcCRC(commentData))
                    {
                        return ResultCode.FileError;
                    }

                    // Create a comment file
                    using (FileStream fs = new FileStream(cmtPath, FileMode.Create))
                    using (BinaryWriter bw = new BinaryWriter(fs))
                    {
                        bw.Write(commentData, 0, commentData.Length);
                    }
                }
                else if (tempVersion == 2)
                {
                    ushort tempCrc = BitConverter.ToUInt16(data, 4);
                    byte[] tempHeader = new byte[84];
                    Array.Copy(data, 8, tempHeader, 0, 84);

                    // Check data integrity
                    if (tempCrc != CalcCRC(tempHeader))
                    {
                        return ResultCode.FileError;
                    }

                    // Does it match the model number of the PLC you are connected to?
                    if (BitConverter.ToInt16(data, 8) != ConvertPLCTypePLCToZLD(PLCType))
                    {
                        // If the PLC to be downloaded and the connected PLC do not match
                        return ResultCode.FileError;
                    }

                    byte[] codeData = new byte[BitConverter.ToInt32(data, 28)];
                    // In version 2 the code always starts at offset 96 and the comment directly
                    // after it, which is where MakeZLDFile puts them.
                    Array.Copy(data, 96, codeData, 0, codeData.Length);

                    // Check data integrity
                    if (BitConverter.ToUInt16(data, 32) != CalcCRC(codeData))
                    {
                        return ResultCode.FileError;
                    }

                    // Writing a program file
                    using (FileStream fs = new FileStream(codPath, FileMode.Create))
                    using (BinaryWriter bw = new BinaryWriter(fs))
                    {
                        bw.Write(codeData, 0, codeData.Length);
                    }

                    byte[] commentData = new byte[BitConverter.ToInt32(data, 52)];
                    Array.Copy(data, 96 + codeData.Length, commentData, 0, commentData.Length);

                    // Check data integrity
                    if (BitConverter.ToUInt16(data, 56) != CalcCRC(commentData))
                    {
                        return ResultCode.FileError;
                    }

                    // Create a comment file
                    using (FileStream fs = new FileStream(cmtPath, FileMode.Create))
                    using (BinaryWriter bw = new BinaryWriter(fs))
                    {
                        bw.Write(commentData, 0, commentData.Length);
                    }
                }
                else
                {
                    return ResultCode.FileError;
                }
            }
            catch
            {
                return ResultCode.FileError;
            }

            return ResultCode.Success;
        }

        // Extraction process
        private ResultCode PullZLDFile(string zldPath, string codPath)
        {
            try
            {
                FileInfo loFileInfo = new FileInfo(zldPath);
                if (!loFileInfo.Exists)
                {
                    return ResultCode.ArgumentError;
                }

                byte[] data = new byte[loFileInfo.Length];
                using (FileStream fs = new FileStream(zldPath, FileMode.Open, FileAccess.Read))
                using (BinaryReader br = new BinaryReader(fs))
                {
                    br.Read(data, 0, data.Length);
                }

                // Version check
                if (BitConverter.ToUInt16(data, 2) != 1)
                {
                    return ResultCode.FileError;
                }

                // 整合性チェック
                if (BitConverter.ToUInt16(data, 0) != CalcCRC(data, 2))
                {
                    return ResultCode.FileError;
                }

                // Does it match the model number of the PLC you are connected to?
                if (BitConverter.ToInt16(data, 4) != ConvertPLCTypePLCToZLD(PLCType))
                {
                    // If the PLC to be downloaded and the connected PLC do not match
                    return ResultCode.FileError;
                }

                // Does it contain a comment file?
                if ("ZLD" == BitConverter.ToString(data, 16))
                {
                    return ResultCode.FileError;
                }

                byte[] codeData = new byte[BitConverter.ToInt32(data, 12)];
                // Version 1 code starts right after the 32-byte head (2-byte CRC plus 30-byte
                // header), and its length is the size field at offset 12.
                Array.Copy(data, 32, codeData, 0, codeData.Length);

                // Writing a program file
                using (FileStream fs = new FileStream(codPath, FileMode.Create))
                using (BinaryWriter bw = new BinaryWriter(fs))
                {
                    bw.Write(codeData, 0, codeData.Length);
                }
            }
            catch
            {
                return ResultCode.FileError;
            }

            return ResultCode.Success;
        }

        // PLCType-Converts ZLDType
        private ushort ConvertPLCTypePLCToZLD(PLCType plcType)
        {
            // These numbers are the type codes stored in .zld files and must match
            // ConvertPLCTypeZLDToPLC. Types with no code get 0.
            ushort retType;

            switch (plcType)
            {
                case PLCType.FC4A_C10:
                    retType = 2;
                    break;
                case PLCType.FC4A_C16:
                    retType = 3;
                    break;
                case PLCType.FC4A_C24:
                    retType = 4;
                    break;
                case PLCType.FC4A_D20:
                    retType = 5;
                    break;
                case PLCType.FC4A_D20R:
                    retType = 6;
                    break;
                case PLCType.FC4A_D40:
                    retType = 7;
                    break;
                case PLCType.FC5A_C10:
                    retType = 8;
                    break;
                case PLCType.FC5A_C16:
                    retType = 9;
                    break;
                case PLCType.FC5A_C24:
                    retType = 10;
                    break;
                case PLCType.FC5A_D16R:
                    retType = 11;
                    break;
                case PLCType.FC5A_D32:
                    retType = 12;
                    break;
                case PLCType.FC5A_D12:
                    retType = 13;
                    break;
                case PLCType.FT1A_12:
                    retType = 14;
                    break;
                case PLCType.FT1A_24:
                    retType = 15;
                    break;
                case PLCType.FT1A_40:
                    retType = 16;
                    break;
                case PLCType.FT1A_48:
                    retType = 17;
                    break;
                case PLCType.FC6A_C16E:
                    retType = 18;
                    break;
                case PLCType.FC6A_C24E:
                    retType = 19;
                    break;
                case PLCType.FC6A_C40E:
                    retType = 20;
                    break;
                case PLCType.FC6B_C16:
                    retType = 21;
                    break;
                case PLCType.FC6B_C24:
                    retType = 22;
                    break;
                case PLCType.FC6B_C40:
                    retType = 23;
                    break;
                case PLCType.FC6A_C40EJ:
                    retType = 24;
                    break;
                case PLCType.FC6A_D16:
                    retType = 25;
                    break;
                case PLCType.FC6A_D32:
                    retType = 26;
                    break;
                case PLCType.FC6B_D16:
                    retType = 27;
                    break;
                case PLCType.FC6B_D32:
                    retType = 28;
                    break;
                default:
                    retType = 0;
                    break;
            }

            return retType;
        }

        // ZLDType-Converts Plctype
        private PLCType ConvertPLCTypeZLDToPLC(ushort plcType)
        {
            PLCType retType;

            // Reverse of ConvertPLCTypePLCToZLD. Unknown codes give (PLCType)0.
            switch (plcType)
            {
                case 2:
                    retType = PLCType.FC4A_C10;
                    break;
                case 3:
                    retType = PLCType.FC4A_C16;
                    break;
                case 4:
                    retType = PLCType.FC4A_C24;
                    break;
                case 5:
                    retType = PLCType.FC4A_D20;
                    break;
                case 6:
                    retType = PLCType.FC4A_D20R;
                    break;
                case 7:
                    retType = PLCType.FC4A_D40;
                    break;
                case 8:
                    retType = PLCType.FC5A_C10;
                    break;
                case 9:
                    retType = PLCType.FC5A_C16;
                    break;
                case 10:
                    retType = PLCType.FC5A_C24;
                    break;
                case 11:
                    retType = PLCType.FC5A_D16R;
                    break;
                case 12:
                    retType = PLCType.FC5A_D32;
                    break;
                case 13:
                    retType = PLCType.FC5A_D12;
                    break;
                case 14:
                    retType = PLCType.FT1A_12;
                    break;
                case 15:
                    retType = PLCType.FT1A_24;
                    break;
                case 16:
                    retType = PLCType.FT1A_40;
                    break;
                case 17:
                    retType = PLCType.FT1A_48;
                    break;
                case 18:
                    retType = PLCType.FC6A_C16E;
                    break;
                case 19:
                    retType = PLCType.FC6A_C24E;
                    break;
                case 20:
                    retType = PLCType.FC6A_C40E;
                    break;
                case 21:
                    retType = PLCType.FC6B_C16;
                    break;
                case 22:
                    retType = PLCType.FC6B_C24;
                    break;
                case 23:
                    retType = PLCType.FC6B_C40;
                    break;
                case 24:
                    retType = PLCType.FC6A_C40EJ;
                    break;
                case 25:
                    retType = PLCType.FC6A_D16;
                    break;
                case 26:
                    retType = PLCType.FC6A_D32;
                    break;
                case 27:
                    retType = PLCType.FC6B_D16;
                    break;
                case 28:
                    retType = PLCType.FC6B_D32;
                    break;
                default:
                    return (PLCType)0;
            }

            return retType;
        }

        // zld creation process
        private ResultCode MakeZLDFile(string zldPath, string codPath, string cmtPath)
        {
            try
            {
                FileInfo codFileInfo = new FileInfo(codPath);
                if (!codFileInfo.Exists)
                {
                    return ResultCode.ArgumentError;
                }

                FileInfo cmtFileInfo = new FileInfo(cmtPath);
                if (!cmtFileInfo.Exists)
                {
                    return ResultCode.ArgumentError;
                }

                PLCState plcState;
                // GetPLCState goes through ConnectionWrapper again. When this runs from
                // UploadProgram the connection is already open, so it stays open. The type written
                // to the file is the one the PLC reports, not this.PLCType.
                ResultCode result = GetPLCState(out plcState);
                if (result != ResultCode.Success)
                {
                    return result;
                }

                byte[] codeData = new byte[codFileInfo.Length];
                using (FileStream fs = new FileStream(codPath, FileMode.Open, FileAccess.Read))
                using (BinaryReader br = new BinaryReader(fs))
                {
                    br.Read(codeData, 0, codeData.Length);
                }

                byte[] commentData = new byte[cmtFileInfo.Length];
                using (FileStream fs = new FileStream(cmtPath, FileMode.Open, FileAccess.Read))
                using (BinaryReader br = new BinaryReader(fs))
                {
                    br.Read(commentData, 0, commentData.Length);
                }

                // Configuration Zld File Processing
                List<byte> tempZldHeaderTemp = new List<byte>();
                // The header fields below add up to 88 bytes. With the 8-byte prefix written
                // later, element 0 starts at file offset 8 + 88 = 96, the value stored as its
                // offset. In the file, every field sits at its header position + 8. For example,
                // element 0 size is at 28 and its CRC at 32, and element 1 offset, size and CRC
                // are at 48, 52 and 56: the places PullZLDFile reads.
                tempZldHeaderTemp.AddRange(BitConverter.GetBytes(ConvertPLCTypePLCToZLD(plcState.PLCType)));    // 2 byte: PLC type (ZLD definition)
                int firmVersion, firmRevision;
                // firmVersion is the decimal form from GetFirmwareVersion (0x140 gives 140). It is
                // stored as the required system program version, so CheckZLDFile accepts the file
                // on a PLC at the same or a higher version.
                if (ResultCode.Success != this.GetFirmwareVersion(out firmVersion,
                                                                    out firmRevision))
                {
                    return ResultCode.CommunicationError;
                }
                tempZldHeaderTemp.AddRange(BitConverter.GetBytes((ushort)firmVersion));                                  // 2-byte: required system program version.The PLC version when reading is uploaded.
                tempZldHeaderTemp.AddRange(BitConverter.GetBytes((uint)0));                                              // 4-byte: serial number
                tempZldHeaderTemp.AddRange(BitConverter.GetBytes((uint)(76 + codeData.Length + commentData.Length)));    // 4-byte: data size (header size 76 + code data length + comment length)
                tempZldHeaderTemp.AddRange(BitConverter.GetBytes(1));                                                       // 4-byte: number of components
                tempZldHeaderTemp.AddRange(BitConverter.GetBytes(96));                                                                 // 4 bytes: Element 0 offset (byte size of the header part)
                tempZldHeaderTemp.AddRange(BitConverter.GetBytes(codeData.Length));                                                                 // 4-byte:Element 0 Size
                tempZldHeaderTemp.AddRange(BitConverter.GetBytes(CalcCRC(codeData)));                                                               // 2byte: Element 0 CRC
                tempZldHeaderTemp.AddRange(new byte[10]);                              // 10-byte: Element 0 Reserved（0x00x10）
                tempZldHeaderTemp.AddRange(BitConverter.GetBytes(1));                                                       // 4-byte: number of components
                tempZldHeaderTemp.AddRange(BitConverter.GetBytes(96 + codeData.Length));                                                                 // 4 bytes: Element 1 offset
                tempZldHeaderTemp.AddRange(BitConverter.GetBytes(commentData.Length));                                                                 // 4-byte:Element 1 size
                tempZldHeaderTemp.AddRange(BitConverter.GetBytes(CalcCRC(commentData)));                                                               // 2 bytes: Element 1 CRC
                tempZldHeaderTemp.AddRange(new byte[10]);                              // 10-byte: Element 1 Reserved (0x00x10)
                tempZldHeaderTemp.AddRange(new byte[6]);                               // 6 bytes: Reserved
                tempZldHeaderTemp.AddRange(new byte[18]);                              // Reserved 18 bytes
                tempZldHeaderTemp.AddRange(new byte[4]);                               // 4-byte: number of predefined data assets
                tempZldHeaderTemp.AddRange(codeData);
                tempZldHeaderTemp.AddRange(commentData);

                // The CRC covers the first 84 of the 88 header bytes (file offsets 8 to 91), the
                // same range that GetPLCType and PullZLDFile check for version 2. The last 4-byte
                // field lies outside it.
                byte[] tempZldHeader = new byte[84];
                Array.Copy(tempZldHeaderTemp.ToArray(), 0, tempZldHeader, 0, 84);
                ushort crc = CalcCRC(tempZldHeader);

                // Create zld
                using (FileStream fs = new FileStream(zldPath, FileMode.Create))
                using (BinaryWriter bw = new BinaryWriter(fs))
                {
                    // These four bytes put the value 2, little-endian, at offset 2, where
                    // GetPLCType and PullZLDFile read the format version. Then come the CRC at
                    // offset 4 and two zero bytes, so the header starts at offset 8, where
                    // CheckZLDFile reads the FC6A type.
                    bw.Write(new byte[] { 0xff, 0xff, 0x02, 0x00 });
                    bw.Write(BitConverter.GetBytes(crc));
                    bw.Write(new byte[] { 0x00, 0x00 });
                    bw.Write(tempZldHeaderTemp.ToArray());
                }
            }
            catch
            {
                return ResultCode.FileError;
            }

            return ResultCode.Success;
        }

        // zld creation process
        private ResultCode MakeZLDFile(string zldPath, string codPath)
        {
            try
            {
                FileInfo codFileInfo = new FileInfo(codPath);
                if (!codFileInfo.Exists)
                {
                    return ResultCode.ArgumentError;
                }

                // Get PLCType at the time of connection
                PLCState plcState;
                // Same as the other overload: the state is read over the connection UploadProgram
                // opened, and the reported type goes into the file.
                ResultCode result = GetPLCState(out plcState);
                if (result != ResultCode.Success)
                {
                    return result;
                }

                byte[] codeData = new byte[codFileInfo.Length];
                using (FileStream fs = new FileStream(codPath, FileMode.Open, FileAccess.Read))
                using (BinaryReader br = new BinaryReader(fs))
                {
                    br.Read(codeData, 0, codeData.Length);
                }

                // Configuration Zld File Processing
                List<byte> tempZLDHeaderSrc = new List<byte>();
                // Version 1 layout: a 2-byte CRC, then this 30-byte header, so the code starts at
                // file offset 32. In the file, the PLC type is at 4, the required version at 6 and
                // the code size at 12. PullZLDFile and the non-FC6A branch of CheckZLDFile read
                // these offsets.
                tempZLDHeaderSrc.AddRange(new byte[] { 0x01, 0x00 });                                                    // 2-byte:version
                tempZLDHeaderSrc.AddRange(BitConverter.GetBytes(ConvertPLCTypePLCToZLD(plcState.PLCType)));    // 2-byte:PLC model(Defined in ZLD)
                int firmVersion, firmRevision;
                if (ResultCode.Success != this.GetFirmwareVersion(out firmVersion,
                                                                    out firmRevision))
                {
                    return ResultCode.CommunicationError;
                }
                tempZLDHeaderSrc.AddRange(BitConverter.GetBytes((ushort)firmVersion));                                   //２byte:the system program version.The PLC version when reading is uploaded.
                tempZLDHeaderSrc.AddRange(BitConverter.GetBytes((uint)0));                                               //4byte:Serial number
                tempZLDHeaderSrc.AddRange(BitConverter.GetBytes((uint)codFileInfo.Length));                              //4byte:Data size(user program size)
                tempZLDHeaderSrc.AddRange(new byte[] { 0x5A, 0x4C, 0x44 });                                              //3byte:"ZLD"
                tempZLDHeaderSrc.AddRange(new byte[13]);                                                                 //13byte:Reserved
                tempZLDHeaderSrc.AddRange(codeData);

                // The CRC covers the whole file after its own two bytes, matching CalcCRC(data, 2)
                // in GetPLCType and PullZLDFile.
                ushort tempCrc = CalcCRC(tempZLDHeaderSrc.ToArray());

                // zld Processing
                using (FileStream fs = new FileStream(zldPath, FileMode.Create))
                using (BinaryWriter bw = new BinaryWriter(fs))
                {
                    bw.Write(BitConverter.GetBytes(tempCrc));
                    bw.Write(tempZLDHeaderSrc.ToArray());
                }
            }
            catch
            {
                return ResultCode.FileError;
            }

            return ResultCode.Success;
        }

        // ZLD file check process
        private ResultCode CheckZLDFile(PLCType plcType, ushort plcVersion, string zldPath, out ushort requiredSystemVersion)
        {
            ushort type = 0;
            requiredSystemVersion = 0;

            try
            {
                using (FileStream fs = new FileStream(zldPath, FileMode.Open, FileAccess.Read))
                using (BinaryReader br = new BinaryReader(fs))
                {
                    // Only the first 12 bytes are needed. FC6A files use the version 2/3 layout,
                    // with the type at 8 and the required version at 10; other files use the
                    // version 1 layout, with the type at 4 and the version at 6. A shorter file
                    // leaves zeros in data, which gives type 0 and so Different.
                    byte[] data = new byte[12];
                    br.Read(data, 0, data.Length);

                    if (isFC6A(plcType))
                    {
                        type = BitConverter.ToUInt16(data, 8);
                        requiredSystemVersion = BitConverter.ToUInt16(data, 10);
                    }
                    else
                    {
                        type = BitConverter.ToUInt16(data, 4);
                        requiredSystemVersion = BitConverter.ToUInt16(data, 6);
                    }
                }

                // Is the program the type of PLC being downloaded?
                if (type != ConvertPLCTypePLCToZLD(plcType))
                {
                    return ResultCode.Different;
                }

                // Is the system program version of the PLC to be downloaded suitable for the user program?
                if (plcVersion < requiredSystemVersion)
                {
                    // Both values are plain decimal numbers like 140: a PLC at 130 with a file
                    // that requires 140 gets UnsupportProject. requiredSystemVersion is already
                    // set for the caller even when Different or UnsupportProject is returned.
                    return ResultCode.UnsupportProject;
                }

                return ResultCode.Success;
            }
            catch
            {
                // Failures to open or read the file are reported as Different, not FileError.
                return ResultCode.Different;
            }
        }

        // CRC16 calculation
        private ushort CalcCRC(byte[] data, int start = 0)
        {
            // CRC-16 over the bytes from start to the end. It is the right-shifting form with
            // polynomial 0x8408, initial value 0 and no final XOR. start = 2 lets the version 1
            // .zld check skip the two-byte CRC stored at the head of that file. Stored CRCs are
            // written with BitConverter.GetBytes and read back with BitConverter.ToUInt16, so both
            // sides use host byte order.
            ushort crc = 0;

            for (int byteLoop = start; byteLoop < data.Length; byteLoop++)
            {
                // Calculate 8 bits
                crc = (ushort)(crc ^ (byte)((byteLoop < data.Length) ? data[byteLoop] : 0xFF));
                for (int bitLoop = 0; bitLoop < 8; bitLoop++)
                {
                    crc = (ushort)(((crc & 1) > 0) ? (crc >> 1) ^ 0x8408 : (crc >> 1));
                }
            }

            return crc;
        }

        // Connection open / close wrapper
        // retry  true: Retry  false: One time only
        // isConnectedForceKeep  true: Keep it open, false: Keep it open or close it according to the situation
        private ResultCode ConnectionWrapper(Func<ResultCode> func, bool retry = false, bool isConnectedForceKeep = false)
        {
            // tempOpenOk stays null when the connection was already open, so only the call that
            // opened it closes it in finally. Nested calls (StopPLC inside DownloadProgram,
            // GetPLCState and GetFirmwareVersion inside MakeZLDFile, GetFirmwareVersion inside
            // CheckConnectionAccount) find it open, run on it, and leave closing to the outer
            // call.
            ResultCode? tempOpenOk = null;

            // The lock is reentrant for the same thread, so the nested wrapper calls made from
            // inside func do not block. Other threads wait until the whole operation, including
            // the final Close, has finished.
            lock (thisLock)
            {
                try
                {
                    // Open the connect
                    if (!this.Connection.IsOpen())
                    {
                        // A failed Open also makes tempOpenOk non-null, so finally calls Close on
                        // that connection as well.
                        tempOpenOk = this.Connection.Open();
                        if (tempOpenOk != ResultCode.Success)
                        {
                            return (ResultCode)tempOpenOk;
                        }

                        // IsCancel is cleared only when this call opens the connection, or when an
                        // already open link is Bluetooth. A Cancel() made while an open
                        // non-Bluetooth connection is being reused stays set for the next
                        // operation.
                        this.StorageProtocol.IsCancel = false;
                    }
                    else
                    {
                        // If Bluetooth, do not close the connection and cancel processing here.
                        if (this.Connection.isBluetooth == true)
                        {
                            this.StorageProtocol.IsCancel = false;
                        }
                    }

                    if (retry)
                    {
                        ResultCode resultCode = ResultCode.Success;
                        int tempRetry = this.Retry;

                        // func runs at most Retry + 1 times. With Retry = 2 it runs, fails,
                        // reconnects, runs, fails, reconnects, and the third result is returned
                        // whatever it is. A Retry of 0 or less gives a single run.
                        do
                        {
                            resultCode = func();

                            // If the maximum number of retries has been reached
                            if (tempRetry-- < 1)
                            {
                                break;
                            }

                            // If an input error occurrs, immediately escape the retry loop.
                            if (resultCode == ResultCode.AccessControlReadWriteProtected || resultCode == ResultCode.AccessControlWriteProtected || resultCode == ResultCode.AccessControlFWNotSupported)
                            {
                                // Access-control results are final: repeating the call with the
                                // same account cannot change them, so they return at once.
                                break;
                            }

                            // In the case of an error, disconnect & reconnect.
                            if (resultCode != ResultCode.Success)
                            {
                                // The results of this Close and Open are ignored. A failed reopen
                                // shows up as the next func failing.
                                this.Connection.Close();

                                this.Connection.Open();
                            }

                        } while (resultCode != ResultCode.Success);

                        return resultCode;
                    }

                    // Before closing the connection, do the work
                    return func();
                }
                catch
                {
                    // Any exception from Open, from func or from the reconnect becomes OtherError.
                    // finally still runs, so a connection opened here is still closed.
                    return ResultCode.OtherError;
                }
                finally
                {
                    // With isConnectedForceKeep true, a connection opened here stays open after
                    // return. Later wrapper calls find it open and so do not close it; it stays
                    // open until ConnectionClose or another explicit Close.
                    if (!isConnectedForceKeep && tempOpenOk != null)
                    {
                        this.Connection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Check the connection account.
        /// </summary>
        /// <param name="executionType">Executable function type</param>
        /// <param name="account">Connection certification account</param>
        /// <param name="plcType">PLCType</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        private ResultCode CheckConnectionAccount(PLCConnectionAccount.ExecutionType executionType, PLCConnectionAccount account, PLCType plcType)
        {
            // Only mobile accounts are checked; with no account, every operation passes.
            if (account != null && account.IsMobileAccess)
            {
                // Both ranges depend on the order of the PLCType declaration: every type declared
                // between the bounds is included.
                if ((PLCType.FC6A_C16E <= plcType) && (plcType <= PLCType.FC6A_C40EJ))
                {
                    int plcVersion, revision;
                    // The result is not checked. On failure plcVersion stays 0, which leads to
                    // AccessControlFWNotSupported. This call re-enters ConnectionWrapper on the
                    // same thread.
                    this.GetFirmwareVersion(out plcVersion, out revision);

                    // Mobile access is supported from system version 1.40, so implement it only in that case.
                    if (plcVersion > 140)
                    {
                        // plcVersion is decimal: 0x141 gives 141, which passes, while 140 does
                        // not.
                        return this.GetVerifyConnectionAccount(executionType, account);
                    }
                    else
                    {
                        return ResultCode.AccessControlFWNotSupported;
                    }
                }
                else if ((PLCType.FC6A_D16 <= plcType) && (plcType <= PLCType.FC6B_D32))
                {
                    // No version check is needed for these types.
                    return this.GetVerifyConnectionAccount(executionType, account);
                }
                else
                {
                    // A mobile account on any other type gives Unsupport.
                    return ResultCode.Unsupport;
                }
            }

            return ResultCode.Success;
        }

        /// <summary>
        /// Get the information to verify the connection account.
        /// </summary>
        /// <param name="executionType">Executable function type</param>
        /// <param name="account">Connection certification account</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        private ResultCode GetVerifyConnectionAccount(PLCConnectionAccount.ExecutionType executionType, PLCConnectionAccount account)
        {
            ResultCode result = this.PLCProtocol.VerifyConnectionAccount(account);

            if (executionType == PLCConnectionAccount.ExecutionType.Read && result == ResultCode.AccessControlWriteProtected)
            {
                // Normally communicate if the login returns a write protect error and the function to read is accompanied.
                return ResultCode.Success;
            }

            return result;
        }

        // Wheter or not supporting access rights to external memory
        private bool IsSupportExternalMemoryAccess(PLCType plcType)
        {
            if (IsSupportExternalMemoryDownloadAccess(plcType))
            {
                return true;
            }

            // FT1A types can read and manage external memory, but only the FC6A range can download
            // to it.
            if ((PLCType.FT1A_12 <= plcType) && (plcType <= PLCType.FT1A_48))
            {
                return true;
            }

            return false;
        }

        // Wheter or not supporting access rights to external memory download
        private bool IsSupportExternalMemoryDownloadAccess(PLCType plcType)
        {
            if ((PLCType.FC6A_C16E <= plcType) && (plcType <= PLCType.FC6B_D32))
            {
                return true;
            }

            return false;
        }

        // Converting 1 bit device types
        private PLCProtocol.OperandTypeReadWrite1Bit get1BitType(OperandTypeReadWriteNBytes operandType)
        {
            // Any other operand type falls back to Inputs. It is only called for bit devices, and
            // every bit device is listed here.
            PLCProtocol.OperandTypeReadWrite1Bit ret = PLCProtocol.OperandTypeReadWrite1Bit.Inputs;

            switch (operandType)
            {
                case OperandTypeReadWriteNBytes.Inputs:
                    ret = PLCProtocol.OperandTypeReadWrite1Bit.Inputs;
                    break;
                case OperandTypeReadWriteNBytes.Outputs:
                    ret = PLCProtocol.OperandTypeReadWrite1Bit.Outputs;
                    break;
                case OperandTypeReadWriteNBytes.InternalRelay:
                    ret = PLCProtocol.OperandTypeReadWrite1Bit.InternalRelay;
                    break;
                case OperandTypeReadWriteNBytes.ShiftRegister:
                    ret = PLCProtocol.OperandTypeReadWrite1Bit.ShiftRegister;
                    break;
                case OperandTypeReadWriteNBytes.InputsFC6ABook:
                    ret = PLCProtocol.OperandTypeReadWrite1Bit.InputsFC6ABook;
                    break;
                case OperandTypeReadWriteNBytes.OutputsFC6ABook:
                    ret = PLCProtocol.OperandTypeReadWrite1Bit.OutputsFC6ABook;
                    break;
            }

            return ret;
        }

        // Is it a bit device?
        private bool IsBitDevice(OperandTypeReadWriteNBytes operandType)
        {
            bool isBitDevice = false;

            switch (operandType)
            {
                case OperandTypeReadWriteNBytes.Inputs:
                case OperandTypeReadWriteNBytes.Outputs:
                case OperandTypeReadWriteNBytes.InternalRelay:
                case OperandTypeReadWriteNBytes.ShiftRegister:
                case OperandTypeReadWriteNBytes.InputsFC6ABook:
                case OperandTypeReadWriteNBytes.OutputsFC6ABook:
                    isBitDevice = true;
                    break;
                default:
                    break;
            }

            return isBitDevice;
        }

        /// <summary>
        /// Determine FC6A series.
        /// </summary>
        /// <param name="plcType">PLCType</param>
        /// <returns>true: FC6A series, false: Otherwise</returns>
        private bool isFC6A(PLCType plcType)
        {
            // Relies on the order of the PLCType declaration: every type declared from FC6A_C16E
            // to FC6B_D32 counts, including the FC6B types.
            if ((PLCType.FC6A_C16E <= plcType) && (plcType <= PLCType.FC6B_D32))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determine whether the product supports custom HTML.
        /// </summary>
        /// <param name="plcType">PLCType</param>
        /// <returns>true: product supports custom HTML, false: Otherwise</returns>
        private bool IsPLCSupportsCustomHTML(PLCType plcType)
        {
            switch (plcType)
            {
                case PLCType.FC5A_D12:
                case PLCType.FC6A_C16E:
                case PLCType.FC6A_C24E:
                case PLCType.FC6A_C40E:
                case PLCType.FC6A_C40EJ:
                case PLCType.FC6A_D16:
                case PLCType.FC6A_D32:
                case PLCType.FC6B_D16:
                case PLCType.FC6B_D32:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Judges FC6A Brick series.
        /// </summary>
        /// <param name="plcType">PLCType</param>
        /// <returns>true: FC6A Brick series, false: Otherwise</returns>
        private bool IsFC6ABrick(PLCType plcType)
        {
            if (plcType == PLCType.FC6A_C16E || plcType == PLCType.FC6A_C24E || plcType == PLCType.FC6A_C40E || plcType == PLCType.FC6A_C40EJ)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Judgment of FC6A book-type standard series.
        /// </summary>
        /// <param name="plcType">PLCType</param>
        /// <returns>true: FC6A book-type standard series, false: otherwise</returns>
        private bool IsFC6ABookStandard(PLCType plcType)
        {
            if (plcType == PLCType.FC6A_D16 || plcType == PLCType.FC6A_D32)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the current IP address
        /// </summary>
        /// <param name="currentIpAddress">Acquired current IP address set</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode GetCurrentIpAddress(out string currentIpAddress)
        {
            EthernetTCPConnection connection = this.Connection as EthernetTCPConnection;

            // Null, with ArgumentError, when the connection is not Ethernet.
            currentIpAddress = connection?.IPAdress;

            return connection != null ? ResultCode.Success : ResultCode.ArgumentError;
        }

        /// <summary>
        /// Acquires a list of IP addresses accessible from this device and each PLC (IP address and MAC address).
        /// </summary>
        /// <param name="ipSearchProtocolDataList">Data structure of mapping of each PLC IP address and MAC address</param>
        /// <returns>Execution result (ResultCode defined in Communications)</returns>
        public ResultCode GetIpAddressList(out List<IpSearchProtocolData> ipSearchProtocolDataList)
        {
            ipSearchProtocolDataList = new List<IpSearchProtocolData>();
            string ipAddress = null;
            ushort portNo = 0;
            int timeout = 0, dlPacketMax = 0, dlInterval = 0;
            // Only an Ethernet connection works here; otherwise ArgumentError. Its port and
            // timeout are reused for the broadcast.
            ResultCode result = GetEthernetSetting(ref ipAddress, ref portNo, ref timeout, ref dlPacketMax, ref dlInterval);
            if (result != ResultCode.Success)
            {
                return result;
            }

            // Each PLC on the maintenance port answers the broadcast; Receive collects the answers until the timeout.
            EthernetUDPConnection connection = new EthernetUDPConnection { IsBroadcast = true, Port = portNo, ReceviedBufferSize = PLCProtocol.IpSearchReplyLength, Timeout = timeout };
            byte[] command = PLCProtocol.MakeIpSearchCommand();
            byte[] buffer = new byte[PLCProtocol.IpSearchReplyLength];
            result = connection.Open();
            if (result == ResultCode.Success)
            {
                result = connection.Send(command, command.Length);
            }
            if (result == ResultCode.Success)
            {
                // Receive's result is ignored. Answers are taken from ReceivedDataFromBroadCast,
                // so no answers gives Success with an empty list.
                connection.Receive(ref buffer, buffer.Length);
            }
            // The UDP connection is closed on every path once Open has been tried.
            connection.Close();
            if (result != ResultCode.Success)
            {
                return result;
            }

            foreach (KeyValuePair<string, byte[]> answer in connection.ReceivedDataFromBroadCast)
            {
                string macAddress = PLCProtocol.ReadIpSearchReply(answer.Value);
                // Replies for which ReadIpSearchReply returns null are dropped. The key is the
                // sender's IP address.
                if (macAddress != null)
                {
                    ipSearchProtocolDataList.Add(new IpSearchProtocolData { IPAdress = answer.Key, MacAddress = macAddress });
                }
            }
            return ResultCode.Success;
        }
    }
}
