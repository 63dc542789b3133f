/*
 * Appends log lines to text files: ordinary messages go to logName and frames to frameLogName,
 * each with ".txt" added. Each write opens the file, appends one line and closes it, so no file
 * stays open between calls. One static lock is shared by all instances, so writes from different
 * threads and loggers in the process do not interleave. Frames are written as a layer label, the
 * message and the raw bytes as unbroken hex rather than the boxed FrameFormat view.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Keystone.Utilities.Log
{
    [ExcludeFromCodeCoverage]
    public class FileLog : ILog
    {
        /// <summary>
        /// StackFrame(2) names the code that called Info, Warn, Error or Frame, since frame 1 is
        /// that public method.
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
        /// <summary>
        /// Static, so it is shared by every FileLog instance, including ones writing to different
        /// files.
        /// </summary>
        static object _lock = new object();
        private readonly Type _type;

        private string _logName;
        private string _frameLogName;
        private readonly FrameLayer _frameLayer;

        public FileLog(Type type, string logName, string frameLogName, FrameLayer frameLayer)
        {
            _type = type;
            _logName = logName;
            _frameLogName = frameLogName;
            _frameLayer = frameLayer;
        }

        public void Info(string format, params object[] args)
        {
            // File.AppendText creates the file if it is missing; disposing the writer at the end
            // of the using block flushes the line before the lock is released.
            lock (_lock)
            using (StreamWriter w = File.AppendText(_logName + ".txt"))
            {
                w.WriteLine(FormatLogMessage("Info", format, args));
            }
        }

        public void Warn(string format, params object[] args)
        {
            lock (_lock)
            using (StreamWriter w = File.AppendText(_logName + ".txt"))
            {
                w.WriteLine(FormatLogMessage("Warn", format, args));
            }
        }

        public void Error(Exception exception)
        {
            lock (_lock)
            using (StreamWriter w = File.AppendText(_logName + ".txt"))
            {
                w.WriteLine(FormatLogMessage("Error", "{0}", exception.ToString()));
            }
        }

        public void Error(string format, params object[] args)
        {
            lock (_lock)
            using (StreamWriter w = File.AppendText(_logName + ".txt"))
            {
                w.WriteLine(FormatLogMessage("Error", format, args));
            }
        }

        public void Frame(List<byte> frame, string msg, FrameLayer frameLayer)
        {
            // The requested layer is ANDed with the configured mask; if the result is none of the
            // four layers, nothing is written and no file is opened.
            lock (_lock)
            switch (frameLayer & _frameLayer)
            {
                case FrameLayer.APL:
                    using (StreamWriter w = File.AppendText(_frameLogName + ".txt"))
                    {

                        // Each byte becomes two uppercase hex digits with no separator, so bytes
                        // 0x0A, 0xFF log as "0AFF"; the label and a newline come before msg.
                        w.WriteLine(FormatLogMessage("FRAME", "APL: \n" + msg + string.Concat(Array.ConvertAll(frame.ToArray(), b => b.ToString("X2")))));
                    }
                    break;
                case FrameLayer.DLL:
                    using (StreamWriter w = File.AppendText(_frameLogName + ".txt"))
                    {

                        w.WriteLine(FormatLogMessage("FRAME", "Basic DLL: \n" + msg + string.Concat(Array.ConvertAll(frame.ToArray(), b => b.ToString("X2")))));
                    }
                    break;
                case FrameLayer.EXTDLL:
                    using (StreamWriter w = File.AppendText(_frameLogName + ".txt"))
                    {

                        w.WriteLine(FormatLogMessage("FRAME", "Extended DLL: \n" + msg + string.Concat(Array.ConvertAll(frame.ToArray(), b => b.ToString("X2")))));
                    }
                    break;
                case FrameLayer.PHL:
                    using (StreamWriter w = File.AppendText(_frameLogName + ".txt"))
                    {

                        w.WriteLine(FormatLogMessage("FRAME", "PHL: \n" + msg + string.Concat(Array.ConvertAll(frame.ToArray(), b => b.ToString("X2")))));
                    }
                    break;
            }
        }
    }
}
