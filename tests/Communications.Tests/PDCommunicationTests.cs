using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Communications;
using DeviceStandIn;
using Xunit;

namespace Communications.Tests
{
    [Collection("Operator interface")]
    public class PDCommunicationTests
    {
        private static PDCommunication Connect(HGStandIn hg)
        {
            hg.Start();
            PDCommunication pd = new PDCommunication();
            Assert.Equal(ResultCode.Success, pd.InitializeConnection(ConnectionType.Ethernet));
            Assert.Equal(ResultCode.Success, pd.SetEthernetSetting("127.0.0.1", (ushort)hg.Port, 1000));
            return pd;
        }

        private static HGStandIn WithProject(int seriesID)
        {
            HGStandIn hg = new HGStandIn { SeriesID = seriesID, SystemVersion = "4.70", CommunicationVersion = "1.20", DriverVersion = "2.10", OSVersion = "3.05", ProjectName = "Line 2", LKCapacity = 12, HasCard = true };
            hg.UserNames = new[] { "admin", "guest", "nobody" };
            hg.Passwords = new[] { "1234", "abcd", "" };
            return hg;
        }

        [Theory]
        [InlineData(0x3D)] // HG2G_V
        [InlineData(0x40)] // HG4G, Linux series: user data also through LA
        public void ReadTargetInformationGivesWhatTheTargetHolds(int seriesID)
        {
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR"); // a comma decimal separator: the versions still read with a dot
            using HGStandIn hg = WithProject(seriesID);
            PDCommunication pd = Connect(hg);

            Assert.Equal(ResultCode.Success, pd.ReadTargetInformation(out PDSystemInfo system, out PDUserDataInfo user, out PDDriverVersion driver, out PDMemoryCardStatus card));
            Assert.Equal(((PDSeriesID)seriesID, "4.70", "1.20", "2.10"), (system.SeriesID, system.SystemVersion, system.CommunicationSoftwareVer, driver.Version));
            Assert.Equal(("Line 2", "admin", "guest", "", (short)12, "00001.001"), (user.ProjectName, user.UserNama1, user.UserNama2, user.UserNama3, user.LKCapacity, user.ZNVVersion));
            Assert.Equal(("", "", ""), (user.Password1, user.Password2, user.Password3));
            Assert.Equal(PDMemoryCardStatus.State.Available, card.Status);
            Assert.Equal(seriesID == 0x40 ? "3.05" : null, user.OSVersion);
        }

        [Fact]
        public void ReadSystemInformationGivesSeriesAndVersions()
        {
            using HGStandIn hg = new HGStandIn { SeriesID = 0x39, SystemVersion = "4.35", CommunicationVersion = "1.02" };
            PDCommunication pd = Connect(hg);

            Assert.Equal(ResultCode.Success, pd.ReadSystemInformation(out PDSystemInfo system));
            Assert.Equal((PDSeriesID.HG1G, "4.35", "1.02"), (system.SeriesID, system.SystemVersion, system.CommunicationSoftwareVer));
        }

        [Theory]
        [InlineData("\u0002" + "000" + "01", 1, ResultCode.CommunicationError)] // mode 1, BCC with its last bit turned
        [InlineData("\u0006" + "002" + "03", 0, ResultCode.ReceivingNGReply)]   // NG 03
        public void ReadSystemInformationRefusesAWrongBCCAndAnNGReply(string modeReply, int bccError, ResultCode expected)
        {
            // A target that answers the mode request (AC) with modeReply and then the system information request (AB) well.
            using TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                using TcpClient client = listener.AcceptTcpClient();
                NetworkStream stream = client.GetStream();
                byte[] header = new byte[18];
                void Answer(string reply, int error)
                {
                    stream.ReadExactly(header);
                    stream.ReadExactly(new byte[(header[2] << 8 | header[3]) - 18]);
                    byte[] frame = Encoding.ASCII.GetBytes(reply + (reply.Aggregate(0, (bcc, c) => bcc ^ c) ^ error).ToString("X2") + "\r");
                    (header[2], header[3]) = ((byte)((18 + frame.Length) >> 8), (byte)(18 + frame.Length));
                    stream.Write(header);
                    stream.Write(frame);
                }
                Answer(modeReply, bccError);
                Answer("\u0002" + "000" + "39" + new string('0', 18) + "0435" + "0102", 0);
            });
            PDCommunication pd = new PDCommunication();
            Assert.Equal(ResultCode.Success, pd.InitializeConnection(ConnectionType.Ethernet));
            Assert.Equal(ResultCode.Success, pd.SetEthernetSetting("127.0.0.1", (ushort)((IPEndPoint)listener.LocalEndpoint).Port, 1000));

            Assert.Equal(expected, pd.ReadSystemInformation(out _));
        }

        [Fact]
        public void InitializeClearsDataOnlyWithThePasswordOfASupportedTarget()
        {
            using HGStandIn hg = WithProject(0x34);
            hg.DataAreas[(int)PDDataType.AlarmLogData].Add("alarm");
            hg.DataAreas[(int)PDDataType.LKRLKData].Add("lk");
            PDCommunication pd = Connect(hg);

            Assert.Equal(ResultCode.IncorrectPassword, pd.Initialize(PDDataType.AllData, "admin", "4321"));
            Assert.Equal(ResultCode.IncorrectPassword, pd.Initialize(PDDataType.AllData, "guest", "1234"));
            Assert.Equal(new[] { "alarm" }, hg.DataAreas[(int)PDDataType.AlarmLogData]);

            Assert.Equal(ResultCode.Success, pd.Initialize(PDDataType.AllData, "admin", "1234"));
            Assert.Empty(hg.DataAreas[(int)PDDataType.AlarmLogData]);
            Assert.Empty(hg.DataAreas[(int)PDDataType.LKRLKData]);
            Assert.Equal(1, hg.Mode);

            hg.SeriesID = 0x24; // HG2G
            Assert.Equal(ResultCode.Unsupport, pd.Initialize(PDDataType.AllData, "admin", "1234"));
        }

        [Fact]
        public void IsSDCardFindsCardAndUSBMemoryOnlyWhenPresent()
        {
            using HGStandIn hg = new HGStandIn();
            PDCommunication pd = Connect(hg);

            Assert.Equal(ResultCode.NoStorageNoPath, pd.IsSDCard(PDStorageType.CFCardSDCardDrive, 100));
            Assert.Equal(ResultCode.NoStorageNoPath, pd.IsSDCard(PDStorageType.USBCardDrive, 100));
            hg.HasCard = hg.HasUSB = true;
            Assert.Equal(ResultCode.Success, pd.IsSDCard(PDStorageType.CFCardSDCardDrive, 100));
            Assert.Equal(ResultCode.Success, pd.IsSDCard(PDStorageType.USBCardDrive, 100));
        }

        [Fact]
        public void LinkSetUpRefusesOtherLinksAndWrongValues()
        {
            PDCommunication pd = new PDCommunication();
            Assert.Equal(ResultCode.ArgumentError, pd.InitializeConnection(ConnectionType.Bluetooth));
            Assert.Equal(ResultCode.Success, pd.InitializeConnection(ConnectionType.Ethernet));
            Assert.Equal(ResultCode.ArgumentError, pd.SetEthernetSetting("127.0.0.1", 2537, 0));
            Assert.Equal(ResultCode.ArgumentError, pd.SetSerialSetting("/dev/ttyS0", BaudRate.bps9600, DataBits.bit7, Parity.Even, StopBits.One, 500));
            Assert.Equal(ResultCode.Success, pd.InitializeConnection(ConnectionType.Serial));
            Assert.Equal(ResultCode.ArgumentError, pd.SetSerialSetting("", BaudRate.bps9600, DataBits.bit7, Parity.Even, StopBits.One, 500));
        }
    }
}
