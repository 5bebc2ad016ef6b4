using System.Globalization;
using Communications;
using Xunit;

namespace Communications.Tests
{
    [Collection("Operator interface")]
    public class PDVersionTests
    {
        [Theory]
        [InlineData("en-US")]
        [InlineData("de-DE")] // a comma decimal separator: the versions still read with a dot
        public void ProjectAndDriverVersionRulesFollowTheSeries(string culture)
        {
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            PDCommunication pd = new PDCommunication();
            Helper.IsLinuxSeries = false;

            // Before runtime 4.63 every project version is accepted.
            Assert.True(pd.IsSupportZNVVersion(PDSeriesID.HG3G, "9.999", "4.50"));
            Assert.True(pd.IsSupportZNVVersion(PDSeriesID.HG3G, "1.002", "4.70"));
            Assert.False(pd.IsSupportZNVVersion(PDSeriesID.HG3G, "2.003", "4.70"));
            Assert.True(pd.IsSupportZNVVersion(PDSeriesID.HG2G_V, "2.003", "4.70"));
            Assert.False(pd.IsSupportZNVVersion(PDSeriesID.HG2G_V, "1.000", "4.70"));

            Assert.True(pd.IsKeepC2f(PDSeriesID.HG1G));
            Assert.False(pd.IsKeepC2f(PDSeriesID.HG4G));
            Assert.True(pd.IsKeepC2f(PDSeriesID.Unknown));

            Assert.False(pd.IsUseReadVersionOfCommunicationDriver(new PDSystemInfo { SeriesID = PDSeriesID.HG3G, SystemVersion = "4.30" }));
            Assert.True(pd.IsUseReadVersionOfCommunicationDriver(new PDSystemInfo { SeriesID = PDSeriesID.HG2G_V, SystemVersion = "4.30" }));
            Assert.True(pd.IsUseReadVersionOfCommunicationDriver(new PDSystemInfo { SeriesID = PDSeriesID.HG3G, SystemVersion = "4.40" }));
        }
    }
}
