/*
 * Holds the process-wide logger factory: GetLog maps a type to an ILog and by default gives every
 * caller the same NullLog, whose methods discard everything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Keystone.Utilities.Log
{
    [ExcludeFromCodeCoverage]
    public static class LogManager
    {
        private static readonly ILog NullLogInstance = new NullLog();
        /// <summary>
        /// A public mutable field; assigning it redirects later GetLog calls, but loggers already
        /// obtained keep their old target.
        /// </summary>
        public static Func<Type, ILog> GetLog = x => NullLogInstance;

        private class NullLog : ILog
        {
            public void Info(string format, params object[] args)
            {
            }

            public void Warn(string format, params object[] args)
            {
            }

            public void Error(Exception exception)
            {
            }

            public void Error(string format, params object[] args)
            {
            }

            public void Frame(List<byte> frame, string msg, FrameLayer framelayer)
            {
            }
        }
    }
}
