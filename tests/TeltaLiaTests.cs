/*
 * Starts TeltaLia.exe under mono from the test output folder, sends one character to end its wait
 * for a key, then checks the s_write greeting precedes the exit prompt and the exit code is zero.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class TeltaLiaTests
    {
        [Fact]
        public void TeltaLiaRunsS_writeFromItsScriptsFolderThenWaitsForAKey()
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TeltaLia.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (Process teltaLia = Process.Start(start))
            {
                teltaLia.StandardInput.Write("x");
                // Closing input signals end of input.
                teltaLia.StandardInput.Close();
                // Reading all output before WaitForExit avoids blocking on a full output pipe.
                string output = teltaLia.StandardOutput.ReadToEnd();
                teltaLia.WaitForExit();

                Assert.Matches("s_write: hello from the Scripts folder\\r?\\nPress any key to exit", output);
                Assert.Equal(0, teltaLia.ExitCode);
            }
        }
    }
}
