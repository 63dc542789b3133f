/*
 * Writes log lines to the console, each tagged with the time, level, owning type, calling method
 * and thread id. Warn and the exception overload of Error set a red background for the write and
 * set it back to black afterwards. Frame prints a boxed view of a byte frame built by FrameFormat,
 * but only for layers allowed by the mask given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Keystone.Utilities.Log
{
    [ExcludeFromCodeCoverage]
    public class ConsoleLogger : ILog
    {
        private readonly Type _type;
        private readonly FrameLayer _frameLayer;

        public ConsoleLogger(Type type, FrameLayer frameLayer)
        {
            _type = type;
            _frameLayer = frameLayer;
        }

        /// <summary>
        /// StackFrame(2) skips this method and the public logging method, so {4} names the code
        /// that called the logger; a line reads like "[time] $INFO from |TypeName| on thread: 7 -
        /// Caller -&gt; message".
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
            Console.BackgroundColor = ConsoleColor.Red;
            // The exception text is passed as an argument to "{0}" so braces inside it are not
            // read as format items; the other methods pass format straight to string.Format, which
            // throws FormatException when its items don't match args.
            Console.WriteLine(FormatLogMessage("ERROR", "{0}", exception.ToString()));
            Console.BackgroundColor = ConsoleColor.Black;
        }

        public void Info(string format, params object[] args)
        {
            Console.WriteLine(FormatLogMessage("INFO", format, args));
        }

        public void Warn(string format, params object[] args)
        {
            Console.BackgroundColor = ConsoleColor.DarkRed;
            Console.WriteLine(FormatLogMessage("WARN", format, args));
            Console.BackgroundColor = ConsoleColor.Black;
        }

        public void Error(string format, params object[] args)
        {
            Console.WriteLine(FormatLogMessage("ERROR", format, args));
        }

        public void Frame(List<byte> frame, string msg, FrameLayer frameLayer)
        {
            // ANDing the requested layer with the configured mask picks the formatter; a result
            // that is none of the four layers falls to the default branch, which prints a notice
            // without the frame bytes.
            switch (frameLayer & _frameLayer)
            {
                case FrameLayer.APL:
                    Console.WriteLine(FormatLogMessage("FRAME", msg + FrameFormat.AplFormat(frame)));
                    break;
                case FrameLayer.DLL:
                    Console.WriteLine(FormatLogMessage("FRAME", msg + FrameFormat.DllFormat(frame)));
                    break;
                case FrameLayer.EXTDLL:
                    Console.WriteLine(FormatLogMessage("FRAME", msg + FrameFormat.ExtDllFormat(frame)));
                    break;
                case FrameLayer.PHL:
                    Console.WriteLine(FormatLogMessage("FRAME", msg + FrameFormat.PhlFormat(frame)));
                    break;
                default:
                    Console.WriteLine("Frame not logged: " + frameLayer.ToString());
                    break;
            }
        }
    }
}
