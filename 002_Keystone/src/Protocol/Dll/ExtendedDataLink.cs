/*
 * Builds and checks revision 1 extended KMP frames using the controller's extended addresses and
 * send sequence. Send writes the header, the APL bytes and the CRC, and moves the send sequence
 * on. ReceiveAsync rejects a reply at once when its length, CRC or FE 01 header is wrong.
 * Otherwise it collects address, sequence and status mismatches as flags and makes a single
 * OnPhlError or FramePassed call. The address setters switch the controller to the basic state or
 * to the revision 3 state.
 */
using System;
using System.Collections.Generic;

namespace Keystone.Protocol.Dll
{
    /// <summary>
    /// Extended data link, revision 1. Same layout as revision 3 with version byte 01:
    /// request FE 01 dst(2) src(2) seq 00 APL CRC(2); reply FE 01 src(2) dst(2) seq status APL CRC(2),
    /// status as <see cref="ExtendedStatusV1"/>.
    /// </summary>
    internal class ExtendedDataLink : SuperState
    {
        private const Byte ExtendedIndikator = 0xFE;
        private const Byte VersionIndikator = 0x01;
        private const Byte Zero = 0x00;

        static readonly Utilities.Log.ILog Logger = Utilities.Log.LogManager.GetLog(typeof(ExtendedDataLink));

        public override void Send(DataLinkController context, List<Byte> buffer, Frame.FrameType frameType)
        {
            Frame.KmpFrame frame = new Frame.KmpFrame();
            frame.FrameType = frameType;
            frame.Request.Add(ExtendedIndikator);
            frame.Request.Add(VersionIndikator);
            UInt16 temp = context.GetExtendedDestination();
            frame.Request.Add((Byte)(temp >> 8));
            frame.Request.Add((Byte)temp);
            temp = context.GetExtendedSource();
            frame.Request.Add((Byte)(temp >> 8));
            frame.Request.Add((Byte)temp);
            // The current sequence value goes into byte 6 before the increment, so the next send
            // carries the next value; the reply check reads it back from Request[6].
            frame.Request.Add(context.GetSequence());
            context.IncrementSequence();
            // The status byte of a request is always 00.
            frame.Request.Add(Zero);
            frame.Request.AddRange(buffer);

            // The CRC covers everything from FE through the APL bytes and is appended high byte
            // first.
            temp = context.GetCrc(frame.Request);
            frame.Request.Add((Byte)(temp >> 8));
            frame.Request.Add((Byte)temp);

            Logger.Frame(frame.Request, "Sending this datalink frame: ", Utilities.Log.FrameLayer.EXTDLL);
            context.SendFrame(frame);
        }

        public override void ReceiveAsync(DataLinkController context, Frame.KmpFrame frame)
        {
            // Header of 8 bytes and the CRC.
            if (frame.Responce.Count < 10)
            {
                // Plain assignment replaces any flags already on the frame, unlike the ORed flags
                // below.
                frame.FrameError = Frame.FrameError.NotKmpFrame;
                context.OnPhlError(frame);
                return;
            }

            UInt16 crc = context.GetCrc(frame.Responce.GetRange(0, frame.Responce.Count - 2));
            UInt16 crcInFrame = (UInt16)(frame.Responce[frame.Responce.Count - 2] << 8 | frame.Responce[frame.Responce.Count - 1]);
            if (crc != crcInFrame)
            {
                Logger.Warn("Got a frame with invalid CRC:\nCalulated: {0}\nIn frame: {1}", crc.ToString("X"), crcInFrame.ToString("X"));
                frame.FrameError |= Frame.FrameError.Checksum;
                context.OnPhlError(frame);
                return;
            }

            if (frame.Responce[0] != ExtendedIndikator || frame.Responce[1] != VersionIndikator)
            {
                Logger.Info("Meter is not talking our version of extended KMP");
                frame.FrameError |= Frame.FrameError.NotExtended;
                context.OnPhlError(frame);
                return;
            }

            Boolean sendResponsError = false;
            // The address positions are swapped against the request: reply bytes 2–3 must equal
            // the controller's extended source, and bytes 4–5 its destination.
            if ((UInt16)(frame.Responce[2] << 8 | frame.Responce[3]) != context.GetExtendedSource())
            {
                frame.FrameError |= Frame.FrameError.SourceAddress;
                sendResponsError = true;
            }
            if ((UInt16)(frame.Responce[4] << 8 | frame.Responce[5]) != context.GetExtendedDestination())
            {
                frame.FrameError |= Frame.FrameError.DestinationAddress;
                sendResponsError = true;
            }
            if (frame.Responce[6] != frame.Request[6])
            {
                Logger.Info("Frame received out of sequence. Expected: {0} Got: {1}", frame.Request[6], frame.Responce[6]);
                frame.FrameError |= Frame.FrameError.SequenceNumber;
                sendResponsError = true;
            }
            // The receive sequence advances for every reply that passed the CRC and header checks,
            // including one with an address or sequence mismatch.
            context.IncrementReceiveSequence();

            // The status is still read after a mismatch. An Ack with a wrong address fills
            // AplResponce but is reported through OnPhlError.
            switch ((ExtendedStatusV1)frame.Responce[7])
            {
                case ExtendedStatusV1.Ack:
                    frame.Status = Status.Ack;
                    frame.AplResponce.Status = Status.Ack;
                    // Drops the 8-byte header and the 2 CRC bytes; a 12-byte reply yields 2 APL
                    // bytes, and a 10-byte reply yields none.
                    frame.AplResponce.ToFrame(frame.Responce.GetRange(8, frame.Responce.Count - 10));
                    break;
                case ExtendedStatusV1.Timeout:
                    // OnPhlError keeps this Timeout status; other failures become Nack there.
                    frame.Status = Status.Timeout;
                    sendResponsError = true;
                    break;
                default:
                    frame.Status = Status.Nack;
                    sendResponsError = true;
                    break;
            }

            if (sendResponsError)
                context.OnPhlError(frame);
            else
                context.FramePassed(frame);
        }

        public override void SetBasicAddress(DataLinkController context, Byte address)
        {
            base.SetBasicAddress(context, address);
            // Switches to the basic state only after the base call has stored the address.
            context.SetState(new BasicDataLink());
        }

        public override void SetExtendedAddress(DataLinkController context, UInt16 destination, UInt16 source, ExtendedRevision rev)
        {
            base.SetExtendedAddress(context, destination, source, rev);
            // Revision One keeps this state.
            if (rev == ExtendedRevision.Three)
                context.SetState(new ExtendedDataLinkRev3());
        }
    }
}
