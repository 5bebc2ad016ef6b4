using System;
using System.Collections.Generic;
using System.IO;
using DeviceStandIn;
using Xunit;

namespace Communications.Tests
{
    public class FirmwareTests : IDisposable
    {
        private readonly List<string> images = new List<string>();

        public void Dispose()
        {
            images.ForEach(File.Delete);
        }

        /// <summary>
        /// A temporary image of length bytes whose first two are the version word, high byte first, deleted when the test is done.
        /// </summary>
        private string Image(ushort version, int length)
        {
            byte[] image = new byte[length];
            for (int i = 0; i < length; i++)
            {
                image[i] = (byte)(i * 7);
            }
            (image[0], image[1]) = ((byte)(version >> 8), (byte)version);
            string path = Path.GetTempFileName();
            images.Add(path);
            File.WriteAllBytes(path, image);
            return path;
        }

        [Fact]
        public void FirmwareRaisesTheVersionAndAnOlderOneNeedsForce()
        {
            using PLCStandIn standIn = new PLCStandIn(0x67, 0, 240, 1) { Running = true };
            standIn.Start();
            PLCCommunication plc = PLCProtocolTests.Connect(standIn);

            // 500 bytes go in 3 blocks of at most 190 (400 data characters less a 20-character header).
            string path = Image(0x0250, 500);
            List<(int, int)> steps = new List<(int, int)>();
            Assert.Equal(ResultCode.Success, plc.DownloadFirmware(path, CPUType.M16C65, false, (block, percent) => steps.Add((block, percent))));
            Assert.Equal(new[] { (1, 38), (2, 76), (3, 100) }, steps);
            Assert.Equal(File.ReadAllBytes(path), standIn.Firmware["C00"]);
            Assert.False(standIn.Running);
            Assert.Equal(ResultCode.Success, plc.GetFirmwareVersion(out int version, out int revision));
            Assert.Equal((250, 0), (version, revision));

            // 2.40 revision 1 is older than 2.50: refused, then taken with force.
            path = Image(0x1240, 10);
            Assert.Equal(ResultCode.CommunicationError, plc.DownloadFirmware(path, CPUType.M16C65, false));
            Assert.Equal(ResultCode.Success, plc.DownloadFirmware(path, CPUType.M16C65, true));
            Assert.Equal(ResultCode.Success, plc.GetFirmwareVersion(out version, out revision));
            Assert.Equal((240, 1), (version, revision));
        }

        [Fact]
        public void PICAndModuleFirmwareSetTheirVersions()
        {
            using PLCStandIn standIn = new PLCStandIn { Running = true };
            (standIn.D[8474], standIn.D[8120]) = (0x0101, 0x0201);
            standIn.Start();
            PLCCommunication plc = PLCProtocolTests.Connect(standIn);

            Assert.Equal(ResultCode.Success, plc.DownloadPICFirmware(Image(0x0105, 10)));
            Assert.Equal(ResultCode.Success, plc.GetPICFirmwareVersion(out int pic));
            Assert.Equal(0x0105, pic);

            // Modules in slot 2 and the HMI slot; slot 3 is empty.
            Assert.Equal(ResultCode.Success, plc.DownloadFirmwareExpansionModule(Image(0x0120, 10), ExpansionModuleType.AnalogIO, 2));
            Assert.Equal(ResultCode.Success, plc.DownloadFirmwareExpansionModule(Image(0x0130, 10), ExpansionModuleType.HMI, 0));
            Assert.Equal(ResultCode.CommunicationError, plc.DownloadFirmwareExpansionModule(Image(0x0120, 10), ExpansionModuleType.AnalogIO, 3));
            Assert.Equal(ResultCode.Success, plc.GetExpansionAndHMIModuleInformation(out ExpansionModuleInformation[] modules));
            Assert.Equal((0x0101, 0x0120, 0x0201, 0x0130), (modules[2].ID, modules[2].Version, modules[15].ID, modules[15].Version));

            standIn.PLCType = 0x50;
            Assert.Equal(ResultCode.Unsupport, PLCProtocolTests.Connect(standIn, PLCType.FT1A_24).DownloadFirmwareExpansionModule(Image(0x0120, 10), ExpansionModuleType.AnalogIO, 2));
        }
    }
}
