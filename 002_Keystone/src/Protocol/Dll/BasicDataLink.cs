/*
 * Builds basic KMP request frames from the controller's one-byte address and checks the replies.
 * Send adds the address, the APL bytes and the CRC, then hands the frame to SendFrame, which makes
 * it the pending frame. ReceiveAsync accepts a bare ACK, or checks length, CRC and address before
 * unpacking the APL part and calling FramePassed. A rejected reply sets a FrameError flag and goes
 * to OnPhlError. Each path ends in exactly one controller call, and setting an extended address
 * moves the controller to an extended state.
 */
using System;
using System.Collections.Generic;
using Keystone.Protocol.Phl;

namespace Keystone.Protocol.Dll
{
    /// <summary>
    /// The basic KMP data link: [ADR APL... CRChi CRClo]. A reply that is a bare ACK (06) answers
    /// commands that return no data.
    /// </summary>
    internal class BasicDataLink : SuperState
    {
        static readonly Utilities.Log.ILog Logger = Utilities.Log.LogManager.GetLog(typeof(BasicDataLink));

        /// <summary>
        /// No sequence byte is used, so the sequence generators stay untouched. With address 3F and
        /// buffer [10 01], Request becomes [3F 10 01 CRChi CRClo].
        /// </summary>
        public override void Send(DataLinkController context, List<Byte> buffer, Frame.FrameType frameType)
        {
            Frame.KmpFrame frame = new Frame.KmpFrame();
            frame.FrameType = frameType;
            frame.Request.Add(context.BasicAddress);
            frame.Request.AddRange(buffer);

            // The CRC covers address and APL and goes out high byte first.
            UInt16 crc = context.GetCrc(frame.Request);
            frame.Request.Add((Byte)(crc >> 8));
            frame.Request.Add((Byte)crc);

            Logger.Frame(frame.Request, "Sending this datalink frame: ", Utilities.Log.FrameLayer.DLL);
            context.SendFrame(frame);
        }

        public override void ReceiveAsync(DataLinkController context, Frame.KmpFrame frame)
        {
            // A bare ACK carries no address, APL or CRC.
            if (frame.Responce.Count == 1 && frame.Responce[0] == (Byte)SpecialCharacter.ACK)
            {
                frame.Status = Status.Ack;
                frame.AplResponce.Status = Status.Ack;
                context.FramePassed(frame);
                return;
            }

            // Address, CID and two CRC bytes at least.
            if (frame.Responce.Count < 4)
            {
                // The flag is ORed in, so flags set earlier on the frame are kept.
                frame.FrameError |= Frame.FrameError.NotKmpFrame;
                context.OnPhlError(frame);
                return;
            }

            // The CRC is taken over everything except the last two bytes and compared with those
            // bytes read high byte first; a trailer of 12 34 reads as 0x1234.
            UInt16 crc = context.GetCrc(frame.Responce.GetRange(0, frame.Responce.Count - 2));
            UInt16 crcInFrame = (UInt16)(frame.Responce[frame.Responce.Count - 2] << 8 | frame.Responce[frame.Responce.Count - 1]);
            if (crc != crcInFrame)
            {
                Logger.Warn("Got a frame with invalid CRC:\nCalulated: {0}\nIn frame: {1}", crc.ToString("X"), crcInFrame.ToString("X"));
                frame.FrameError |= Frame.FrameError.Checksum;
                context.OnPhlError(frame);
                return;
            }

            // The reply carries the address the request was sent to.
            if (frame.Responce[0] != frame.Request[0])
            {
                Logger.Info("Message is not from the one we wantet to talk to: {0}", frame.Responce[0]);
                frame.FrameError |= Frame.FrameError.DestinationAddress;
                context.OnPhlError(frame);
                return;
            }

            Logger.Frame(frame.Responce, "Received this datalink frame: ", Utilities.Log.FrameLayer.DLL);
            // The range drops the address byte and both CRC bytes. A 6-byte reply [3F 10 a b hi
            // lo] gives the APL part [10 a b].
            frame.AplResponce.ToFrame(frame.Responce.GetRange(1, frame.Responce.Count - 3));
            frame.Status = Status.Ack;
            frame.AplResponce.Status = Status.Ack;
            context.FramePassed(frame);
        }

        /// <summary>
        /// The base call stores the addresses first, so the new state can read them. A revision
        /// other than One or Three leaves the controller in this basic state.
        /// </summary>
        public override void SetExtendedAddress(DataLinkController context, UInt16 destination, UInt16 source, ExtendedRevision rev)
        {
            base.SetExtendedAddress(context, destination, source, rev);
            switch (rev)
            {
                case ExtendedRevision.One:
                    context.SetState(new ExtendedDataLink());
                    break;
                case ExtendedRevision.Three:
                    context.SetState(new ExtendedDataLinkRev3());
                    break;
            }
        }
    }
}
