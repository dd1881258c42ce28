using System.Linq;
using Melnoro.UDPclient;
using Xunit;

namespace Melnoro.Tests.Services
{
    /// <summary>
    /// The UDP search protocol's frame (Melnoro.UDPclient Msg): queries built as KPUDPService builds them, then
    /// read back as a reply would be.
    /// </summary>
    public class UdpMsgTests
    {
        [Fact]
        public void RunQueryFrameRoundTripsWithCrc()
        {
            var query = new Msg();
            query.RunQuery("ifconfig en0 192.168.1.5 netmask 255.255.255.0", true, "0A1B2C3D4E5F");
            query.CRC = query.CRC_Calculate();
            var bytes = query.ToBytes().ToArray();
            Assert.Equal(Msg.HEAD_LEN + query.dlen, bytes.Length);

            var read = new Msg();
            read.FromBytes(bytes);
            Assert.Equal(Msg.Command.CMD_STRING, read.cmd);
            Assert.Equal(Msg.cmdType.CMD_TYPE_QUERY, read.cmd_type);
            Assert.Equal(new byte[] { 0x0A, 0x1B, 0x2C, 0x3D, 0x4E, 0x5F }, read.dest_mac);
            Assert.Equal(query.dlen, read.dlen);
            Assert.Equal(query.CRC, read.CRC);
            Assert.Equal(read.CRC, read.CRC_Calculate());
        }

        [Fact]
        public void FrameWithWrongLengthKeepsOnlyHeader()
        {
            var query = new Msg();
            query.HelloQuery();
            var bytes = query.ToBytes().ToList();
            bytes.Add(0xFF);
            var read = new Msg();
            read.FromBytes(bytes.ToArray());
            Assert.Equal(Msg.Command.CMD_HELLO, read.cmd);
            Assert.Equal((ushort)0, read.CRC);
        }
    }
}
