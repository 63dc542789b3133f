// Test support: a pty pair made by socat with the stand-in meter (stubs/MeterStandIn, which stands in
// for the heat meter) answering in-process on one end; the code under test opens ClientPort.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Tests.Support
{
    public sealed class MeterPty : IDisposable
    {
        readonly Process _socat;
        readonly string _meterPort;

        /// <summary>The end the code under test opens.</summary>
        public string ClientPort { get; }

        /// <summary>The in-process stand-in meter; lock Meter.State while changing it.</summary>
        public MeterStandIn.Meter Meter { get; }

        public MeterPty(string dataFile = null)
        {
            string stem = Path.Combine(Path.GetTempPath(), "kmp-" + Guid.NewGuid().ToString("N").Substring(0, 12));
            _meterPort = stem + "-meter";
            ClientPort = stem + "-client";
            var start = new ProcessStartInfo("socat")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            start.ArgumentList.Add("-d");
            start.ArgumentList.Add("-d");
            start.ArgumentList.Add("pty,raw,echo=0,link=" + _meterPort);
            start.ArgumentList.Add("pty,raw,echo=0,link=" + ClientPort);
            _socat = Process.Start(start);
            // socat -d -d talks on stderr; drain it so it never blocks.
            _socat.ErrorDataReceived += (s, e) => { };
            _socat.OutputDataReceived += (s, e) => { };
            _socat.BeginErrorReadLine();
            _socat.BeginOutputReadLine();

            var waited = Stopwatch.StartNew();
            while (!(File.Exists(_meterPort) && File.Exists(ClientPort)))
            {
                if (_socat.HasExited || waited.ElapsedMilliseconds > 10000)
                {
                    Kill();
                    throw new InvalidOperationException("socat did not make the pty pair " + _meterPort + " / " + ClientPort);
                }
                Thread.Sleep(20);
            }
            try
            {
                Meter = new MeterStandIn.Meter(_meterPort, dataFile);
                Meter.Start();
            }
            catch
            {
                Kill();
                throw;
            }
        }

        public void Dispose()
        {
            Meter?.Dispose();
            Kill();
        }

        void Kill()
        {
            try
            {
                if (!_socat.HasExited)
                {
                    _socat.Kill();
                    _socat.WaitForExit(5000);
                }
            }
            catch (InvalidOperationException)
            {
            }
            _socat.Dispose();
            foreach (string link in new[] { _meterPort, ClientPort })
                if (File.Exists(link)) File.Delete(link);
        }
    }
}
