/*
 * Checks KMPDataFrame on its own, without a port: CRC placement, byte stuffing with its reverse,
 * and CRC failure.
 */
using System.Collections.Generic;
using Mideno.PRIVITIA.Protocol;
using Xunit;

namespace Tests.Protocol
{
    public class KMPDataFrameTests
    {
        [Fact]
        public void RequestCarriesBigEndianCcittCrc()
        {
            var frame = new KMPDataFrame(0x80, 0x3F, 0x02, new List<byte>(), 0x0D);

            // Start byte, address and CID come first, then the CRC with the high byte first, then
            // the stop byte.
            Assert.Equal(new byte[] { 0x80, 0x3F, 0x02, 0x35, 0xE9, 0x0D }, frame.GetCommBuffer());
        }

        [Fact]
        public void ControlBytesAreStuffedAndUnstuffed()
        {
            var data = new List<byte> { 0x80, 0x40, 0x0D, 0x06, 0x1B, 0x55 };
            var wire = new KMPDataFrame(0x40, 0x3F, 0x10, data, 0x0D).GetCommBuffer();

            // Each control byte becomes 0x1B followed by its XOR 0xFF, so 0x80 becomes 1B 7F and
            // 0x1B becomes 1B E4, which gives eleven bytes with 0x55.
            Assert.Equal(new byte[] { 0x1B, 0x7F, 0x1B, 0xBF, 0x1B, 0xF2, 0x1B, 0xF9, 0x1B, 0xE4, 0x55 }, wire.GetRange(3, 11));
            // no control byte is left inside the frame
            Assert.DoesNotContain(wire.GetRange(1, wire.Count - 2), b => b == 0x80 || b == 0x40 || b == 0x0D || b == 0x06);

            var reply = new KMPDataFrame(wire);
            Assert.True(reply.CRC);
            Assert.Equal(0x10, reply.CID);
            Assert.Equal(data, reply.Data);
        }

        [Fact]
        public void CorruptedOrShortReplyFailsCrc()
        {
            var wire = new KMPDataFrame(0x40, 0x3F, 0x01, new List<byte> { 0x00, 0x21, 0x01, 0x02 }, 0x0D).GetCommBuffer();
            // Index 4 is the second data byte, 0x21, since none of the data needs stuffing.
            wire[4] ^= 0x01;

            Assert.False(new KMPDataFrame(wire).CRC);
            // A four-byte frame has no room for a CRC, so it must fail too.
            Assert.False(new KMPDataFrame(new List<byte> { 0x40, 0x3F, 0x01, 0x0D }).CRC);
        }
    }
}
