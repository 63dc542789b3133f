using System;
using System.Collections.Generic;
using Keystone.Protocol.Frame;
using Keystone.Protocol.Phl;

namespace Keystone.Protocol.Dll
{
    /// <summary>
    /// The data link the application layer talks to. It holds the addresses, the sequence
    /// generators and the checksum, and hands sending and receiving to its current
    /// <see cref="SuperState"/>. Every send ends in exactly one OnSucces or OnError.
    /// </summary>
    internal class DataLinkController : IDataLink
    {
        static readonly Utilities.Log.ILog Logger = Utilities.Log.LogManager.GetLog(typeof(DataLinkController));

        private readonly IPhysical _physical;
        private readonly IChecksum _checksum;
        private readonly ISequenceGenerator _sequence;
        private readonly ISequenceGenerator _receiveSequence;
        private readonly object _lock = new object();
        private SuperState _state;
        private KmpFrame _pending;
        private UInt16 _extendedDestination;
        private UInt16 _extendedSource;

        public DataLinkController(IPhysical physical, IChecksum checksum, ISequenceGenerator sequence, ISequenceGenerator receiveSequence, SuperState state)
        {
            _physical = physical;
            _checksum = checksum;
            _sequence = sequence;
            _receiveSequence = receiveSequence;
            _state = state;
            BasicAddress = 0x3F;
            _physical.NewFrame += Receive;
            _physical.OnError += OnPhlError;
        }

        public event Action<KmpFrame> OnSucces;
        public event Action<KmpFrame> OnError;

        public int Timeout
        {
            get { return _physical.Timeout; }
            set { _physical.Timeout = value; }
        }

        /// <summary>
        /// The basic (one byte) address of the meter.
        /// </summary>
        public Byte BasicAddress { get; set; }

        public void Send(List<byte> buffer, FrameType frameType)
        {
            _state.Send(this, buffer, frameType);
        }

        public void PreAmble()
        {
            _physical.PreAmble();
        }

        public void SetBasicAddress(byte destination)
        {
            _state.SetBasicAddress(this, destination);
        }

        public void SetExtendedAddress(ushort destination, ushort source, ExtendedRevision rev)
        {
            _state.SetExtendedAddress(this, destination, source, rev);
        }

        public void SetExtendedAddresses(UInt16 destination, UInt16 source)
        {
            _extendedDestination = destination;
            _extendedSource = source;
        }

        public UInt16 GetExtendedDestination()
        {
            return _extendedDestination;
        }

        public UInt16 GetExtendedSource()
        {
            return _extendedSource;
        }

        public Byte GetSequence()
        {
            return _sequence.Sequence;
        }

        public void IncrementSequence()
        {
            _sequence.Increment();
        }

        public Byte GetReceiveSequence()
        {
            return _receiveSequence.Sequence;
        }

        public void IncrementReceiveSequence()
        {
            _receiveSequence.Increment();
        }

        public UInt16 GetCrc(List<Byte> data)
        {
            return _checksum.CalculateChecksum(data);
        }

        public void SetState(SuperState state)
        {
            _state = state;
        }

        /// <summary>
        /// Stamps the frame, keeps it as the one waiting for a reply and hands it to the physical layer.
        /// </summary>
        public void SendFrame(KmpFrame frame)
        {
            frame.Outgoing = DateTime.Now;
            lock (_lock)
                _pending = frame;
            _physical.Send(frame);
        }

        /// <summary>
        /// Reports the pending frame as failed: a Silent or Loud timeout gives Status Timeout (the
        /// only status that is retried), anything else Nack unless the meter itself said Timeout.
        /// </summary>
        public void OnPhlError(KmpFrame frame)
        {
            if (!Complete(frame))
                return;
            if ((frame.FrameError & (FrameError.SilentTimeout | FrameError.LoudTimeout)) != 0)
                frame.Status = Status.Timeout;
            else if (frame.Status != Status.Timeout)
                frame.Status = Status.Nack;
            Logger.Info("Frame failed: {0} {1}", frame.Status, frame.FrameError);
            if (OnError != null) OnError(frame);
        }

        /// <summary>
        /// Reports the pending frame as answered. A reply whose status is not Ack goes to OnError.
        /// </summary>
        public void FramePassed(KmpFrame frame)
        {
            if (frame.Status != Status.Ack)
            {
                OnPhlError(frame);
                return;
            }
            if (!Complete(frame))
                return;
            if (OnSucces != null) OnSucces(frame);
        }

        /// <summary>
        /// Hands a reply to the state; a reply the state cannot take apart ends the send as an error.
        /// </summary>
        private void Receive(KmpFrame frame)
        {
            try
            {
                _state.ReceiveAsync(this, frame);
            }
            catch (ArgumentException ex)
            {
                Logger.Error(ex);
                frame.FrameError |= FrameError.NotKmpFrame;
                OnPhlError(frame);
            }
        }

        /// <summary>
        /// True once for the pending frame; frames that arrive with nothing pending are dropped.
        /// </summary>
        private bool Complete(KmpFrame frame)
        {
            lock (_lock)
            {
                if (frame != _pending)
                {
                    Logger.Warn("Dropped a frame that no request was waiting for");
                    return false;
                }
                _pending = null;
            }
            frame.Incoming = DateTime.Now;
            return true;
        }
    }
}
