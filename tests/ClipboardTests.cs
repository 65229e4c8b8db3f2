/*
 * Runs one clipboard step with WINAPI_STUB_LOG pointing at a fresh temp file and compares the
 * "user32 SendInput" lines found there with the expected keystrokes. The shared collection keeps
 * tests that change this process-wide variable from running in parallel.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>The keystroke jobs, read back from the Windows API stand-in's record.</summary>
    [Collection("WINAPI_STUB_LOG")]
    public class ClipboardTests
    {
        private static string[] SendInputs(string step)
        {
            var log = Path.GetTempFileName();
            // The old value is kept so the finally block can restore it, and the file is deleted
            // even when the assert throws.
            var previous = Environment.GetEnvironmentVariable("WINAPI_STUB_LOG");
            Environment.SetEnvironmentVariable("WINAPI_STUB_LOG", log);
            try
            {
                var run = Steps.Run(step);
                Assert.True(run.ExitCode == 0, run.Output);
                return File.ReadAllLines(log).Where(l => l.StartsWith("user32 SendInput")).ToArray();
            }
            finally
            {
                Environment.SetEnvironmentVariable("WINAPI_STUB_LOG", previous);
                File.Delete(log);
            }
        }

        [Theory]
        [InlineData("Clipboard.Copy", "0x43", 2)]
        [InlineData("Clipboard.Cut", "0x58", 1)]
        [InlineData("Clipboard.Paste", "0x56", 1)]
        public void SendsCtrlAndTheKeyDownThenUpAsManyTimesAsTheJobSays(string step, string key, int times)
        {
            // Each line holds four events: 0x11 down, key down, key up, 0x11 up.
            var expected = "user32 SendInput 4: 0x11 down " + key + " down " + key + " up 0x11 up";
            Assert.Equal(Enumerable.Repeat(expected, times), SendInputs(step));
        }
    }
}
