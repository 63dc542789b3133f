using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Mideno.PRIVITIA.Protocol;
using Tests.Support;
using Xunit;

namespace Tests.Protocol
{
    /// <summary>
    /// Reaches KMPCommands' protected EEPROM commands and receive path, as a subclass (Functions) does.
    /// </summary>
    class EepromCommands : KMPCommands
    {
        public EepromCommands(string comPort, int retries, double timeout)
            : base(comPort, retries, timeout)
        {
        }

        public void WriteEeprom(byte address, ushort start, List<byte> bytes)
        {
            // The (byte) cast keeps only the low 8 bits of the list length, and the second
            // argument is passed as 0.
            write_eeprom(address, 0, start, (byte)bytes.Count, bytes);
        }

        public List<byte> ReadEeprom(byte address, ushort start, byte count)
        {
            var bytes = new List<byte>();
            // read_eeprom fills the list it is given by ref, and that list is returned as the
            // result.
            read_eeprom(address, start, count, ref bytes);
            return bytes;
        }

        /// <summary>Hands bytes to the receive path as if they came from the line.</summary>
        public void Receive(IEnumerable<byte> bytes)
        {
            foreach (byte b in bytes)
                OnRxChar(b);
        }
    }

    [Collection("pty")]
    public class KMPCommandsTests
    {
        [Fact]
        public void SetComPortOpenCloseAndOnline()
        {
            using (var pty = new MeterPty())
            {
                var kmp = new KMPCommands();

                // The one-argument SetComPort only records the port, and Online stays false until
                // Open is called.
                Assert.True(kmp.SetComPort(pty.ClientPort));
                Assert.Equal(pty.ClientPort, kmp.GetComPort());
                Assert.False(kmp.Online);
                kmp.Open();
                Assert.True(kmp.Online);
                kmp.Close();
                Assert.False(kmp.Online);
            }
        }

        [Fact]
        public void FourArgumentSetComPortReportsAFailedPort()
        {
            var kmp = new KMPCommands();

            // An empty port name must make the four-argument overload return false.
            Assert.False(kmp.SetComPort("", 1200, 1, 100));
        }

        [Fact]
        public void PackItSettingsAreSavedAndReadBack()
        {
            var kmp = new KMPCommands();
            string path = Path.Combine(Path.GetTempPath(), "packit-" + Guid.NewGuid().ToString("N") + ".txt");

            kmp.SetPackItFilePath(path);
            kmp.SetPackItEnabled(true);

            Assert.Equal(path, kmp.GetPackItFilePath());
            Assert.True(kmp.GetPackItEnabled());
            // The path must appear in the per-user configuration file, so the setting is really
            // saved and not only kept in memory.
            string userConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            Assert.Contains(path, File.ReadAllText(userConfig));
            // Turns PackIt off again; this line is reached only when the asserts above pass.
            kmp.SetPackItEnabled(false);
        }

        [Fact]
        public void EepromWriteThenReadThroughSubclass()
        {
            using (var pty = new MeterPty())
            {
                var kmp = new EepromCommands(pty.ClientPort, 2, 1000);
                var bytes = new List<byte> { 0x80, 0x40, 0x0D, 0x06, 0x1B, 0x12 };
                // The port is opened before the commands and closed in finally, so it is released
                // even when an assert fails.
                kmp.Open();
                try
                {
                    kmp.WriteEeprom(0x3F, 0x0100, bytes);

                    Assert.Equal(bytes, kmp.ReadEeprom(0x3F, 0x0100, 6));
                }
                finally
                {
                    kmp.Close();
                }
            }
        }

        [Fact]
        public async Task ReadEepromRejectsAReplyWithABadCrc()
        {
            using (var pty = new MeterPty())
            {
                var kmp = new EepromCommands(pty.ClientPort, 1, 2000);
                // address 0x01: the stand-in stays silent and the test supplies the reply
                List<byte> reply = new KMPDataFrame(0x40, 0x01, 0x04, new List<byte> { 0x11, 0x22 }, 0x0D).GetCommBuffer();
                // Index 3 is the first data byte, 0x11, after the start byte, address and CID, so
                // flipping its low bit breaks the CRC.
                reply[3] ^= 0x01;
                kmp.Open();
                try
                {
                    Task<List<byte>> read = Task.Run(() => kmp.ReadEeprom(0x01, 0, 2));
                    // fed until the read ends, since a reply fed before the request is cleared by it
                    while (!read.IsCompleted)
                    {
                        Thread.Sleep(300);
                        kmp.Receive(reply);
                    }

                    // A CRC failure is thrown as a plain Exception whose message is a resource key
                    // instead of text.
                    var ex = await Assert.ThrowsAsync<Exception>(() => read);
                    Assert.Equal("KMPCommand_read_eeprom_CRCError", ex.Message);
                }
                finally
                {
                    kmp.Close();
                }
            }
        }

        [Fact]
        public void ReadEepromTimesOutWhenNoMeterAnswers()
        {
            using (var pty = new MeterPty())
            {
                var kmp = new EepromCommands(pty.ClientPort, 2, 200);
                kmp.Open();
                try
                {
                    var watch = Stopwatch.StartNew();

                    var ex = Assert.Throws<TimeoutException>(() => kmp.ReadEeprom(0x01, 0, 2));

                    Assert.Equal("KMPCommand_get_data_NoMeterResponse", ex.Message);
                    // Two attempts of 200 ms each mean that the throw cannot come earlier than 400
                    // ms.
                    Assert.True(watch.ElapsedMilliseconds >= 400, "two attempts of 200 ms");
                }
                finally
                {
                    kmp.Close();
                }
            }
        }
    }
}
