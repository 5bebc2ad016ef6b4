// Stands in for the web-page area of an IDEC PLC with a web server (FC6A, FC5A-D12): the storage commands "F" + type
// (PLCStandIn.Storage.cs) with a drive other than FF (the SD card) list, read and write the web pages in a folder on this
// machine. It is not the PLC's memory.
namespace DeviceStandIn
{
    public partial class PLCStandIn
    {
        private string webPages;

        /// <summary>
        /// Folder that holds the web pages: a fresh temporary folder unless set.
        /// </summary>
        public string WebPages
        {
            get { return webPages ??= TemporaryFolder("webpages"); }
            set { webPages = value; }
        }
    }
}
