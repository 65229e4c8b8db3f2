/*
 * Runs three LogEvent steps, one per entry type, and reads the entries back from the Application
 * event log, keeping only those whose source is SystemPlugin and expecting them in write order.
 * MONO_EVENTLOG_TYPE is pointed at a fresh local folder for the run, and the finally block
 * restores its old value and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class LogEventTests
    {
        [Fact]
        public void EachTypeIsWrittenToTheEventLogWithItsMessage()
        {
            var folder = Path.Combine(Path.GetTempPath(), "evlog_" + Guid.NewGuid().ToString("N"));
            var before = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
            try
            {
                var steps = Steps.Run("LogEvent.LogEvent Message=note one EventLogType=Information",
                    "LogEvent.LogEvent Message=note two EventLogType=Warning", "LogEvent.LogEvent Message=note three EventLogType=Error");
                Assert.Equal(0, steps.ExitCode);
                using (var log = new EventLog("Application"))
                {
                    // Filtering by source ignores other entries in the log, and each kept entry
                    // becomes "Type:Message" for an ordered comparison.
                    var entries = log.Entries.Cast<EventLogEntry>().Where(e => e.Source == "SystemPlugin")
                        .Select(e => e.EntryType + ":" + e.Message);
                    Assert.Equal(new[] { "Information:note one", "Warning:note two", "Error:note three" }, entries);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", before);
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }
    }
}
