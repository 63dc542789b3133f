/*
 * Exception for KMP failures. Besides the standard constructors, it can carry the frame's
 * transmission time and protocol status; only the four-argument constructor sets these, and
 * callers can only read them.
 */
using Keystone.Protocol;
using System;

namespace Keystone
{
    public class KeystoneException : Exception
    {
        public KeystoneException() { }
        public KeystoneException(String message) : base(message) { }
        public KeystoneException(String message, Exception inner) : base(message, inner) { }
        public KeystoneException(String message, TimeSpan transit, Status status): base(message) {
            TransmissionTime = transit;
            Status = status;
        
        }

        public TimeSpan TransmissionTime
        {
            get;
            private set;
        }

        public Status Status
        {
            get;
            private set;
        }
        
    }
}
