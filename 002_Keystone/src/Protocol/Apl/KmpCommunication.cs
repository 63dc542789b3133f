using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Keystone.Protocol.Dll;
using Keystone.Protocol.Frame;
using Keystone.Protocol.Phl;
using Keystone.Utilities.Log;

namespace Keystone.Protocol.Apl
{
    /// <summary>
    /// Builds the serial stack: port at 8N1, a 1024-byte async reader, the data link, and then the
    /// communication object.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class KmpCommunicationFactory
    {
        public static KmpCommunication GetKmpCommunication(string portName, int timeout, uint retries)
        {
            // The default overload uses 1200 baud.
            var serialPort = new SerialPort(portName, 1200, Parity.None, 8, StopBits.One);
            var serialMedia = new SerialAsyncRead(serialPort, 1024);
            IDataLink dataLink = DataLinkFactory.GetDataLink(serialMedia, timeout);


            return new KmpCommunication(dataLink, serialMedia, retries);
        }

        public static KmpCommunication GetKmpCommunication(string portName, int timeout, uint retries, int baud)
        {
            var serialPort = new SerialPort(portName, baud, Parity.None, 8, StopBits.One);
            var serialMedia = new SerialAsyncRead(serialPort, 1024);
            IDataLink dataLink = DataLinkFactory.GetDataLink(serialMedia, timeout);


            return new KmpCommunication(dataLink, serialMedia, retries);
        }
    }

    /// <summary>
    /// Synchronous request/response over a data link whose success and error events complete the
    /// pending send. Asynchronous frames are queued in FrameList, and address changes wait on a
    /// countdown of outstanding sends.
    /// </summary>
    public class KmpCommunication : ICommunication
    {
        private static readonly ILog Logger = LogManager.GetLog(typeof (KmpCommunication));
        private readonly IDataLink _dataLink;
        /// <summary>
        /// The AutoResetEvent wakes exactly one GetData wait for each sync answer or sync error.
        /// </summary>
        private readonly EventWaitHandle _waitHandle = new AutoResetEvent(false);
        /// <summary>
        /// The ManualResetEvent is cleared while a sync exchange is running, so async Send blocks
        /// until that exchange ends.
        /// </summary>
        private readonly EventWaitHandle _asyncWaitHandle = new ManualResetEvent(false);
        /// <summary>
        /// Counts outstanding transmissions. SetBasicAddress/SetExtendedAddress wait until it
        /// reaches zero.
        /// </summary>
        private readonly CountdownEvent _changeAddressWait = new CountdownEvent(0);
        private int _retryCounter;
        private AplFrame _respV2;
        private KmpFrame _lastError;
        private KmpFrame _lastFrame;

        /// <summary>
        /// KmpCommunication constructor: 
        /// Subscribes to the success and error events of the given datalink
        /// </summary>
        public KmpCommunication(IDataLink dataLink, ISerialMedia serialSettings, uint retries)
        {
            _dataLink = dataLink;
            SerialSettings = serialSettings;
            ErrorList = new Queue<KmpFrame>();
            FrameList = new Queue<KmpFrame>();
            Retries = retries;
            _lastError = null;
            _lastFrame = null;
            _dataLink.OnError += Error;
            _dataLink.OnSucces += Succes;
            // Starts in the set state so the first async Send is not blocked.
            _asyncWaitHandle.Set();
        }

        /// <summary>
        /// The error list containing: timestamps, frame errors and if possible the frame. Max-length: 30 frames.
        /// </summary>
        public Queue<KmpFrame> ErrorList { get; private set; }

        /// <summary>
        /// Will return the most recent error, will return null if all errors has been cleared or no error has occured
        /// </summary>
        public KmpFrame LastError
        {
            get { return _lastError; }
        }

        /// <summary>
        /// The received async frames, including async frames that were errors.
        /// </summary>
        public Queue<KmpFrame> FrameList { get; private set; }

        /// <summary>
        /// Returns the most recently processed frame
        /// </summary>
        public KmpFrame LastFrame
        {
            get { return _lastFrame; }
        }

        /// <summary>
        /// The security of the system, the number of times you will retry sending the same APL frame
        /// after an error occured
        /// </summary>
        public uint Retries { get; set; }

        /// <summary>
        /// Returns the serial port settings, use this for setting port behaviour.
        /// </summary>
        public ISerialMedia SerialSettings;

        /// <summary>
        /// Property defining the response timeout of the underlying data link
        /// </summary>
        public int Timeout
        {
            get { return _dataLink.Timeout; }
            set { _dataLink.Timeout = value; }
        }

        public Action TimeoutCallback;

        /// <summary>
        /// Event when a Async frame has been recieved, will deliver the status
        /// of the last frame recieved. If that was an frame, the Frame will be
        /// saved to the Last Frame property.
        /// </summary>
        public event Action<Status> AsyncFramesReady;


        /// <summary>
        /// Sends Apl Frames synchrounously recieves result to a result variable.
        /// When an event of an asyn frame is sent this will block until this Data Link
        /// is ready to send again. Returns a Apl frame from the meter, the RetCode in the header of the apl frame
        /// tells of the command was ok.
        /// </summary>
        public AplFrame GetData(AplFrame outgoing)
        {
            // Blocks async Send until this exchange finishes.
            _asyncWaitHandle.Reset();
            _retryCounter = 0;
            //Counts the sends, so the change address wait can be signalled the same number of times.
            int count = 0;
            // Makes Retries + 1 attempts in total. For example, Retries 2 gives up to 3 sends, and
            // the last timeout response is what gets returned.
            while (_retryCounter < Retries + 1)
            {
                Logger.Frame(outgoing.ToList(), "Sending Apl frame ", FrameLayer.APL);
                count++;
                //Join the change address logic. 
                if (!_changeAddressWait.TryAddCount())
                {
                    // TryAddCount fails once the countdown has reached zero, so it is re-armed at
                    // 1.
                    _changeAddressWait.Reset(1);
                }
                _dataLink.Send(outgoing.ToList(), FrameType.Sync);
                // Wait until a frame has been recived.
                _waitHandle.WaitOne();
                // _respV2 is written by Succes or Error on the data-link side before _waitHandle
                // is set.
                if (_respV2.Status == Status.Timeout)
                {
                    Logger.Info("There was a timeout after {0} retries ", _retryCounter);
                    _retryCounter++;
                    // The error handler enqueued this timeout. It is dropped from ErrorList here,
                    // although LastError still holds it.
                    KmpFrame e = _lastError;
                    ErrorList = new Queue<KmpFrame>(ErrorList.Where(x => x != e));
                    Logger.Info("The timeout was of type: {0} ", e.FrameError);

                    //If retries are enabled, the user will get a callback after every timeout.
                    if(null != TimeoutCallback) TimeoutCallback();
                }
                else
                {
                    Logger.Frame(_respV2.ToList(), "Received this Apl frame ", FrameLayer.APL);
                    break;
                }
            }
            // Releases one count for each send made in this call, which allows an address change
            // to proceed.
            _changeAddressWait.Signal(count);
            _asyncWaitHandle.Set();
            return _respV2;
        }

        /// <summary>
        /// To send an async Apl frame. To signal that the meter should interrupt and send
        /// an async frame with requested data. This kind of frames will not recieve any kind of
        /// response.
        /// </summary>
        /// <param name="frame"></param>
        public void Send(AplFrame frame)
        {
            // Waits for any sync exchange in progress to finish.
            _asyncWaitHandle.WaitOne();
            Logger.Frame(frame.ToList(), "Sending Apl frame as async ", FrameLayer.APL);
            //Join the change address logic.
            if(!_changeAddressWait.TryAddCount())
            {
                _changeAddressWait.Reset(1);
            }
            // The count taken for this send is released by Succes or Error when the async frame
            // comes back.
            _dataLink.Send(frame.ToList(),FrameType.Async);
        }


        /// <summary>
        /// This will change the Basic frame address in the event that the underlying
        /// DataLink supports basic frame addressing.
        /// Note that any future AplFrames has intented to go to this device
        /// will be directed to this address.
        /// </summary>
        public bool SetBasicAddress(byte destination)
        {
            //Wait half a second for any thing on Tx being served.
            if (!_changeAddressWait.Wait(500))
            {
                return false;
            }
            _dataLink.SetBasicAddress(destination);
            return true;
        }
        /// <summary>
        /// This will change the extended frame address in the event that the underlying DataLink
        /// supports extended frame addressing (Depends on ExtendedRevision)
        /// Note that any future AplFrames has intented to go to this device
        /// will be directed to this address.
        /// </summary>
        public bool SetExtendedAddress(ushort destination, ushort source, ExtendedRevision rev)
        {
            //Wait half a second for any thing on Tx being served.
            if (!_changeAddressWait.Wait(500))
            {
                return false;
            }
            _dataLink.SetExtendedAddress(destination, source, rev);
            return true;
        }
        /// <summary>
        /// Lets the underlying data link send its preamble.
        /// </summary>
        public void PreAmble()
        {
            _dataLink.PreAmble();
        }
        /// <summary>
        /// Sync answers go to the waiting GetData call. Async answers are queued, reported through
        /// AsyncFramesReady, and release their change-address count.
        /// </summary>
        private void Succes(KmpFrame frame)
        {
            Logger.Frame(frame.AplResponce.ToList(), "This frame was received succesfully ", FrameLayer.APL);
            if (frame.FrameType == FrameType.Sync)
            {
                _respV2 = frame.AplResponce;
                _lastFrame = frame;
                _waitHandle.Set();
            }
            else
            {
                FrameList.Enqueue(frame);
                _lastFrame = frame;
                if (AsyncFramesReady != null) AsyncFramesReady(frame.Status);
                _changeAddressWait.Signal(); //Let the waiting thread change address.
            }
        }
        private void Error(KmpFrame frame)
        {
            Logger.Frame(frame.AplResponce.ToList(), "This frame was an error ", FrameLayer.APL);
            // Caps the error history at 30 frames by dropping the oldest first.
            if(!(ErrorList.Count<30)) ErrorList.Dequeue();
            ErrorList.Enqueue(frame);
            _lastError = frame;
            if (frame.FrameType == FrameType.Sync)
            {
                // A sync error becomes a bodyless frame carrying the error status, which GetData
                // checks for Timeout.
                _respV2 = new AplFrame{Command = Command.Unknown, Status = frame.Status};
                _waitHandle.Set();
            }
            else
            {
                FrameList.Enqueue(frame);
                _lastFrame = frame;
                if (AsyncFramesReady != null) AsyncFramesReady(frame.Status);
                _changeAddressWait.Signal(); //Let the waiting thread change address.
            }
        }

    }
}
