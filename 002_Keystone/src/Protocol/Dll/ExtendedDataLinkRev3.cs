using System;
using System.Collections.Generic;

namespace Keystone.Protocol.Dll
{
    /// <summary>
    /// Datalinklayers depicted in the technical layout. For use with the <see cref="DataLinkController"/> class.
    /// </summary>
    internal class ExtendedDataLinkRev3 : SuperState
    {
        private const Byte ExtendedIndikator = 0xFE;
        private const Byte VersionIndikator = 0x03;
        private const Byte Zero = 0x00;

        static readonly Utilities.Log.ILog Logger = Utilities.Log.LogManager.GetLog(typeof(ExtendedDataLinkRev3));

        /// <summary>
        /// Builds the KMPFrame to transmit with the extended type box. 
        /// </summary>
        /// <param name="context"><see cref="DataLinkController"/> class</param>
        /// <param name="buffer">The bytes inserted into the dataarea of the frame</param>
        /// <param name="frameType">The DLL frametype of the frame</param>
        public override void Send(DataLinkController context, List<Byte> buffer, Frame.FrameType frameType)
        {
            Frame.KmpFrame frame = new Frame.KmpFrame();

            //Write frametype for bookkeeping
            frame.FrameType = frameType;

            // Magic byte
            frame.Request.Add(ExtendedIndikator);
            // DataLinkRev 3
            frame.Request.Add(VersionIndikator);

            //Insert the communications partner
            UInt16 temp = context.GetExtendedDestination();
            // The destination address goes out high byte first, so 0x1234 is sent as 0x12 then
            // 0x34.
            frame.Request.Add((Byte)(temp >> 8));
            frame.Request.Add((Byte)temp);
            //Insert this devices address
            temp = context.GetExtendedSource();
            frame.Request.Add((Byte)(temp >> 8));
            frame.Request.Add((Byte)temp);
            //Insert the current sequence
            frame.Request.Add(context.GetSequence());
            // The sequence is read before it is incremented, so this frame carries the current
            // value and the next frame gets the one after.
            context.IncrementSequence();
            //Insert length of APLframe
            frame.Request.Add(Zero);
            frame.Request.AddRange(buffer.GetRange(0, buffer.Count));

            //Calculate and insert the CRC of the complete packet.
            temp = context.GetCrc(frame.Request);
            frame.Request.Add((Byte)(temp >> 8));
            frame.Request.Add((Byte)temp);

            Logger.Frame(frame.Request,"Sending this datalink frame: ", Utilities.Log.FrameLayer.EXTDLL);
            //Set timestamps and expose the event
            context.SendFrame(frame);
        }

        /// <summary>
        /// Handles replys from the meter.
        /// </summary>
        /// <param name="context"><see cref="DataLinkController"/> class</param>
        /// <param name="frame">The datalinkframe</param>
        public override void ReceiveAsync(DataLinkController context, Frame.KmpFrame frame)
        {
            //If the framelength is less then this we have to throw it away
            if (frame.Responce.Count < 10)
            {
                frame.FrameError = Frame.FrameError.NotKmpFrame;
                context.OnPhlError(frame);
                return;
            }

            // Calculate and check CRC
            UInt16 crc = context.GetCrc(frame.Responce.GetRange(0, frame.Responce.Count - 2));
            UInt16 crcInFrame = (UInt16)(frame.Responce[frame.Responce.Count - 2] << 8 | frame.Responce[frame.Responce.Count - 1]);
            if (crc != crcInFrame)
            {
                Logger.Warn("Got a frame with invalid CRC:\nCalulated: {0}\nIn frame: {1}", crc.ToString("X"), crcInFrame.ToString("X"));
                frame.FrameError |= Frame.FrameError.Checksum;
                context.OnPhlError(frame);
                return;
            }

            Boolean sendResponsError = false;
            // Check if the meter is talking extended and the protocol version matches our.
            if (frame.Responce[0] != ExtendedIndikator)
            {
                Logger.Info("Meter is not talking extended KMP");
                frame.FrameError |= Frame.FrameError.NotExtended;
                context.OnPhlError(frame);
                return;
            }
            else if (frame.Responce[1] != VersionIndikator)
            {
                Logger.Info("Meter is not talking our version of extended KMP");
                frame.FrameError |= Frame.FrameError.NotExtended;
                context.OnPhlError(frame);
                return;
            }

            // Check of the frame is ment for us
            if ((UInt16)(frame.Responce[2] << 8 | frame.Responce[3]) != context.GetExtendedSource())
            {
                Logger.Info("Message is not for us: {0}", (UInt16)(frame.Responce[2] << 8 | frame.Responce[3]));
                frame.FrameError |= Frame.FrameError.SourceAddress;
                sendResponsError = true;
            }
            // Bytes 4-5 of a reply must equal the address we sent to.
            if ((UInt16)(frame.Responce[4] << 8 | frame.Responce[5]) != context.GetExtendedDestination())
            {
                Logger.Info("Message is not from the one we wantet to talk to");
                frame.FrameError |= Frame.FrameError.DestinationAddress;
                sendResponsError = true;
            }

            // Check that the sequence number is correct
            if (frame.Responce[6] != frame.Request[6])
            {
                Logger.Info("Frame received out of sequence. Expected: {0} Got: {1}", context.GetReceiveSequence(), frame.Responce[6]);
                frame.FrameError |= Frame.FrameError.SequenceNumber;
                sendResponsError = true;
            }


            // The receive sequence advances even when an address or sequence check failed above.
            context.IncrementReceiveSequence();

            // Check for ACK/NACK and copy payload into APL
            switch ((ExtendedStatusRev3)frame.Responce[7])
            {
                case ExtendedStatusRev3.Nack:
                    {
                        frame.Status = Status.Nack;
                        sendResponsError = true;
                        break;
                    }
                case ExtendedStatusRev3.Ack:
                // Ack with the Access bit set is treated like a plain Ack. The payload runs from
                // byte 8 up to the two CRC bytes, so a 12-byte frame carries 2 payload bytes.
                case ExtendedStatusRev3.Ack | ExtendedStatusRev3.Access:
                    {
                        frame.Status = Status.Ack;
                        frame.AplResponce.Status = Status.Ack;
                        frame.AplResponce.ToFrame(frame.Responce.GetRange(8, (frame.Responce.Count - 8) - 2));
                        break;
                    }
                // Access on its own sets no status, so the controller reports the frame as an
                // error (Nack).
                case ExtendedStatusRev3.Access:
                    {
                        break;
                    }

            }

            // Address, sequence and Nack problems are collected first and reported once, so the
            // status byte is still parsed for every frame.
            if (sendResponsError)
            {
                context.OnPhlError(frame);
            }
            else
                context.FramePassed(frame);
        }

        public override void SetBasicAddress(DataLinkController context, Byte address)
        {
            base.SetBasicAddress(context, address);
            // Setting a basic address moves the controller to the basic data link state.
            context.SetState(new BasicDataLink());
        }

        public override void SetExtendedAddress(DataLinkController context, UInt16 destination, UInt16 source, ExtendedRevision rev)
        {
            base.SetExtendedAddress(context, destination, source, rev);
            // Only revision One changes state; revision Three keeps this instance.
            switch (rev)
            {
                case ExtendedRevision.One:
                    context.SetState(new ExtendedDataLink());
                    break;
                case ExtendedRevision.Three:
                    break;
            }
        }
    }
}
