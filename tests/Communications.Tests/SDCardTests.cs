using System;
using System.IO;
using System.Linq;
using DeviceStandIn;
using Xunit;

namespace Communications.Tests
{
    public class SDCardTests : IDisposable
    {
        private readonly PLCStandIn standIn = new PLCStandIn();
        private readonly string pc = Directory.CreateTempSubdirectory("pc").FullName;
        private readonly PLCCommunication plc;

        // 300 bytes: three download blocks, three upload blocks.
        private readonly byte[] data = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();

        public SDCardTests()
        {
            standIn.Start();
            plc = PLCProtocolTests.Connect(standIn);
        }

        public void Dispose()
        {
            standIn.Dispose();
            Directory.Delete(pc, true);
        }

        /// <summary>
        /// Makes folder/tree with a.bin (the data), sub/é.txt and an empty folder sub/empty.
        /// </summary>
        private void MakeTree(string folder)
        {
            Directory.CreateDirectory(Path.Combine(folder, "tree", "sub", "empty"));
            File.WriteAllBytes(Path.Combine(folder, "tree", "a.bin"), data);
            File.WriteAllText(Path.Combine(folder, "tree", "sub", "é.txt"), "é");
        }

        private static string Show(FileFolderInfo[] list)
        {
            return string.Join(" ", list.Select(f => f.Type == FileFolderType.File ? f.Name : f.Name + "/" + (f.FileList == null ? "" : "[" + Show(f.FileList) + "]")));
        }

        [Fact]
        public void DownloadedFilesAreOnTheCardAndListed()
        {
            File.WriteAllBytes(Path.Combine(pc, "one.bin"), data);
            MakeTree(pc);

            Assert.Equal(ResultCode.Success, plc.DownloadFile(Path.Combine(pc, "one.bin"), "/"));
            Assert.Equal(ResultCode.Success, plc.DownloadFile(Path.Combine(pc, "tree"), "/"));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(standIn.SDCard, "one.bin")));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(standIn.SDCard, "tree", "a.bin")));
            Assert.Equal("é", File.ReadAllText(Path.Combine(standIn.SDCard, "tree", "sub", "é.txt")));

            Assert.Equal(ResultCode.Success, plc.GetFileList("/", true, out FileFolderInfo[] list));
            Assert.Equal("one.bin tree/[a.bin sub/[empty/[] é.txt]]", Show(list));
            Assert.Equal(ResultCode.Success, plc.GetFileList("/tree", 1, out list));
            Assert.Equal("a.bin sub/[empty/ é.txt]", Show(list));

            // Cancel ends the transfer after a block, and the part on the card is deleted.
            Assert.Equal(ResultCode.Cancel, plc.DownloadFile(Path.Combine(pc, "one.bin"), "/tree", progress => plc.Cancel()));
            Assert.False(File.Exists(Path.Combine(standIn.SDCard, "tree", "one.bin")));
        }

        [Fact]
        public void UploadedFilesHaveTheCardsBytes()
        {
            MakeTree(standIn.SDCard);

            Assert.Equal(ResultCode.Success, plc.UploadFile(FileFolderType.File, "/tree/a.bin", pc));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(pc, "a.bin")));
            Assert.Equal(ResultCode.Success, plc.UploadFile(FileFolderType.Folder, "/tree", pc));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(pc, "tree", "a.bin")));
            Assert.Equal("é", File.ReadAllText(Path.Combine(pc, "tree", "sub", "é.txt")));
            Assert.True(Directory.Exists(Path.Combine(pc, "tree", "sub", "empty")));
        }

        [Fact]
        public void CancelEndsAnUploadAndLeavesNoFile()
        {
            MakeTree(standIn.SDCard);

            // Cancel ends the transfer after a block, and nothing is written on the PC.
            Assert.Equal(ResultCode.Cancel, plc.UploadFile(FileFolderType.File, "/tree/a.bin", pc, progress => plc.Cancel()));
            Assert.False(File.Exists(Path.Combine(pc, "a.bin")));
        }

        [Fact]
        public void FilesAreRenamedMadeAndDeleted()
        {
            MakeTree(standIn.SDCard);

            Assert.Equal(ResultCode.Success, plc.RenameFile("/tree/a.bin", "b.bin"));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(standIn.SDCard, "tree", "b.bin")));
            Assert.Equal(ResultCode.Success, plc.MakeFolder("/new"));
            Assert.True(Directory.Exists(Path.Combine(standIn.SDCard, "new")));
            Assert.Equal(ResultCode.Exist, plc.MakeFolder("/tree/sub"));
            Assert.Equal(ResultCode.Success, plc.DeleteFile(FileFolderType.Folder, "/tree"));
            Assert.Equal(new[] { "new" }, Directory.GetFileSystemEntries(standIn.SDCard).Select(Path.GetFileName));
        }

        [Fact]
        public void FormatEmptiesTheCardAndCardStatesGiveTheirResults()
        {
            MakeTree(standIn.SDCard);
            Assert.Equal(ResultCode.Success, plc.FormatStorage(1000));
            Assert.Empty(Directory.GetFileSystemEntries(standIn.SDCard));

            standIn.SDCardWriteProtected = true;
            Assert.Equal(ResultCode.WriteProtected, plc.FormatStorage(1000));
            Assert.Equal(ResultCode.WriteProtected, plc.MakeFolder("/new"));

            standIn.SDCardInserted = false;
            Assert.Equal(ResultCode.NoStorageNoPath, plc.GetFileList("/", false, out _));
            Assert.Equal(ResultCode.FormatError, plc.FormatStorage(1000));
            Assert.Equal(ResultCode.Success, plc.IsSDCard(out bool exist));
            Assert.False(exist);

            Assert.Equal(ResultCode.Unsupport, PLCProtocolTests.Connect(standIn, PLCType.FC5A_D12).GetFileList("/", false, out _));
        }
    }
}
