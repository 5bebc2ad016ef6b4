using System;
using System.IO;
using System.Linq;
using DeviceStandIn;
using Xunit;

namespace Communications.Tests
{
    public class CustomHTMLTests : IDisposable
    {
        private readonly string pc = Directory.CreateTempSubdirectory("pc").FullName;

        public void Dispose()
        {
            Directory.Delete(pc, true);
        }

        /// <summary>
        /// Makes pc/pages with index.htm (1500 bytes: several blocks of 128 and of 1024), img/logo.bin and an empty folder img/empty.
        /// </summary>
        private string MakePages()
        {
            string pages = Path.Combine(pc, "pages");
            Directory.CreateDirectory(Path.Combine(pages, "img", "empty"));
            File.WriteAllBytes(Path.Combine(pages, "index.htm"), Enumerable.Range(0, 1500).Select(i => (byte)i).ToArray());
            File.WriteAllText(Path.Combine(pages, "img", "logo.bin"), "logo");
            return pages;
        }

        private static string[] Tree(string folder)
        {
            return Directory.GetFileSystemEntries(folder, "*", SearchOption.AllDirectories).Order()
                .Select(e => Path.GetRelativePath(folder, e) + (File.Exists(e) ? " " + Convert.ToHexString(File.ReadAllBytes(e)) : "/")).ToArray();
        }

        [Theory]
        [InlineData(PLCType.FC6A_C16E)]
        [InlineData(PLCType.FC6A_D16)]
        [InlineData(PLCType.FC5A_D12)]
        public void DownloadedWebPagesUploadTheSame(PLCType plcType)
        {
            using PLCStandIn standIn = new PLCStandIn((byte)plcType);
            standIn.Start();
            PLCCommunication plc = PLCProtocolTests.Connect(standIn, plcType);
            string pages = MakePages();

            (int, int) last = default;
            Assert.Equal(ResultCode.Success, plc.DownloadCustomHTML(pages, 1000, (file, percent) => last = (file, percent), 0));
            Assert.Equal((2, 100), last);
            Assert.Equal(Tree(pages), Tree(standIn.WebPages));
            Assert.Empty(Directory.GetFileSystemEntries(standIn.SDCard));

            string back = Path.Combine(pc, "back");
            Assert.Equal(ResultCode.Success, plc.UploadCustomHTML(back, null, 0));
            Assert.Equal(Tree(pages), Tree(back));
        }

        [Fact]
        public void OnlyTheNamedSystemFilesAreWritten()
        {
            using PLCStandIn standIn = new PLCStandIn();
            standIn.Start();
            PLCCommunication plc = PLCProtocolTests.Connect(standIn);

            Assert.Equal(ResultCode.Success, plc.DownloadCustomHTML(MakePages(), 1000, null, 0, true, new[] { "/img/logo.bin" }));
            Assert.Equal(new[] { "img/", "img/empty/", "img/logo.bin 6C6F676F" }, Tree(standIn.WebPages));
        }

        [Fact]
        public void PLCsWithoutWebPagesAndMissingFoldersAreRefused()
        {
            using PLCStandIn standIn = new PLCStandIn((byte)PLCType.FT1A_24);
            standIn.Start();
            PLCCommunication plc = PLCProtocolTests.Connect(standIn, PLCType.FT1A_24);
            Assert.Equal(ResultCode.Unsupport, plc.DownloadCustomHTML(MakePages(), 1000, null, 0));
            Assert.Equal(ResultCode.Unsupport, plc.UploadCustomHTML(pc, null, 0));

            standIn.PLCType = (byte)PLCType.FC6A_C16E;
            Assert.Equal(ResultCode.FileError, PLCProtocolTests.Connect(standIn).DownloadCustomHTML(Path.Combine(pc, "missing"), 1000, null, 0));
        }
    }
}
