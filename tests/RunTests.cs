/*
 * Runs Run.Run on shell scripts in a per-test temp folder. It checks how the step captures output,
 * error text, exit code and process id, refuses or overwrites output files, kills a program past
 * its time limit, reports programs it cannot find or start, opens a document through a registry
 * file association, and reuses an already-running single instance. Variable pulls a step result
 * from the printed "variable name = value" lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class RunTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "runtest-" + Guid.NewGuid().ToString("N"));

        public RunTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>A shell script with a run bit, named so that the Run step takes it for a program.</summary>
        private string Script(string name, string body)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            // chmod is waited for, so the run bit is set before any step starts the script.
            Process.Start("chmod", "+x " + path).WaitForExit();
            return path;
        }

        private static string Variable(Steps steps, string name)
        {
            // Takes the rest of the line after "variable name = " and trims it, which also drops a
            // carriage return; the result is empty when the variable is never printed.
            return Regex.Match(steps.Output, "variable " + name + " = (.*)").Groups[1].Value.Trim();
        }

        [Fact]
        public void ConsoleRunPutsOutputErrorTextAndExitCodeIntoVariablesFileAndDataset()
        {
            // The script prints "hello $1" to stdout and "oops" to stderr, then exits with 3;
            // passing "world" after the path gives "hello world".
            var program = Script("demo.cmd", "echo \"hello $1\"; echo oops >&2; exit 3");
            var outFile = Path.Combine(folder, "out.txt");
            var steps = Steps.Run("Run.Run File=" + program + " world Dos=true WaitForEnd=true OutputVariable=out ErrorVariable=err " +
                "ResultVariable=rc OutputFile=" + outFile + " ProcessIdVariable=pid ResultDataset=res");
            Assert.Equal(0, steps.ExitCode);
            Assert.Equal("hello world", Variable(steps, "out"));
            Assert.Equal("oops", Variable(steps, "err"));
            Assert.Equal("3", Variable(steps, "rc"));
            // The output file gets stdout only, with its newline, and nothing from stderr.
            Assert.Equal("hello world\n", File.ReadAllText(outFile));
            // The dataset row shows the process id followed by the exit code 3.
            Assert.Contains("| " + Variable(steps, "pid") + " | 3", steps.Output);
        }

        [Fact]
        public void AnExistingOutputFileIsOverwrittenOnlyWhenAllowed()
        {
            var program = Script("echo.cmd", "echo new");
            var outFile = Path.Combine(folder, "out.txt");
            File.WriteAllText(outFile, "old");
            var step = "Run.Run File=" + program + " Dos=true WaitForEnd=true OutputFile=" + outFile;

            var refused = Steps.Run(step);
            // Without OverwriteOutputFile the step fails with FileExists, and "old" survives.
            Assert.Equal(1, refused.ExitCode);
            Assert.Contains("RunError.FileExists", refused.Output);
            Assert.Equal("old", File.ReadAllText(outFile));

            Assert.Equal(0, Steps.Run(step + " OverwriteOutputFile=true").ExitCode);
            Assert.Equal("new\n", File.ReadAllText(outFile));
        }

        [Fact]
        public void AProgramThatCannotBeFoundOrStartedFails()
        {
            // A full path that doesn't exist and a bare name found nowhere both give
            // CannotFindFile.
            Assert.Contains("RunError.CannotFindFile", Steps.Run("Run.Run File=" + Path.Combine(folder, "missing.cmd") + " Dos=true").Output);
            Assert.Contains("RunError.CannotFindFile", Steps.Run("Run.Run File=nosuchprogram" + Guid.NewGuid().ToString("N") + " Dos=true").Output);

            var notRunnable = Path.Combine(folder, "plain.cmd");
            // This file exists but has neither a shebang nor a run bit, so starting it fails with
            // RunError.System instead.
            File.WriteAllText(notRunnable, "echo never");
            Assert.Contains("RunError.System", Steps.Run("Run.Run File=" + notRunnable + " Dos=true").Output);
        }

        [Fact]
        public void AProgramThatOutlivesItsTimeLimitIsKilled()
        {
            // exec replaces the shell with sleep under the same id, so killing that id ends the
            // program itself.
            var program = Script("slow.cmd", "echo started; exec sleep 30");
            var watch = Stopwatch.StartNew();
            var steps = Steps.Run("Run.Run File=" + program + " Dos=true WaitForEnd=true TerminateAfterTimeout=true " +
                "TerminateAfterTimeoutLength=500 TerminateAfterTimeoutScale=Milliseconds ProcessIdVariable=pid OutputVariable=out");
            // A kill on timeout is not an error: the exit code is 0 and a "terminated" message is
            // printed.
            Assert.Equal(0, steps.ExitCode);
            Assert.Contains("terminated", steps.Output);
            Assert.Equal("started", Variable(steps, "out"));
            // The limit is 500 ms against a 30 s sleep, and the 10 s bound leaves room for a slow
            // machine while showing the step did not wait.
            Assert.InRange(watch.Elapsed.TotalSeconds, 0, 10);
            // The recorded id must no longer belong to a process.
            Assert.Throws<ArgumentException>(() => Process.GetProcessById(int.Parse(Variable(steps, "pid"))));
        }

        [Fact]
        public void ADocumentRunsTheHandlerItsRegistryAssociationNames()
        {
            // A random extension keeps the association from clashing with an existing one.
            var extension = ".rt" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var handler = Script("viewer.cmd", "echo \"opened [$1]\"");
            // The space in the name checks that the quoted %1 reaches the handler as one argument.
            var document = Path.Combine(folder, "my doc" + extension);
            File.WriteAllText(document, "text");
            try
            {
                using (var key = Registry.ClassesRoot.CreateSubKey(extension + @"\shell\open\command"))
                    key.SetValue("", handler + " \"%1\"");
                var steps = Steps.Run("Run.Run File=\"" + document + "\" Dos=true WaitForEnd=true OutputVariable=out");
                Assert.Equal(0, steps.ExitCode);
                Assert.Equal("opened [" + document + "]", Variable(steps, "out"));
            }
            finally
            {
                // Removes the whole extension key, even when the test failed.
                Registry.ClassesRoot.DeleteSubKeyTree(extension, false);
            }
        }

        [Fact]
        public void ASingleInstanceRunReusesTheRunningProgram()
        {
            var program = Path.Combine(folder, "napper.exe");
            // A copy of sleep under its own name, so no other running process shares it.
            File.Copy("/bin/sleep", program);
            Process.Start("chmod", "+x " + program).WaitForExit();
            var steps = Steps.Run("Run.Run File=" + program + " 30 Dos=true WaitForInput=false ProcessIdVariable=first",
                "Run.Run File=" + program + " 30 Dos=true WaitForInput=false SingleInstance=true ProcessIdVariable=second");
            // Distinct keeps the test from killing one id twice when the second run reused the
            // first. Processes are killed before the assertions, so a failing assert leaves
            // nothing running.
            foreach (var pid in new[] { Variable(steps, "first"), Variable(steps, "second") }.Distinct())
                using (var started = Process.GetProcessById(int.Parse(pid)))
                    if (!started.HasExited)
                    {
                        started.Kill();
                        started.WaitForExit();
                    }
            Assert.Contains("already running", steps.Output);
            // The second run must hand back the first run's id instead of starting another copy.
            Assert.Equal(Variable(steps, "first"), Variable(steps, "second"));
        }
    }
}
