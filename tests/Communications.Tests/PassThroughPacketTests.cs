using System.Collections.Generic;
using System.Text;
using Communications.HGxGPassThrough;
using Xunit;

namespace Communications.Tests
{
    public class PassThroughPacketTests
    {
        [Fact]
        public void PacketsInAStreamAreSplitByTheirLengthAndGiveTheirDataBack()
        {
            byte[] command = Encoding.ASCII.GetBytes("\u000500FFAC0137\r");
            List<byte> settings = new List<byte> { 0x20, 0x00 };
            Packet first = new Packet(ApplicationDataLayer.Classification.Display, ApplicationDataLayer.ContentID.Maintenance, command);
            Packet second = new Packet(ApplicationDataLayer.Classification.ControlCommands, ApplicationDataLayer.ContentID.ControlCommands, settings);

            List<byte> stream = new List<byte>(first.PacketData);
            stream.AddRange(second.PacketData);
            List<List<byte>> packets = ProtocolConversionModule.BreakIntoPackets(stream);

            Assert.Equal(2, packets.Count);
            Assert.Equal(command, first.Decode(packets[0]));
            Assert.Equal(settings, second.Decode(packets[1]));

            // A doubled DLE taken out of the first packet does not shift the start of the next one.
            Packet doubledDLE = new Packet(ApplicationDataLayer.Classification.Display, ApplicationDataLayer.ContentID.Maintenance, new byte[] { 0x10, 0x10, 0x41, 0x42, 0x43, 0x44 });
            stream = new List<byte>(doubledDLE.PacketData);
            stream.AddRange(second.PacketData);
            packets = ProtocolConversionModule.BreakIntoPackets(stream);
            Assert.Equal(2, packets.Count);
            Assert.Equal(settings, second.Decode(packets[1]));
        }
    }
}
