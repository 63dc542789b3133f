/*
 * Checks the KMP stack's checksum, byte stuffing, retries, address headers and error reporting by
 * putting a FakeMedia under the real data link and communication objects. Each test sets Reply to
 * build an answer from the unstuffed request and then checks the bytes written, the returned
 * Status, and LastError or ErrorList. Basic answers as a basic meter, echoing the address and
 * command, while Rev3 answers with the extended header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Keystone.Protocol;
using Keystone.Protocol.Apl;
using Keystone.Protocol.Dll;
using Keystone.Protocol.Frame;
using Keystone.Utilities.Registers;
using Xunit;

namespace Tests.Keystone
{
    // Rules of the frame, data-link and physical layers, fed through a fake media under the real stack.
    public class KmpRuleTests
    {
        /// <summary>
        /// Truncates each int to a byte so tests can write hex lists without casts.
        /// </summary>
        static byte[] B(params int[] v) => v.Select(x => (byte)x).ToArray();

        // A basic meter at 3F: replies CID + the given data, computed from the request.
        static Func<byte[], byte[]> Basic(Func<List<byte>, IEnumerable<byte>> data) =>
            req => { var r = FakeMedia.Unstuff(req); return FakeMedia.Frame(new[] { r[0], r[1] }.Concat(data(r))); };

        // A rev 3 meter: swaps the addresses, echoes the sequence, gives the status and data.
        static Func<byte[], byte[]> Rev3(byte status, Func<List<byte>, byte> seq = null) =>
            req =>
            {
                var r = FakeMedia.Unstuff(req);
                // The reply header is FE 03, then the request's bytes 4–5 and 2–3 in swapped
                // places, then sequence byte 6 unless seq gives another, then the status.
                var body = new List<byte> { 0xFE, 0x03, r[4], r[5], r[2], r[3], seq == null ? r[6] : seq(r), status };
                // Echoes the request from index 8 up to but not including its two CRC bytes, so a
                // 13-byte list gives indexes 8 to 10.
                body.AddRange(r.GetRange(8, r.Count - 10));
                return FakeMedia.Frame(body);
            };

        [Fact]
        public void Crc_IsCcittWithInitZero()
        {
            // The expected value is the CRC of the nine ASCII digits 1 to 9.
            Assert.Equal(0x31C3, new CrcCcitt().CalculateChecksum(Encoding.ASCII.GetBytes("123456789").ToList()));
        }

        [Fact]
        public void LittleEndianValueShorterThanEightBytes_KeepsItsLowBytesLow()
        {
            // Both paths must read 34 12 low byte first, giving 0x1234 = 4660.
            Assert.Equal(4660m, new KmpRegister(1, 0, 2, 0, new List<byte> { 0x34, 0x12 }, false).ConvertToDecimal());
            var register = new Register();
            register.Value.AddRange(B(0x34, 0x12));
            Assert.Equal(4660m, register.ToDecimal(false));
        }

        [Fact]
        public void GetType_GoesOutAsTheKmpExampleAndTheReplyIsChecked()
        {
            var media = new FakeMedia { Reply = Basic(r => B(0x00, 0x1C, 0x01, 0x02)) };
            var reply = FakeMedia.Communication(media).GetData(new AplFrame(Command.GetType));
            // The request must be exactly 80, address 3F, command 01, CRC 05 8A and 0D; the
            // reply's four data bytes come back as Parameters.
            Assert.Equal(B(0x80, 0x3F, 0x01, 0x05, 0x8A, 0x0D), media.Written.Single());
            Assert.Equal(Status.Ack, reply.Status);
            Assert.Equal(B(0x00, 0x1C, 0x01, 0x02), reply.Parameters);
        }

        [Fact]
        public void Stuffing_RequestEscapesTheFiveSpecialBytes()
        {
            // The bare 06 reply ends the exchange at once; only the written bytes are checked.
            var media = new FakeMedia { Reply = req => B(0x06) };
            FakeMedia.Communication(media).GetData(new AplFrame(Command.PutRegister, B(0x80, 0x40, 0x0D, 0x06, 0x1B, 0x00).ToList()));
            var wire = media.Written.Single();
            // Each of 80 40 0D 06 1B goes out as 1B followed by the byte XOR FF, giving 7F, BF,
            // F2, F9 and E4, while 00 goes out as it is.
            Assert.Equal(B(0x80, 0x3F, 0x11, 0x1B, 0x7F, 0x1B, 0xBF, 0x1B, 0xF2, 0x1B, 0xF9, 0x1B, 0xE4, 0x00), wire.Take(14));
            Assert.Equal(0x0D, wire.Last());
            // Unstuffing gives back the address, the command and the parameters unchanged.
            Assert.Equal(B(0x3F, 0x11, 0x80, 0x40, 0x0D, 0x06, 0x1B, 0x00), FakeMedia.Unstuff(wire).Take(8));
        }

        [Fact]
        public void Destuffing_ReplyGivesTheSpecialBytesBack()
        {
            // Frame stuffs these five bytes in the reply, and the link must destuff them into
            // Parameters.
            var media = new FakeMedia { Reply = Basic(r => B(0x80, 0x40, 0x0D, 0x06, 0x1B)) };
            var reply = FakeMedia.Communication(media).GetData(new AplFrame(Command.ReadEeprom));
            Assert.Equal(Status.Ack, reply.Status);
            Assert.Equal(B(0x80, 0x40, 0x0D, 0x06, 0x1B), reply.Parameters);
        }

        [Fact]
        public void InvalidControlByte_IsANackThatIsNotRetried()
        {
            // The escape 1B is followed by 00. Although two retries are allowed, only one write
            // may occur, and the error must be NotKmpFrame.
            var media = new FakeMedia { Reply = req => B(0x40, 0x3F, 0x01, 0x1B, 0x00, 0x12, 0x34, 0x0D) };
            var com = FakeMedia.Communication(media, retries: 2);
            Assert.Equal(Status.Nack, com.GetData(new AplFrame(Command.GetType)).Status);
            Assert.Single(media.Written);
            Assert.Equal(FrameError.NotKmpFrame, com.LastError.FrameError);
        }

        [Fact]
        public void ReplyTheAplCannotTakeApart_IsANack()
        {
            var media = new FakeMedia { Reply = req => FakeMedia.Frame(B(0x3F, 0x43)) };   // 43 without its sub-command
            var com = FakeMedia.Communication(media);
            Assert.Equal(Status.Nack, com.GetData(new AplFrame(Command.VerifikationClearSWDownloadLogs)).Status);
            Assert.Equal(FrameError.NotKmpFrame, com.LastError.FrameError);
        }

        [Fact]
        public void BareAck_IsAnAck()
        {
            var media = new FakeMedia { Reply = req => B(0x06) };
            var reply = FakeMedia.Communication(media).GetData(new AplFrame(Command.SetClock));
            Assert.Equal(Status.Ack, reply.Status);
            // A lone 06 carries no APL content, so the command stays Unknown.
            Assert.Equal(Command.Unknown, reply.Command);
        }

        [Fact]
        public void WrongCrc_IsANackWithChecksumAndNotRetried()
        {
            // Flips the lowest bit of the byte just before the closing 0D, which is a CRC byte, so
            // the check fails; despite the retries only one write occurs.
            var media = new FakeMedia { Reply = req => { var f = Basic(r => B(0x01))(req); f[f.Length - 2] ^= 0x01; return f; } };
            var com = FakeMedia.Communication(media, retries: 2);
            Assert.Equal(Status.Nack, com.GetData(new AplFrame(Command.GetType)).Status);
            Assert.Single(media.Written);
            Assert.Equal(FrameError.Checksum, com.LastError.FrameError);
        }

        [Fact]
        public void SilentTimeout_IsRetriedAndLeavesOtherErrorsInTheList()
        {
            // Replaces byte 3 of the wire frame, the first data byte, with 55, so the first
            // exchange fails its CRC.
            var media = new FakeMedia { Reply = req => FakeMedia.Frame(B(0x3F, 0x01, 0x00, 0x00)).Select((b, i) => i == 3 ? (byte)0x55 : b).ToArray() };
            var com = FakeMedia.Communication(media, timeout: 100, retries: 2);
            com.GetData(new AplFrame(Command.GetType));           // a CRC error first
            // Silence from here on. With two retries there are three timed-out tries, which makes
            // 4 writes with the earlier one, and TimeoutCallback runs once per try.
            media.Reply = req => new byte[0];
            int callbacks = 0;
            com.TimeoutCallback = () => callbacks++;
            var started = DateTime.Now;
            var reply = com.GetData(new AplFrame(Command.GetType));
            Assert.Equal(Status.Timeout, reply.Status);
            Assert.Equal(4, media.Written.Count);
            Assert.Equal(3, callbacks);
            // The 280 ms bound sits below the 300 ms of three full 100 ms waits.
            Assert.True(DateTime.Now - started >= TimeSpan.FromMilliseconds(280));
            Assert.Equal(FrameError.SilentTimeout, com.LastError.FrameError);
            // The timeout becomes LastError, while the earlier checksum error is the only entry
            // left in ErrorList.
            Assert.Equal(FrameError.Checksum, com.ErrorList.Single().FrameError);
        }

        [Fact]
        public void PartReply_IsALoudTimeout()
        {
            // Start byte, address and command but no end byte: some bytes arrived but no frame
            // completed, which gives LoudTimeout rather than SilentTimeout.
            var media = new FakeMedia { Reply = req => B(0x40, 0x3F, 0x01) };
            var com = FakeMedia.Communication(media, timeout: 100);
            Assert.Equal(Status.Timeout, com.GetData(new AplFrame(Command.GetType)).Status);
            Assert.Equal(FrameError.LoudTimeout, com.LastError.FrameError);
        }

        [Fact]
        public void MediaError_EndsTheSendOnceWithAnError()
        {
            var media = new FakeMedia();
            // Fail runs inside Write, so SerialError fires during the send.
            media.Reply = req => { media.Fail(); return new byte[0]; };
            var link = DataLinkFactory.GetDataLink(media, 100);
            int errors = 0, succes = 0;
            link.OnError += f => errors++;
            link.OnSucces += f => succes++;
            link.Send(B(0x01).ToList(), FrameType.Sync);
            // 250 ms is past the 100 ms timeout, so a later timeout or a success would also have
            // been counted.
            Thread.Sleep(250);
            Assert.Equal((1, 0), (errors, succes));
        }

        [Fact]
        public void FrameWithNothingPending_IsDropped()
        {
            var media = new FakeMedia { Reply = Basic(r => B(0x07)) };
            var link = DataLinkFactory.GetDataLink(media, 100);
            var frames = new List<KmpFrame>();
            link.OnError += frames.Add;
            link.OnSucces += frames.Add;
            // Delivered before Send with data 09; only the reply to the send, with data 07, may
            // reach the handlers.
            media.Deliver(FakeMedia.Frame(B(0x3F, 0x01, 0x09)));
            link.Send(B(0x01).ToList(), FrameType.Sync);
            Assert.Equal(B(0x07), frames.Single().AplResponce.Parameters);
            // The frame carries the request it answers, which starts with address 3F and the 01
            // that was sent.
            Assert.Equal(B(0x3F, 0x01), frames[0].Request.Take(2));
        }

        [Fact]
        public void Rev3_AddressesAndSequence()
        {
            var media = new FakeMedia { Reply = Rev3(1) };
            var com = FakeMedia.Communication(media);
            com.SetExtendedAddress(0x1234, 0x0042, ExtendedRevision.Three);
            com.GetData(new AplFrame(Command.GetType));
            var reply = com.GetData(new AplFrame(Command.GetSerialNo, B(0x05).ToList()));
            // The first request unstuffs to FE 03, the two set addresses 12 34 and 00 42, sequence
            // 00, a 00 byte and command 01.
            Assert.Equal(B(0xFE, 0x03, 0x12, 0x34, 0x00, 0x42, 0x00, 0x00, 0x01), FakeMedia.Unstuff(media.Written[0]).Take(9));
            // The second request carries sequence 01.
            Assert.Equal(0x01, FakeMedia.Unstuff(media.Written[1])[6]);
            Assert.Equal(Status.Ack, reply.Status);
            Assert.Equal(Command.GetSerialNo, reply.Command);
            // Rev3 echoes the request's data, so the 05 sent with GetSerialNo comes back as
            // Parameters.
            Assert.Equal(B(0x05), reply.Parameters);
        }

        [Fact]
        public void Rev3_SequenceMismatch_IsANack()
        {
            // The reply's sequence is one more than the request's, which gives a SequenceNumber
            // Nack that is not retried even though one retry is allowed.
            var media = new FakeMedia { Reply = Rev3(1, r => (byte)(r[6] + 1)) };
            var com = FakeMedia.Communication(media, retries: 1);
            com.SetExtendedAddress(0x1234, 0x0042, ExtendedRevision.Three);
            Assert.Equal(Status.Nack, com.GetData(new AplFrame(Command.GetType)).Status);
            Assert.Equal(FrameError.SequenceNumber, com.LastError.FrameError);
            Assert.Single(media.Written);
        }

        [Fact]
        public void Rev3_NackStatus_IsANack()
        {
            // Status byte 0 in the reply gives a Nack, and that status is recorded in LastError.
            var media = new FakeMedia { Reply = Rev3(0) };
            var com = FakeMedia.Communication(media);
            com.SetExtendedAddress(0x1234, 0x0042, ExtendedRevision.Three);
            Assert.Equal(Status.Nack, com.GetData(new AplFrame(Command.GetType)).Status);
            Assert.Equal(Status.Nack, com.LastError.Status);
        }

        [Fact]
        public void Rev3_AccessAlone_GoesThroughOnError()
        {
            // Status byte 4 also ends as a Nack and still leaves a LastError.
            var media = new FakeMedia { Reply = Rev3(4) };
            var com = FakeMedia.Communication(media);
            com.SetExtendedAddress(0x1234, 0x0042, ExtendedRevision.Three);
            Assert.Equal(Status.Nack, com.GetData(new AplFrame(Command.GetType)).Status);
            Assert.NotNull(com.LastError);
        }

        [Fact]
        public void Rev3_ReplyShorterThanHeaderAndCrc_IsNotAKmpFrame()
        {
            // Seven header bytes with no status byte and no data, followed only by the CRC.
            var media = new FakeMedia { Reply = req => { var r = FakeMedia.Unstuff(req); return FakeMedia.Frame(new[] { (byte)0xFE, (byte)0x03, r[4], r[5], r[2], r[3], r[6] }); } };
            var com = FakeMedia.Communication(media);
            com.SetExtendedAddress(0x1234, 0x0042, ExtendedRevision.Three);
            Assert.Equal(Status.Nack, com.GetData(new AplFrame(Command.GetType)).Status);
            Assert.Equal(FrameError.NotKmpFrame, com.LastError.FrameError);
        }

        [Fact]
        public void AddressChanges_MoveBetweenTheDataLinks()
        {
            var media = new FakeMedia { Reply = req => B(0x06) };
            var com = FakeMedia.Communication(media);
            com.SetExtendedAddress(0x1234, 0x0042, ExtendedRevision.One);
            com.GetData(new AplFrame(Command.GetType));
            com.SetExtendedAddress(0x1234, 0x0042, ExtendedRevision.Three);
            com.GetData(new AplFrame(Command.GetType));
            com.SetBasicAddress(0x7F);
            com.GetData(new AplFrame(Command.GetType));
            // Bare 06 replies ack every send. The first two unstuffed bytes show each address
            // mode's header: FE 01 for revision One, FE 03 for revision Three, then 7F and command
            // 01 after SetBasicAddress.
            Assert.Equal(new[] { 0xFE01, 0xFE03, 0x7F01 }, media.Written.Select(w => FakeMedia.Unstuff(w)).Select(u => u[0] << 8 | u[1]));
        }
    }
}
