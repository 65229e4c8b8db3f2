/*
 * Tests Printer.Set against CUPS by reading the default destination with lpstat -d and changing it
 * with lpadmin -d, running both as child processes and capturing their standard output. The first
 * test forces TestQueue1 as the default, lets the step select TestQueue2, and puts back the
 * earlier default.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>Printer.Set against the CUPS queues TestQueue1 and TestQueue2 that .ci/setup adds.</summary>
    public class PrinterTests
    {
        private static string Run(string program, string arguments)
        {
            var info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(info))
            {
                // Standard output is read to the end before WaitForExit, so a full pipe cannot
                // block the child while the test waits on it.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private static string DefaultQueue()
        {
            // Takes the queue name from text such as "system default destination: TestQueue1"; the
            // result is empty when no such line is printed.
            return Regex.Match(Run("lpstat", "-d"), "destination: (\\S+)").Groups[1].Value;
        }

        [Fact]
        public void SetMakesTheSecondQueueTheDefault()
        {
            var before = DefaultQueue();
            // Starting from TestQueue1 makes sure the step really has to change the default.
            Run("lpadmin", "-d TestQueue1");
            try
            {
                var steps = Steps.Run("Printer.Set PrinterName=TestQueue2");
                // The step output serves as the failure message.
                Assert.True(steps.ExitCode == 0, steps.Output);
                Assert.Equal("TestQueue2", DefaultQueue());
            }
            finally
            {
                // An empty name means there was no default to restore, and lpadmin -d would then
                // be given no queue.
                if (before.Length > 0)
                    Run("lpadmin", "-d " + before);
            }
        }

        [Fact]
        public void SetOfAnUnknownPrinterFailsWithPrinterNotFound()
        {
            var steps = Steps.Run("Printer.Set PrinterName=NoSuchQueue");
            Assert.Equal(1, steps.ExitCode);
            Assert.Contains("error: PrinterError.PrinterNotFound", steps.Output);
        }
    }
}
