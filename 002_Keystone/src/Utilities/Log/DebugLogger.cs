/*
 * Sends log lines in the console logger's layout to Debug.WriteLine, which is compiled in only
 * when DEBUG is defined. Info discards its message, and Frame boxes APL, DLL and PHL frames
 * through FrameFormat with no layer mask.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Keystone.Utilities.Log
{
    [ExcludeFromCodeCoverage]
    public class DebugLogger : ILog
    {
        private readonly Type _type;

        public DebugLogger(Type type)
        {
            _type = type;
        }

        /// <summary>
        /// Frame 0 is this method and frame 1 the public logging method, so StackFrame(2) names the
        /// code that called the logger.
        /// </summary>
        private string FormatLogMessage(string level, string format, params object[] args)
        {
            return
                string.Format("[{0}] ${1} from |{2}| on thread: {5} - {4} -> {3}",
                    DateTime.Now.ToString("T"),
                    level,
                    _type.Name,
                    string.Format(format, args),
                    new StackFrame(2).GetMethod().Name,
                    Thread.CurrentThread.ManagedThreadId);
        }

        public void Error(Exception exception)
        {
            // Passing the exception text as an argument keeps braces in it from being parsed as
            // format items.
            Debug.WriteLine(FormatLogMessage("ERROR", "{0}", exception.ToString()));
        }

        public void Info(string format, params object[] args)
        {
        }

        public void Warn(string format, params object[] args)
        {
            Debug.WriteLine(FormatLogMessage("WARN", format, args));
        }

        public void Error(string format, params object[] args)
        {
            Debug.WriteLine(FormatLogMessage("ERROR", format, args));
        }

        public void Frame(List<byte> frame, string msg, FrameLayer frameLayer)
        {
            // The layer is matched directly, not masked; EXTDLL or any other value writes nothing.
            switch (frameLayer)
            {
                case FrameLayer.APL:
                    Debug.WriteLine(FormatLogMessage("FRAME", msg + FrameFormat.AplFormat(frame)));
                    break;
                case FrameLayer.DLL:
                    Debug.WriteLine(FormatLogMessage("FRAME", msg + FrameFormat.DllFormat(frame)));
                    break;
                case FrameLayer.PHL:
                    Debug.WriteLine(FormatLogMessage("FRAME", msg + FrameFormat.PhlFormat(frame)));
                    break;
            }
        }
    }
}
