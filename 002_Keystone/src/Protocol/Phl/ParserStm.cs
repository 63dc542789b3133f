using System;

namespace Keystone.Protocol.Phl
{
    /// <summary>
    /// Receive state machine: waits for a reply start (40) or a bare ACK (06), passes the de-stuffed
    /// bytes of the frame to the callback and sets CaughtEof at the stop byte (0D).
    /// </summary>
    internal class ParserStm : IParserStm
    {
        private ReceiverStates _state = ReceiverStates.CatchFrame;

        public Action<byte> callback { get; set; }

        public bool CaughtEof { get; set; }

        public FrameState FrameState { get; private set; }

        public void Reset()
        {
            _state = ReceiverStates.CatchFrame;
            CaughtEof = false;
        }

        public void HandleEvent(byte data)
        {
            switch (_state)
            {
                case ReceiverStates.CatchFrame:
                    // Everything before a reply start is skipped, an echoed request (80 ... 0D) too.
                    if (data == (byte)SpecialCharacter.SOFRES)
                    {
                        _state = ReceiverStates.Parse;
                    }
                    else if (data == (byte)SpecialCharacter.ACK)
                    {
                        // A bare ACK is a whole reply.
                        callback(data);
                        End(FrameState.EOF);
                    }
                    break;
                case ReceiverStates.Parse:
                    if (data == (byte)SpecialCharacter.EOF)
                        End(FrameState.EOF);
                    else if (data == (byte)SpecialCharacter.CTR)
                        _state = ReceiverStates.ControlChar;
                    else if (data != (byte)SpecialCharacter.SOFRES) // a new start byte begins the frame anew
                        callback(data);
                    break;
                case ReceiverStates.ControlChar:
                    if (Enum.IsDefined(typeof(EscapeCharacter), (int)data))
                    {
                        callback((byte)(data ^ 0xFF));
                        _state = ReceiverStates.Parse;
                    }
                    else
                    {
                        End(FrameState.InvalidCtrl);
                    }
                    break;
            }
        }

        private void End(FrameState state)
        {
            FrameState = state;
            CaughtEof = true;
            _state = ReceiverStates.CatchFrame;
        }
    }
}
