using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>The Computer jobs, read from the lines the Windows API stand-in logs.</summary>
    [Collection("WINAPI_STUB_LOG")]
    public class ComputerTests
    {
        private const string Privilege = "advapi32 AdjustTokenPrivileges token=0x70c0 disableAll=0 count=1 luid=19 attributes=0x2";

        /// <summary>Runs the steps with the stand-in logging to a file of its own; gives the output and the logged calls.</summary>
        private static (Steps Steps, string[] Calls) Run(params string[] lines)
        {
            // GetTempFileName creates the file empty, so a run that makes no call reads back an
            // empty array. The previous value is restored and the file deleted even when Steps.Run
            // throws.
            var log = Path.GetTempFileName();
            var before = Environment.GetEnvironmentVariable("WINAPI_STUB_LOG");
            Environment.SetEnvironmentVariable("WINAPI_STUB_LOG", log);
            try
            {
                return (Steps.Run(lines), File.ReadAllLines(log));
            }
            finally
            {
                Environment.SetEnvironmentVariable("WINAPI_STUB_LOG", before);
                File.Delete(log);
            }
        }

        [Fact]
        public void LockAndForcedLogOffReachUser32()
        {
            var run = Run("Computer.Lock", "Computer.LogOff IsForce=true");
            Assert.True(run.Steps.ExitCode == 0, run.Steps.Output);
            Assert.Equal(new[] { "user32 LockWorkStation", "user32 ExitWindowsEx flags=0x4 reason=0x80000000" }, run.Calls);
        }

        [Fact]
        public void LocalShutdownAndRestartEnableTheShutdownPrivilegeFirst()
        {
            var run = Run("Computer.Shutdown MachineScopes=LocalMachine", "Computer.Restart MachineScopes=LocalMachine IsForce=true");
            Assert.True(run.Steps.ExitCode == 0, run.Steps.Output);
            // For each ExitWindowsEx line, the line two places before it must be the privilege
            // adjustment, so each exit call gets its own adjustment, with one logged call between
            // them.
            var exits = run.Calls.Where(c => c.StartsWith("user32 ExitWindowsEx")).ToArray();
            Assert.Equal(new[] { "user32 ExitWindowsEx flags=0x8 reason=0x80000000", "user32 ExitWindowsEx flags=0x6 reason=0x80000000" }, exits);
            Assert.Equal(Privilege, run.Calls[Array.IndexOf(run.Calls, exits[0]) - 2]);
            Assert.Equal(Privilege, run.Calls[Array.IndexOf(run.Calls, exits[1]) - 2]);
        }

        /// <summary>
        /// The wait reaches the call in seconds: 2 Minutes gives 120, 2 Hours gives 7200 and 2
        /// Seconds stays 2. Force follows IsForce, and reboot is 1 for Restart and 0 for Shutdown.
        /// </summary>
        [Theory]
        [InlineData("Shutdown", "Time=2 Measure=Minutes IsForce=true", "timeout=120 force=1 reboot=0")]
        [InlineData("Restart", "Time=2 Measure=Minutes", "timeout=120 force=0 reboot=1")]
        [InlineData("Restart", "Time=2 Measure=Hours", "timeout=7200 force=0 reboot=1")]
        [InlineData("Shutdown", "Time=2 Measure=Seconds", "timeout=2 force=0 reboot=0")]
        public void RemoteShutdownAndRestartPassTheWaitInSecondsAndTheMessage(string job, string wait, string expected)
        {
            // Message comes last so its spaces stay in the value, since the runner ends a value
            // only before another Name= or at the end of the line.
            var run = Run($"Computer.{job} MachineScopes=RemoteMachine RemoteMachine=localhost {wait} Message=Back in a while");
            Assert.True(run.Steps.ExitCode == 0, run.Steps.Output);
            Assert.Contains(Privilege, run.Calls);
            Assert.Equal("advapi32 InitiateSystemShutdownExW machine=localhost message=Back in a while " + expected + " reason=0x80000000",
                run.Calls.Last());
        }

        [Fact]
        public void SuspendAndHibernateWithoutWakeUpSetNoTimer()
        {
            var run = Run("Computer.Suspend", "Computer.Hibernate IsForce=true");
            Assert.True(run.Steps.ExitCode == 0, run.Steps.Output);
            Assert.Equal(new[] { "powrprof SetSuspendState hibernate=0 force=0 wakeupEventsDisabled=0",
                "powrprof SetSuspendState hibernate=1 force=1 wakeupEventsDisabled=0" }, run.Calls);
        }

        /// <summary>
        /// Each row is three hours. That is 10800 seconds, or 108000000000 in 100-nanosecond units,
        /// and the due time is negative because a negative due time makes the timer relative.
        /// resume=1 lets the timer wake the machine.
        /// </summary>
        [Theory]
        [InlineData("Suspend", "Time=3 Measure=Hours", 0)]
        [InlineData("Hibernate", "Time=180 Measure=Minutes", 1)]
        [InlineData("Suspend", "Time=10800 Measure=Seconds", 0)]
        public void AWakeUpAfterThreeHoursSetsARelativeTimerThatResumes(string job, string time, int hibernate)
        {
            var run = Run($"Computer.{job} IsWakeUp=true TimePickerType=Time {time}");
            Assert.True(run.Steps.ExitCode == 0, run.Steps.Output);
            var calls = run.Calls.Where(c => !c.StartsWith("kernel32 CreateWaitableTimerW")).ToArray();
            Assert.Equal(new[] { "kernel32 SetWaitableTimer timer=0x70d0 dueTime=-108000000000 period=0 resume=1",
                $"powrprof SetSuspendState hibernate={hibernate} force=0 wakeupEventsDisabled=0" }, calls);
        }

        [Fact]
        public void AWakeUpLaterTodaySetsTheTimerAtThatTimeAndAPassedOneSkipsTheStep()
        {
            // 23:59:59 is taken as today, so the expected due time is that moment as an absolute,
            // positive file time.
            var at = DateTime.Today.AddDays(1).AddSeconds(-1);
            var later = Run("Computer.Hibernate IsWakeUp=true TimePickerType=TimePicker ExpressionValueTime=23:59:59");
            Assert.Contains($"kernel32 SetWaitableTimer timer=0x70d0 dueTime={at.ToFileTime()} period=0 resume=1", later.Calls);
            Assert.Equal("powrprof SetSuspendState hibernate=1 force=0 wakeupEventsDisabled=0", later.Calls.Last());

            // Midnight of today has already passed, so the step only logs that it is skipped, ends
            // with exit code 0 and logs no API call.
            var passed = Run("Computer.Suspend IsWakeUp=true TimePickerType=TimePicker ExpressionValueTime=00:00:00");
            Assert.Equal(0, passed.Steps.ExitCode);
            Assert.Contains($"log: Skipped: the wake-up time {DateTime.Today.ToLongTimeString()} is not", passed.Steps.Output);
            Assert.Empty(passed.Calls);
        }

        [Fact]
        public void DisplaySetsTheModeOnlyForAKnownDeviceAndAcceptedMode()
        {
            var run = Run(@"Computer.Display Device=\\.\DISPLAY2 Width=1280 Height=1024 Depth=32 Frequency=75");
            Assert.True(run.Steps.ExitCode == 0, run.Steps.Output);
            Assert.Equal(@"user32 ChangeDisplaySettingsExW device=\\.\DISPLAY2 size=220 fields=0x5c0000 width=1280 height=1024 bits=32 frequency=75 flags=0x1",
                run.Calls.Last());

            var unknown = Run(@"Computer.Display Device=\\.\DISPLAY9 Width=1280 Height=1024 Depth=32 Frequency=75");
            Assert.Contains("error: DisplayError.DisplayInvalidDevice", unknown.Steps.Output);
            Assert.DoesNotContain(unknown.Calls, c => c.Contains("DisplaySettings"));

            // A zero width on a known device is refused with the same error code as an unknown
            // device.
            var refused = Run(@"Computer.Display Device=\\.\DISPLAY1 Width=0 Height=1024 Depth=32 Frequency=75");
            Assert.Contains("error: DisplayError.DisplayInvalidDevice", refused.Steps.Output);
        }

        [Fact]
        public void SetDateAndTimeFromAnExpressionSetsThatTimeInUtc()
        {
            // The expression is read as local time, so the expected line is that moment in UTC,
            // with milliseconds as .000 and the day of the week as its number.
            var run = Run("Computer.SetDateAndTime SetDateAndTimeType=ExpressionValue ExpressionValue=2024-05-01 10:20:30");
            Assert.True(run.Steps.ExitCode == 0, run.Steps.Output);
            var utc = DateTime.Parse("2024-05-01 10:20:30").ToUniversalTime();
            Assert.Equal($"kernel32 SetSystemTime {utc:yyyy-MM-dd'T'HH:mm:ss}.000Z dayOfWeek={(int)utc.DayOfWeek}", run.Calls.Single());
        }

        [Fact]
        public void SetDateAndTimeFromTheTimeServerSetsItsTimeAndAServerThatDoesNotAnswerFails()
        {
            var run = Run("Computer.SetDateAndTime SetDateAndTimeType=SynchronizeSystemTime IsServer=true TimeServer=127.0.0.1 Port=11123");
            Assert.True(run.Steps.ExitCode == 0, run.Steps.Output);
            var set = DateTime.Parse(Regex.Match(run.Calls.Single(), @"SetSystemTime (\S+)").Groups[1].Value).ToUniversalTime();
            Assert.InRange((set - DateTime.UtcNow).TotalSeconds, -5, 5);

            // Nothing is expected to answer on port 11124, so the step fails with that error code
            // and no call is logged.
            var none = Run("Computer.SetDateAndTime SetDateAndTimeType=SynchronizeSystemTime IsServer=true TimeServer=127.0.0.1 Port=11124");
            Assert.Contains("error: SystmeTimeError.DateTime", none.Steps.Output);
            Assert.Empty(none.Calls);
        }
    }
}
