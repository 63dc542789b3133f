using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests.Launcher
{
    // Runs the real InstallWrapper.exe under Mono and Xvfb with two small scripts as the installers.
    public class LauncherTests
    {
        static string Exe()
        {
            // tests/bin/<Configuration>/net10.0/ -> 001_InstallWrapper/bin/<Configuration>/net48/
            var outDir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
            string config = outDir.Parent.Name;
            string root = outDir.Parent.Parent.Parent.Parent.FullName;
            return Path.Combine(root, "001_InstallWrapper", "bin", config, "net48", "InstallWrapper.exe");
        }

        static string Run(string display, string processorArchitecture)
        {
            string dir = Directory.CreateTempSubdirectory("launcher").FullName;
            string log = Path.Combine(dir, "ran.txt");
            foreach (string bits in new[] { "32", "64" })
            {
                string script = Path.Combine(dir, "setup" + bits + ".sh");
                File.WriteAllText(script, "#!/bin/sh\necho \"" + bits + " $*\" > '" + log + "'\n");
                File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            }
            var psi = new ProcessStartInfo("mono", "\"" + Exe() + "\" setup32.sh setup64.sh \"/quiet /norestart\"")
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
            };
            psi.Environment["DISPLAY"] = display;
            if (processorArchitecture == null) psi.Environment.Remove("PROCESSOR_ARCHITECTURE");
            else psi.Environment["PROCESSOR_ARCHITECTURE"] = processorArchitecture;
            using (var p = Process.Start(psi))
            {
                // The form closes by itself once the installer has ended.
                Assert.True(p.WaitForExit(60000), "the launcher did not close by itself");
            }
            return File.ReadAllText(log).Trim();
        }

        [Fact]
        public void RunsTheInstallerForTheHostArchitectureWithTheThirdArgument()
        {
            // One Xvfb for the three runs: -displayfd picks a free display and names it once it is ready;
            // -noreset keeps it from resetting, and refusing the next run, when a run disconnects.
            var xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp -noreset")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            xvfb.BeginErrorReadLine();
            try
            {
                string display = ":" + xvfb.StandardOutput.ReadLine();
                Assert.Equal("32 /quiet /norestart", Run(display, null));
                Assert.Equal("32 /quiet /norestart", Run(display, "x86"));
                Assert.Equal("64 /quiet /norestart", Run(display, "AMD64"));
            }
            finally
            {
                xvfb.Kill();
                xvfb.WaitForExit();
            }
        }
    }
}
