using System.IO.Ports;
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
