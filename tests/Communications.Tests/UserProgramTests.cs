using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeviceStandIn;
using Xunit;

namespace Communications.Tests
{
    public class UserProgramTests : IDisposable
    {
        private readonly List<string> temporaryFiles = new List<string>();

        public void Dispose()
        {
            temporaryFiles.ForEach(File.Delete);
        }

        /// <summary>
        /// A temporary file, deleted when the test is done.
        /// </summary>
        private string TemporaryFile()
        {
            string path = Path.GetTempFileName();
            temporaryFiles.Add(path);
            return path;
        }

        private static byte[] Bytes(int count, int seed)
        {
            byte[] bytes = new byte[count];
            new Random(seed).NextBytes(bytes);
            return bytes;
        }

        // A .zld file: version 1 (CRC from byte 2, program at 32) or, with a comment, version 2 (CRC of bytes 8-91, program at 96, comment after it).
        private string Zld(ushort zldType, byte[] code, byte[] comment = null)
        {
            byte[] zld = new byte[(comment == null ? 32 : 96 + comment.Length) + code.Length];
            if (comment == null)
            {
                BitConverter.GetBytes((ushort)1).CopyTo(zld, 2);
                BitConverter.GetBytes(zldType).CopyTo(zld, 4);
                BitConverter.GetBytes(code.Length).CopyTo(zld, 12);
                code.CopyTo(zld, 32);
                BitConverter.GetBytes(ZldFileTests.Crc(zld, 2, zld.Length - 2)).CopyTo(zld, 0);
            }
            else
            {
                BitConverter.GetBytes((ushort)2).CopyTo(zld, 2);
                BitConverter.GetBytes(zldType).CopyTo(zld, 8);
                BitConverter.GetBytes(code.Length).CopyTo(zld, 28);
                BitConverter.GetBytes(ZldFileTests.Crc(code, 0, code.Length)).CopyTo(zld, 32);
                BitConverter.GetBytes(comment.Length).CopyTo(zld, 52);
                BitConverter.GetBytes(ZldFileTests.Crc(comment, 0, comment.Length)).CopyTo(zld, 56);
                BitConverter.GetBytes(ZldFileTests.Crc(zld, 8, 84)).CopyTo(zld, 4);
                code.CopyTo(zld, 96);
                comment.CopyTo(zld, 96 + code.Length);
            }
            string path = TemporaryFile();
            File.WriteAllBytes(path, zld);
            return path;
        }

        private static ResultCode Download(PLCCommunication plc, string zldPath)
        {
            return plc.DownloadProgram(zldPath, TransferMode.ASCII, true, 1000, false, out _);
        }

        [Fact]
        public void FC6AProgramAndCommentGoDownAndComeBack()
        {
            using PLCStandIn standIn = new PLCStandIn(0x67);
            standIn.Start();
            PLCCommunication plc = PLCProtocolTests.Connect(standIn);
            byte[] code = Bytes(700, 1), comment = Bytes(300, 2);

            Assert.Equal(ResultCode.Success, Download(plc, Zld(18, code, comment)));
            Assert.Equal(code, standIn.Program);
            Assert.Equal(comment, standIn.Comment);

            string uploaded = TemporaryFile();
            Assert.Equal(ResultCode.Success, plc.UploadProgram(uploaded, TransferMode.ASCII, false, out _));
            Assert.Equal(code.Concat(comment), File.ReadAllBytes(uploaded).Skip(96));
            Assert.Equal(ResultCode.Success, plc.GetPLCType(uploaded, out PLCType plcType));
            Assert.Equal(PLCType.FC6A_C16E, plcType);

            Assert.Equal(ResultCode.Success, plc.UploadFC6ACommentDataOnly(uploaded, TransferMode.ASCII));
            Assert.Equal(comment, File.ReadAllBytes(uploaded));
        }

        [Theory]
        [InlineData(PLCType.FC5A_C10, 230)] // fixed size: 2 hex a byte in one frame, the size without the system areas
        [InlineData(PLCType.FC5A_C10, 240)] // variable size: the bytes themselves, in frames of PacketMax
        [InlineData(PLCType.FT1A_24, 100)]  // 2 hex a byte, in frames of PacketMax
        public void ProgramGoesDownAndComesBack(PLCType plcType, int version)
        {
            using PLCStandIn standIn = new PLCStandIn((byte)plcType, 0, version);
            standIn.Start();
            PLCCommunication plc = PLCProtocolTests.Connect(standIn, plcType);
            byte[] code = Bytes(3000, version);
            ushort zldType = (ushort)(plcType == PLCType.FC5A_C10 ? 8 : 15);

            Assert.Equal(ResultCode.Success, Download(plc, Zld(zldType, code)));
            Assert.Equal(code, standIn.Program);

            string uploaded = TemporaryFile();
            List<int> progress = new List<int>();
            Assert.Equal(ResultCode.Success, plc.UploadProgram(uploaded, TransferMode.ASCII, false, out _, progress.Add));
            Assert.Equal(code, File.ReadAllBytes(uploaded).Skip(32));
            Assert.Equal((0, 100), (progress.First(), progress.Last()));
            Assert.Equal(progress.OrderBy(p => p), progress);
        }

        [Fact]
        public void EmptyPLCOtherModelAndWriteProtectionAreRefused()
        {
            using PLCStandIn standIn = new PLCStandIn(0x67);
            standIn.Start();
            PLCCommunication plc = PLCProtocolTests.Connect(standIn);

            Assert.Equal(ResultCode.NoProject, plc.UploadProgram(TemporaryFile(), TransferMode.ASCII, false, out _));
            Assert.Equal(ResultCode.Different, Download(plc, Zld(19, Bytes(10, 3), Bytes(10, 4)))); // made for an FC6A_C24E

            // Told not to stop it, the library leaves a running PLC running, and the PLC refuses the program.
            standIn.Running = true;
            Assert.Equal(ResultCode.CommunicationError, plc.DownloadProgram(Zld(18, Bytes(10, 3), Bytes(10, 4)), TransferMode.ASCII, false, 1000, false, out _));
            Assert.True(standIn.Running);
            Assert.Null(standIn.Program);

            standIn.Protection = '1';
            Assert.Equal(ResultCode.Protect, Download(plc, Zld(18, Bytes(10, 3), Bytes(10, 4))));
            Assert.Null(standIn.Program);
        }
    }
}
