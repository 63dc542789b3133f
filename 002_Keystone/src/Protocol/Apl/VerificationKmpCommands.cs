/*
 * Sends the verification requests: pulse setup and pulse value reads, immediate register reads,
 * temperature adjust steps, init and self test, a pulse output test, log clearing and a RAM write.
 * Most methods send one frame through the shared ICommunication and read fixed reply offsets into
 * ref or out parameters, on Ack only. Otherwise those parameters keep their sentinel or incoming
 * values. PulseValueSync alone changes a setting of the shared link: it swaps the Timeout for its
 * call and puts the old value back once GetData returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Keystone.Utilities.Log;

namespace Keystone.Protocol.Apl
{
    public class VerificationKmpCommands
    {
        #region logging
        private static readonly ILog Logger = LogManager.GetLog(typeof(VerificationKmpCommands));
        #endregion

        private ICommunication _kmpCommunication;

        public VerificationKmpCommands(ICommunication communication)
        {
            _kmpCommunication = communication;
        }

        public Status PulseSetup(ref uint serNo, ref ushort up, ref ushort ft, ref ushort bt, ref byte vm, ref ushort pdv, ref ushort pde, ref ushort mt, ref uint rov, ref uint roe)
        {
            AplFrame frame = new AplFrame(Command.VerifikationPulseSetup);

            AplFrame response = _kmpCommunication.GetData(frame);

            // The reply layout read on Ack is serNo at 0 (4 bytes); up, ft and bt at 4, 6 and 8;
            // vm as the single byte at 10; pdv, pde and mt at 11, 13 and 15; rov and roe at 17 and
            // 21. That is 25 bytes in all. On any other status every ref argument keeps the
            // caller's value.
            if (response.Status == Status.Ack)
            {
                serNo = response.Parameters.ToUInt(0);
                up = response.Parameters.ToUShort(4);
                ft = response.Parameters.ToUShort(6);
                bt = response.Parameters.ToUShort(8);
                vm = response.Parameters[10];
                pdv = response.Parameters.ToUShort(11);
                pde = response.Parameters.ToUShort(13);
                mt = response.Parameters.ToUShort(15);
                rov = response.Parameters.ToUInt(17);
                roe = response.Parameters.ToUInt(21);
            }
            return response.Status;
        }

        #region process
        public Status PulseValueSync(int timeout, uint serNo, ref byte meterMode, out uint vh, out uint eh)
        {
            AplFrame frame = new AplFrame(Command.VerifikationPulseValueSync);
            frame.AddParameter(serNo);
            frame.AddParameter(meterMode);

            vh = 0;
            eh = 0;
            
            // The timeout passed in applies to this one request. The previous value is saved here
            // and restored at the end, so later calls on the same link use it again.
            int old = _kmpCommunication.Timeout;
            _kmpCommunication.Timeout = timeout;
            AplFrame response = _kmpCommunication.GetData(frame);
            
            if (response.Status == Status.Ack)
            {
                // Only a first reply byte of 255 makes the method read vh from bytes 1 to 4, and
                // eh from byte 5 when the reply is longer than five bytes. For any other mode
                // byte, vh and eh stay 0.
                if (response.Parameters[0] == 255)
                {
                    vh = response.Parameters.ToUInt(1);
                    if (response.Parameters.Count > 5)
                        eh = response.Parameters.ToUInt(5);
                }

                // meterMode is overwritten with the reply's first byte on every Ack, whether or
                // not it was 255.
                meterMode = response.Parameters[0];                                
            }
            _kmpCommunication.Timeout = old;
            return response.Status;
        }

        public Status PulseValueAsync(uint serNo, ref byte meterMode, out uint vh, out uint eh)
        {
            // Same request and parsing as PulseValueSync, but under its own command and with the
            // link's current timeout left unchanged.
            AplFrame frame = new AplFrame(Command.VerifikationPulseValueAsync);
            frame.AddParameter(serNo);
            frame.AddParameter(meterMode);

            vh = 0;
            eh = 0;

            AplFrame response = _kmpCommunication.GetData(frame);

            if (response.Status == Status.Ack)
            {
                if (response.Parameters[0] == 255)
                {
                    vh = response.Parameters.ToUInt(1);
                    if (response.Parameters.Count > 5)
                        eh = response.Parameters.ToUInt(5);
                }

                meterMode = response.Parameters[0];
            }           

            return response.Status;
        }
        #endregion


        public Status GetRegisterImmediately(List<ushort> registerIds, out uint timestamp, List<byte> responses)
        {
            // Up to eight ids are allowed, so an empty list is accepted. The count byte goes
            // before the ids, so three ids send 3 followed by the three ids.
            if (registerIds.Count > 8) throw new ArgumentOutOfRangeException("Can only get 8 ids at a time");

            AplFrame frame = new AplFrame(Command.VerifikationGetRegisterImmediately);
            frame.AddParameter((byte)registerIds.Count);
            frame.AddParameter(registerIds);

          
            // UInt32.MaxValue marks that no timestamp arrived.
            timestamp = UInt32.MaxValue;

            AplFrame response = _kmpCommunication.GetData(frame);
            if (response.Status == Status.Ack)
            {
                timestamp = response.Parameters.ToUInt(0);
                // The first four reply bytes are the timestamp. Everything after them is appended
                // raw to responses, leaving per-register decoding to the caller.
                responses.AddRange(response.Parameters.GetRange(4, response.Parameters.Count - 4));
            }

            return response.Status;
        }

        public Status TempAutoAdjust(uint TmTrue, uint ToTrue, byte ToT, out ushort ZeroAdj, out ushort GainAdj, out ushort TmMeas, out ushort ToMeas)
        {
            AplFrame frame = new AplFrame(Command.VerifikationTempAutoAdjust);
            frame.AddParameter(TmTrue);
            frame.AddParameter(ToTrue);
            frame.AddParameter(ToT);

            // All four outputs start at 0 and are set from reply offsets 0, 2, 4 and 6 only on
            // Ack.
            ToMeas = TmMeas = GainAdj = ZeroAdj = 0;

            AplFrame response = _kmpCommunication.GetData(frame);
            if (response.Status == Status.Ack)
            {
                ZeroAdj = response.Parameters.ToUShort(0);
                GainAdj = response.Parameters.ToUShort(2);
                TmMeas = response.Parameters.ToUShort(4);
                ToMeas = response.Parameters.ToUShort(6);

            }
            return response.Status;
        }

        public Status TempAutoPerform(byte ToT, out ushort TmMeas, out ushort ToMeas)
        {
            AplFrame frame = new AplFrame(Command.VerifikationTempAutoPerfrom);
            frame.AddParameter(ToT);

            ToMeas = TmMeas = 0;

            AplFrame response = _kmpCommunication.GetData(frame);
            if (response.Status == Status.Ack)
            {
                TmMeas = response.Parameters.ToUShort(0);
                ToMeas = response.Parameters.ToUShort(2);
            }
            return response.Status;
        }

        public Status DefaultInit(out ushort meterStatus)
        {
            AplFrame frame = new AplFrame(Command.VerifikationDefaultInit);

            // UInt16.MaxValue marks a missing meter status, as in SelfTest.
            meterStatus = UInt16.MaxValue;

            AplFrame response = _kmpCommunication.GetData(frame);
            if (response.Status == Status.Ack)
            {
                meterStatus = response.Parameters.ToUShort(0);
            }
            return response.Status;
        }

        public Status SelfTest(out ushort meterStatus)
        {
            AplFrame frame = new AplFrame(Command.VerifikationSelfTest);

            meterStatus = UInt16.MaxValue;

            AplFrame response = _kmpCommunication.GetData(frame);
            if (response.Status == Status.Ack)
            {
                meterStatus = response.Parameters.ToUShort(0);
            }
            return response.Status;
        }

        /// <summary>
        /// Both pulse counts go out as single bytes; the reply is not parsed.
        /// </summary>
        public Status PulseOutTest(byte NoPulsesPin1, byte NoPulsesPin2)
        {
            AplFrame frame = new AplFrame(Command.VerifikationPulseOutTest);
            frame.AddParameter(NoPulsesPin1);
            frame.AddParameter(NoPulsesPin2);

            AplFrame response = _kmpCommunication.GetData(frame);

            return response.Status;
        }

        public Status ClearSWDownloadLogs()
        {
            AplFrame frame = new AplFrame(Command.VerifikationClearSWDownloadLogs);

            AplFrame response = _kmpCommunication.GetData(frame);

            return response.Status;
        }

        /// <summary>
        /// The password, address, byte count and data go out in that order. NoBytes is sent as
        /// given and is not compared with data.Count.
        /// </summary>
        public Status WriteLCDRam(ushort password, uint Address, byte NoBytes, List<byte> data)
        {
            AplFrame frame = new AplFrame(Command.VerifikationWriteRam);
            frame.AddParameter(password);
            frame.AddParameter(Address);
            frame.AddParameter(NoBytes);
            frame.AddParameter(data);

            AplFrame response = _kmpCommunication.GetData(frame);

            return response.Status;
        }
    }
}
