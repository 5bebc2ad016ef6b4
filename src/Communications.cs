#region Using directives
using System;
using System.Collections.Generic;

using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Linq;
using System.IO;

using Microsoft.Win32;
using System.Management;
#endregion

namespace Communications
{
    public class DeviceCDC
    {
        #region Private Fields
        private string fileListID = string.Empty;
        private bool isOpenEnterPasswordDialog;
        public List<byte> communicationErrorInfoBytes = new List<byte>(); // 2025.06.06 #403663 D-保存EIP通信故障信息的字节数组
        #endregion

        #region Properties
        public bool IsOpenEnterPasswordDialog
        {
            get { return isOpenEnterPasswordDialog; }
            set { isOpenEnterPasswordDialog = value; }
        }

        /// <summary>
        /// 文件数量
        /// </summary>
        public int FileCount
        {
            get { return fileCount; }
            set { fileCount = value; }
        }
        /// <summary>
        /// 文件列表ID
        /// </summary>
        public string FileListID
        {
            get { return fileListID; }
            set { fileListID = value; }
        }
        /// <summary>
        /// Hash值
        /// </summary>
        public byte[] HashCode
        {
            get { return hashCode; }
            set { hashCode = value; }
        }
        /// <summary>
        /// データНo．。
        /// </summary>
        public uint DataNo
        {
            get { return dataNo; }
            set { dataNo = value; }
        }
        public short LKCapacity
        {
            get { return lKCapacity; }
            set { lKCapacity = value; }
        }
        public short LKRCapacity
        {
            get { return lKRCapacity; }
            set { lKRCapacity = value; }
        }
        public string OSVersion
        {
            get { return osVersion; }
            set { osVersion = value; }
        }
        public bool IsOSExist
        {
            get { return isOSExist; }
            set { isOSExist = value; }
        }
        #endregion
        public bool IsCommunicationErrorOccurred;
        byte[] hashCode = new byte[32];
        uint dataNo;
        short lKCapacity;
        short lKRCapacity;
        string osVersion;
        bool isOSExist;
        /// <summary>
        /// 写数据的状态
        /// </summary>
        public bool IsWriteCommandBusy;
        public bool IsRegisterDeviceBusy;
        public DeviceCDC()
        {
            this.fileCount = 0;
            this.fileListID = string.Empty;
            isOpenEnterPasswordDialog = false;
            hashCode = new byte[32];
            dataNo = 0;
            lKCapacity = 0;
            lKRCapacity = 0;
            osVersion = string.Empty;
            isOSExist = false;
        }
        public byte m_byMode;
        public ushort m_unSeriesID;
        public ushort m_unTypeID;
        public string m_sMemorySpace;
        public string m_sSystemVersionNo;
        public string m_sCommSoftwareVersionNo;

        public byte m_byDriverConnectionType;
        public byte m_byProtocol1;
        public byte m_byPLCManufacturer;
        public byte m_byProtocol2;
        public string m_sPassword;
        public string m_sTimeStamp;
        public string m_sProjectName;
        public string m_sProjectComment;
        public string m_sProjectVersion;       //工程版本
        public string m_sUser;                      //工程上次保存的用户
        //Communication
        public int m_dwBaudRate;            //Communication Speed
        public byte m_byByteSize;            //ByteSize
        public byte m_byParity;              //Parity: 0:NONE;1:ODD;2:EVEN
        public byte m_byStopBits;            //Stop Bits: 0:1 Stop Bit;1:1.5 Stop Bits;2:2 Stop Bits

        public bool m_bRuntimeDetected;      //true:Use current connection port to test runtime
        public uint m_uiErrorCode;              /*
                                                       GP_SUCCESS              1   成功
                                                       GP_FODLER_NOT_EXIST     2   目录不存在
                                                       GP_FILE_NOT_EXIST       3   文件不存在
                                                       GP_CONNETION_ERR        4   通信出错
                                                       GP_COMMAND_NOT_SUPPORT  5   指令不支持
                                                       GP_NOT_IMPLEMENT        6   未实现
                                                       GP_WR_FILE_ERR          7   读写文件失败
                                                       GP_READ_RES_OK          8   读项目资源成功
                                                       GP_READ_RES_NG          9   读项目资源失败
                                                       GP_WRITE_RES_OK        10   读项目资源成功
                                                       GP_WRITE_RES_NG        11   读项目资源失败
                                                       GP_WRITE_RES_PRJID     12   工程资源工程类型不匹配
                                                       GP_RE_PROJECT          13   目标机已安装相同工程
                                                       GP_PLC_SERIAL_ER       14   与PLC通信失败
                                                       GP_PLC_FINDERR         15   与PLC建立通信失败
                                                   */
        public byte m_byDataType;               //CDC_AREA_TYPE_SYSTEM 0x00//# System area
        //CDC_AREA_TYPE_DN 0x0b     # Data area
        //CDC_AREA_TYPE_SN 0x0a     # Trigger area
        public uint m_uiDataNumber;             //For DATA_AREA, trigger area, OS area, use.
        public byte[] m_pByteBuffer;            //Intermediate buffer
        public int m_dwSizeOfByteBuffer;        //The data in m_pByteBuffer

        public IntPtr m_hMessagesWnd;
        public string m_sScreenID;              //当m_byDateType为 CDC_AREA_TYPE_SY时，sScreenID有意义
        public string m_sScreenNumber;              //页面编号
        public bool m_bLastFileToProcess;
        public bool m_bCompressedFile;
        public int m_dwSizeofCompressedFile;        //通讯压缩文件内容
        public uint m_dwFontInformation;        //转载文字信息，包括是否实施加载，有效范围，转载文字大小范围等

        public byte m_byDeviceNoH;
        public byte m_byDeviceNoL;
        public short m_nSlaveNo; //XCldConfig.c函数XCldConfig_SetTargetSlaveNo()中判断不等于-1才传给NewDevice()，要传8或-1
        public short m_nSerializeSlaveNo; //XCldConfig.c函数XCldConfig_SetTargetSlaveNo()中判断不等于-1才传给NewDevice()，要传8或-1
        public short m_nEthernetConnectionID;
        public uint m_uiDownLoadDataSize;
        public uint m_dwLoaderAddress;
        public int m_dwSystemProgramSize;

        public string m_sErrorMessage;
        /* For eip
         */
        public int m_dwEthernetPlusTime;        /* 2025.06.11 #403663 I-[EIPNX]为了提高CM切换效率，修改获取IP地址的状态寄存器 
                                                    变更则再次读一次IP地址状态寄存器（时间T1） 
                                                    比较上次是否在成功状态，即ERR，则读取错误码，否则不反复读取状态寄存器时变更。
                                                    复制IP地址之后小于T1的情况，等待T1状态寄存器变化，变化则马上读状态寄存器。*/
        public ulong SetIPAddress;      //设定IP地址序列
        public ulong SubnetMask;        //子网掩码序列
        public ulong DefaultGateway;    // 默认 Gateway
        public uint PortNumber;         //端口号
        public bool m_bIsEnablePassThrough = false;
        public bool m_bMemoryType;
        public string m_sCFFileName;
        private int fileCount;
        //Ethernet加
        public byte m_byAccessStationNo;
        public byte m_byACKOrNAK;
    }
    internal class EthernetTCPConnection : Connection
    {
        #region Properties
        public string IPAdress
        {
            get;
            set;
        }
        public int Port
        {
            get;
            set;
        }
        #endregion

        private TcpClient tcpClient = new TcpClient();
        ManualResetEvent ConnectEvent = new ManualResetEvent(false);
        public EthernetTCPConnection()
        {

        }
        public override Communications.ResultCode Open()
        {
            try
            {
                Close();
                tcpClient = new TcpClient();
                Stopwatch sw = new Stopwatch();
                sw.Start();
                do
                {
                    int timeout = (int)(Timeout - sw.ElapsedMilliseconds);
                    if (timeout < 0)
                    {
                        timeout = 0;
                    }
                    var connResult = tcpClient.BeginConnect(this.IPAdress, this.Port, null, null);

                    if (!connResult.IsCompleted && !connResult.AsyncWaitHandle.WaitOne(timeout, false))
                    {
                        Close();
                        return ResultCode.ConnectionError;
                    }
                } while (!tcpClient.Connected);
            }
            catch
            {
                //Exception
                return ResultCode.ConnectionError;
            }
            return ResultCode.Success;
        }
        public override Communications.ResultCode Close()
        {
            try
            {
                if (tcpClient != null)
                {
                    if (tcpClient.Connected)
                    {
                        tcpClient.GetStream().Close();
                    }
                    tcpClient.Close();
                    tcpClient = null;
                    Thread.Sleep(100);
                }
            }
            catch
            {
                //Exception
                return ResultCode.ConnectionError;
            }
            return ResultCode.Success;
        }
        protected override ResultCode Read(ref byte[] readBuf, int reqSize, ref int readSize, int timeout, bool isLinuxSeries = false)
        {
            try
            {
                NetworkStream ns = tcpClient.GetStream();
                ns.ReadTimeout = timeout;
                readSize = ns.Read(readBuf, 0, reqSize);
            }
            catch (System.IO.IOException)
            {
                return ResultCode.Timeout;
            }
            catch
            {
                return ResultCode.ConnectionError;
            }
            return ResultCode.Success;
        }

        protected override ResultCode Write(byte[] writeBuf, int writeSize, int timeout)
        {
            try
            {
                NetworkStream ns = tcpClient.GetStream();
                ns.WriteTimeout = timeout;
                ns.Write(writeBuf, 0, writeSize);
            }
            catch (System.IO.IOException)
            {
                return ResultCode.Timeout;
            }
            catch
            {
                return ResultCode.ConnectionError;
            }
            return ResultCode.Success;
        }

        public override bool IsOpen()
        {
            if (tcpClient == null)
            {
                return false;
            }
            return tcpClient.Connected;
        }
    }
    internal class EthernetUDPConnection : Connection
    {
        #region Properties
        /// <summary>
        /// IP
        /// </summary>
        public long IPAdress
        {
            get;
            set;
        }
        /// <summary>
        /// 端口号
        /// </summary>
        public int Port
        {
            get;
            set;
        }
        #endregion



        private UdpClient udpClient = new UdpClient();
        IPEndPoint localEP;
        static Socket udpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        ManualResetEvent ConnectEvent = new ManualResetEvent(false);
        /// <summary>
        /// 接收的buffer大小
        /// </summary>
        public int ReceviedBufferSize;
        /// <summary>
        /// 是否以广播方式进行通信
        /// </summary>
        public bool IsBroadcast;
        public Dictionary<string, byte[]> ReceivedDataFromBroadCast = new Dictionary<string, byte[]>();
        public EthernetUDPConnection()
        {

        }
        #region Fuction
        /// <summary>
        /// Open Port
        /// </summary> 
        public override ResultCode Open()
        {
            try
            {
                if (IsBroadcast)
                {
                    udpSocket.Close();
                    udpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    localEP = new IPEndPoint(IPAddress.Broadcast, Port);
                    udpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                }
                else
                {
                    localEP = new IPEndPoint(IPAdress, Port);
                    udpClient = new UdpClient();
                    udpClient.Connect(localEP);
                }
            }
            catch
            {
                return ResultCode.ConnectionError;
            }
            return ResultCode.Success;
        }
        /// <summary>
        /// 清除上次接收到的广播的数据
        /// </summary>
        public void ClearBroadcastReceivedData()
        {
            this.ReceivedDataFromBroadCast.Clear();
        }
        /// <summary>
        /// 重新打开连接
        /// </summary>
        public ResultCode ReOpen()
        {
            try
            {
                this.Close();

                if (this.Open() != ResultCode.Success)
                {
                    return ResultCode.ConnectionError;
                }
            }
            catch
            {
                return ResultCode.ConnectionError;
            }
            return ResultCode.Success;
        }

        /// <summary>
        /// Close Port
        /// </summary>
        public override ResultCode Close()
        {
            udpClient?.Close();
            udpClient = null;
            udpSocket.Close();
            return ResultCode.Success;
        }

        /// <summary>
        /// Read Data
        /// </summary>
        protected override ResultCode Read(ref byte[] readBuf, int reqSize, ref int readSize, int timeout, bool isLinuxSeries = false)
        {
            try
            {

                if (IsBroadcast)
                {
                    udpSocket.ReceiveTimeout = timeout;
                    IPEndPoint LocalIpEdp = new IPEndPoint(IPAddress.Any, Port);
                    try
                    {
                        string iP = string.Empty;
                        if (!isLinuxSeries)
                        {
                            while (true)
                            {
                                EndPoint remoteEP = LocalIpEdp;
                                byte[] readData = new byte[ReceviedBufferSize];
                                int size = udpSocket.ReceiveFrom(readData, ref remoteEP);
                                if (size > 0)
                                {
                                    iP = ((IPEndPoint)remoteEP).Address.ToString();

                                    //如果没有收到这个ip的数据，那么就添加到队列
                                    if (!ReceivedDataFromBroadCast.ContainsKey(iP))
                                    {
                                        this.ReceivedDataFromBroadCast.Add(iP, readData);
                                    }
                                }
                            }
                        }
                        else
                        {
                            GetBroadCastData(timeout);
                        }
                    }
                    catch(Exception ex)
                    {

                    }
                    finally
                    {
                        udpSocket.Close();
                    }
                }
                else
                {
                    udpClient.Client.ReceiveTimeout = timeout;
                    byte[] recvArray = udpClient.Receive(ref localEP);
                    readSize = recvArray.Length;
                    Array.Copy(recvArray, readBuf, recvArray.Length);
                }
            }
            catch (System.IO.IOException)
            {
                return ResultCode.Timeout;
            }
            catch
            {
                return ResultCode.ConnectionError;
            }
            return ResultCode.Success;
        }
        private void GetBroadCastData(int timeout)
        {
        }
        /// <summary>
        /// Write Data
        /// </summary>
        protected override ResultCode Write(byte[] writeBuf, int writeSize, int timeout)
        {
            try
            {
                if (IsBroadcast)
                {
                    udpSocket.SendTo(writeBuf, localEP);
                }
                else
                {
                    udpClient.Send(writeBuf, writeSize);
                }
            }
            catch (System.IO.IOException)
            {
                return ResultCode.Timeout;
            }
            catch
            {
                return ResultCode.ConnectionError;
            }
            return ResultCode.Success;
        }

        public override bool IsOpen()
        {
            return udpClient != null;
        }
        #endregion
    }
}
