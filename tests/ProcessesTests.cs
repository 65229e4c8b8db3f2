/*
 * Exercises the Processes steps on copies of /bin/sleep whose file names begin with a random
 * prefix, so patterns such as prefix* match only processes this test started. The constructor
 * makes a per-test folder for the copies. Run records every step output, so Dispose can find each
 * "Started the process with id N" line and kill what is left. Helpers build Create lines, parse an
 * id from a "variable x = N" line, and collect the token after a label such as "result:". Later
 * steps in a run refer to %pid%, the id Create stored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>The process jobs on copies of sleep under names no other process has; each test kills what it started.</summary>
    public class ProcessesTests : IDisposable
    {
        /// <summary>
        /// "zp" plus 8 hex digits plus a one-letter suffix is 11 characters, inside the 15 that
        /// Linux keeps of a process name, so name comparisons see the whole name.
        /// </summary>
        private readonly string prefix = "zp" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly string folder;
        private readonly List<string> outputs = new List<string>();

        public ProcessesTests()
        {
            folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), prefix)).FullName;
        }

        public void Dispose()
        {
            // Joining all outputs lets one scan find every process started by any step of this
            // test.
            foreach (Match started in Regex.Matches(string.Join("\n", outputs), @"Started the process with id (\d+)"))
                try
                {
                    // A process is killed only if its name still has the prefix, so a reused id
                    // held by some other process is left alone. The ArgumentException thrown for
                    // an id with no process just means it already ended.
                    using (var process = Process.GetProcessById(int.Parse(started.Groups[1].Value)))
                        if (process.ProcessName.StartsWith(prefix))
                            process.Kill();
                }
                catch (ArgumentException)
                {
                }
            // Deleting the folder also removes the sleep copies.
            Directory.Delete(folder, true);
        }

        /// <summary>A copy of sleep named prefix + suffix.</summary>
        private string Program(string suffix)
        {
            var path = Path.Combine(folder, prefix + suffix);
            // Each suffix is copied only once, so two Create("a") calls run the same file.
            if (!File.Exists(path))
                File.Copy("/bin/sleep", path);
            return path;
        }

        private Steps Run(params string[] lines)
        {
            var steps = Steps.Run(lines);
            outputs.Add(steps.Output);
            return steps;
        }

        private string Create(string suffix, string seconds = "60", string variable = "pid")
        {
            // Arguments is the sleep length in seconds, 60 by default, which is long enough to
            // outlast the test.
            return $"Processes.Create Executable={Program(suffix)} Arguments={seconds} ResultProcessId={variable}";
        }

        private static int Id(Steps steps, string variable = "pid")
        {
            // Parses 4321 from "variable pid = 4321"; if the variable never appears the group is
            // empty and int.Parse throws.
            return int.Parse(Regex.Match(steps.Output, "variable " + variable + @" = (\d+)").Groups[1].Value);
        }

        private static string[] Results(Steps steps, string what)
        {
            // Returns the first non-space token after each occurrence of the label, in output
            // order.
            return Regex.Matches(steps.Output, what + @"\s*(\S+)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void CreateStartsTheProgramAndGivesItsId()
        {
            var steps = Run(Create("a"));
            Assert.Equal(0, steps.ExitCode);
            using (var process = Process.GetProcessById(Id(steps)))
                // Mono's Process.Start returns before the child has become the program.
                Assert.True(SpinWait.SpinUntil(() => { process.Refresh(); return process.ProcessName.EndsWith(prefix + "a"); }, 5000));
        }

        [Fact]
        public void GetInfoByIdAndByNameGivesItsProperties()
        {
            var steps = Run(Create("a"), "Processes.GetInfo ProcessId=%pid% ResultDataset=byid",
                $"Processes.GetInfo ProcessName={prefix}a ResultDataset=byname");
            Assert.Equal(0, steps.ExitCode);
            // The first three columns are the process name, the id from Create and the copy's full
            // path; the trailing " | " leaves the later columns unchecked.
            var row = $"    {prefix}a | {Id(steps)} | {Program("a")} | ";
            // Both the lookup by id and the lookup by name must give a one-row dataset headed Name
            // | Id | FileName followed by this row, hence two matches.
            Assert.Equal(2, Regex.Matches(steps.Output, @"\(1 rows\): Name \| Id \| FileName.*\n" + Regex.Escape(row)).Count);
            // No process with suffix x was ever started.
            Assert.Contains("error: E.ErrorProcDoesntExist", Run($"Processes.GetInfo ProcessName={prefix}x ResultDataset=d").Output);
        }

        [Fact]
        public void IfProcessRunningIsTrueForItAndFalseForANameNotRunning()
        {
            var steps = Run(Create("a"), $"Processes.IfProcessRunning ProcessName={prefix}*",
                "Processes.IfProcessRunning ProcessId=%pid%", $"Processes.IfProcessRunning ProcessName={prefix}x",
                $"Processes.IfProcessRunning ProcessName={prefix}x ProcessState=NotRunning");
            // In order: the wildcard finds the copy, the id finds it, the name with x does not,
            // and ProcessState=NotRunning turns that absence into true.
            Assert.Equal(new[] { "true", "true", "false", "true" }, Results(steps, "result:"));
        }

        [Fact]
        public void LoopProcessesIteratesTheIncludedProcessesSorted()
        {
            var loop = $"Processes.LoopProcesses IncludePattern={prefix}* DiscardPaths=true PopulateVariable=true ResultVariable=v";
            // With copies a and b running, Descending gives b then a, and Ascending with *b
            // excluded leaves only a, so three values in all.
            var steps = Run(Create("a"), Create("b"), loop + " SortOrder=Descending", loop + " SortOrder=Ascending ExcludePattern=*b");
            // DiscardPaths=true makes the values bare names rather than paths.
            Assert.Equal(new[] { prefix + "b", prefix + "a", prefix + "a" }, Results(steps, "variable v ="));
        }

        [Fact]
        public void SetPriorityChangesThePriorityClass()
        {
            var steps = Run(Create("a"), "Processes.SetPriority ProcessId=%pid% Priority=BelowNormal");
            using (var process = Process.GetProcessById(Id(steps)))
            {
                Assert.Equal(ProcessPriorityClass.BelowNormal, process.PriorityClass);
                // This time the process is named by the copy's full path instead of its id, and
                // Refresh drops the cached priority so the new one is read.
                Run($"Processes.SetPriority ProcessName={Program("a")} Priority=Idle");
                process.Refresh();
                Assert.Equal(ProcessPriorityClass.Idle, process.PriorityClass);
            }
        }

        [Fact]
        public void SetAffinityRunsAndRefusesACpuThatIsNoNumber()
        {
            var steps = Run(Create("a"), "Processes.SetAffinity ProcessId=%pid% Affinity=0", "Processes.SetAffinity ProcessId=%pid% Affinity=1,x");
            // The expected text is the echoed step line, a log line, and an error that quotes only
            // the entry that isn't a number.
            Assert.Contains("> Processes.SetAffinity ProcessId=%pid% Affinity=1,x\n  log: Connecting to the machine.\n" +
                "  error: E.ErrorAffinityNotValidFmt: \"x\"", steps.Output);
        }

        [Fact]
        public void EndByNameEndsTheFirstStartedOrAll()
        {
            // Two copies of the same program are running; WhenMany=First ends only the one started
            // first, whose id is in pid.
            var steps = Run(Create("a"), Create("a", "60", "pid2"), $"Processes.End ProcessName={prefix}a WhenMany=First");
            using (var first = Process.GetProcessById(Id(steps)))
            using (var second = Process.GetProcessById(Id(steps, "pid2")))
            {
                Assert.True(first.WaitForExit(5000));
                Assert.False(second.HasExited);
                // Without WhenMany the remaining copy is ended as well.
                Assert.Equal(0, Run($"Processes.End ProcessName={prefix}a").ExitCode);
                Assert.True(second.WaitForExit(5000));
            }
            // Once both copies are gone, ending by name finds nothing; a step given no name or id
            // fails the same way.
            Assert.Contains("error: E.ErrorProcDoesntExist", Run($"Processes.End ProcessName={prefix}a").Output);
            Assert.Contains("error: E.ErrorProcDoesntExist", Run("Processes.End IsSendClose=true").Output);
        }

        [Fact]
        public void WaitProcessForNotRunningReturnsOnceItHasEnded()
        {
            // Long enough to be seen running by the first listing, slow on a busy machine.
            var steps = Run(Create("a", "10"), $"Processes.WaitProcess ProcessName={prefix}a ProcessState=NotRunning PopulateDataset=true ResultDataset=seen");
            Assert.Equal(0, steps.ExitCode);
            // The dataset lists the copy once, by full path and id, as it was seen while running.
            Assert.Contains($"dataset seen (1 rows): ProcessName | ProcessID | WindowTitle | WindowClass | WindowHandle\n    {Program("a")} | {Id(steps)} |", steps.Output);
            // GetProcessById throws for an id that no process has, showing the copy had ended
            // before the step returned.
            Assert.Throws<ArgumentException>(() => Process.GetProcessById(Id(steps)));
        }
    }
}
