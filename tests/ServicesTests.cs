/*
 * Tests the service steps by running short step scripts through Steps.Run and checking the exit
 * code and printed output. Run replaces $S in every line with a per-instance random name. Dispose
 * uninstalls both that name and name plus "_2" after each test, because installed services persist
 * from one run to the next. Succeeds requires exit code 0 and a final printed line that reports
 * the state variable.
 */
using System;
using Xunit;

namespace Tests
{
    /// <summary>The local service jobs on the stand-in's service control manager, whose table lasts as long as the process.</summary>
    public class ServicesTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, and the first eight are kept, e.g.
        /// "svc1a2b3c4d", so each test instance works on its own service names.
        /// </summary>
        private readonly string name = "svc" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// The results of both runs are discarded, so uninstalling a name that was never installed
        /// does not fail the test.
        /// </summary>
        public void Dispose()
        {
            Run("Services.Uninstall ServiceName=$S");
            Run("Services.Uninstall ServiceName=$S_2");
        }

        private Steps Run(params string[] lines)
        {
            // A plain text replace also turns "$S_2" into the name plus "_2", so one token covers
            // both services.
            return Steps.Run(Array.ConvertAll(lines, l => l.Replace("$S", name)));
        }

        private static void Succeeds(Steps steps, string state)
        {
            Assert.Equal(0, steps.ExitCode);
            // Removing carriage returns and trailing newlines makes the check work with either
            // line ending, and the output must end with exactly "variable state = " plus the
            // state.
            Assert.EndsWith("variable state = " + state, steps.Output.Replace("\r", "").TrimEnd('\n'));
        }

        private const string Install = "Services.Install ServicePath=/bin/true DisplayName=$S";
        private const string State = "Services.State ServiceName=$S ResultVariable=state";

        [Fact]
        public void InstallAddsAStoppedService()
        {
            Succeeds(Run(Install, State), "Stopped");
        }

        [Fact]
        public void ListGivesNameDisplayNameAndStatusAndDriversOnlyWhenAsked()
        {
            // The second service is installed with Type=1. The asserts expect it to be missing
            // from the plain list and present only when IncludeDrivers=true.
            var services = Run(Install, "Services.Install ServicePath=/bin/true DisplayName=$S_2 Type=1", "Services.Start ServiceName=$S",
                "Services.List ResultDataSet=d").Output.Replace("\r", "");
            Assert.Contains("ServiceName | DisplayName | Status", services);
            Assert.Contains("    " + name + " | " + name + " | Running\n", services);
            Assert.DoesNotContain("    " + name + "_2 |", services);
            // This is a separate run, so it depends on the service installed above still existing.
            Assert.Contains("    " + name + "_2 | " + name + "_2 | Stopped\n", Run("Services.List ResultDataSet=d IncludeDrivers=true").Output);
        }

        [Fact]
        public void StartMakesItRunning()
        {
            Succeeds(Run(Install, "Services.Start ServiceName=$S", State), "Running");
        }

        [Fact]
        public void PauseMakesItPaused()
        {
            Succeeds(Run(Install, "Services.Start ServiceName=$S", "Services.Pause ServiceName=$S", State), "Paused");
        }

        [Fact]
        public void ResumeMakesAPausedServiceRunning()
        {
            Succeeds(Run(Install, "Services.Start ServiceName=$S", "Services.Pause ServiceName=$S", "Services.Resume ServiceName=$S", State), "Running");
        }

        [Fact]
        public void StopMakesItStopped()
        {
            Succeeds(Run(Install, "Services.Start ServiceName=$S", "Services.Stop ServiceName=$S", State), "Stopped");
        }

        [Fact]
        public void UninstallRemovesIt()
        {
            var steps = Run(Install, "Services.Uninstall ServiceName=$S", State);
            Assert.Equal(1, steps.ExitCode);
            Assert.Contains("error: ServicesError.NotFound: The service \"" + name + "\" failed", steps.Output);
        }

        [Fact]
        public void AMissingNameANameInUseAndPausingAStoppedServiceFail()
        {
            Assert.Contains("error: ServicesError.NotFound", Run("Services.Start ServiceName=$S").Output);
            // The second install differs only by an upper-cased display name, and AlreadyExists is
            // expected, so the name match ignores case.
            Assert.Contains("error: ServicesError.AlreadyExists", Run(Install, Install.Replace("DisplayName=$S", "DisplayName=" + name.ToUpperInvariant())).Output);
            // With no service started, Pause fails and the run stops before State. No state
            // variable is printed, and a later State still reports Stopped.
            var paused = Run("Services.Pause ServiceName=$S", State);
            Assert.Contains("error: ServicesError.Failed", paused.Output);
            Assert.DoesNotContain("variable state", paused.Output);
            Succeeds(Run(State), "Stopped");
        }
    }
}
