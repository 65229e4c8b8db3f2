/*
 * Tests the Timer steps by reading result values from the "variable name = value" lines printed by
 * Steps.Run, and checks that unknown sessions give exit code 1.
 */
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests
{
    public class TimerTests
    {
        /// <summary>
        /// Parsing with the invariant culture reads a decimal point whatever the machine's culture.
        /// If nothing matches, the value is empty and Parse throws.
        /// </summary>
        private static double Variable(Steps steps, string name)
        {
            return double.Parse(Regex.Match(steps.Output, "variable " + name + " = (\\S+)").Groups[1].Value,
                System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void StartThenReadGivesTheElapsedTimeInTheScale()
        {
            var steps = Steps.Run("Timer.Start SessionName=read1", "Timer.Read SessionName=read1 ResultVariable=secs Scale=Seconds");
            Assert.Equal(0, steps.ExitCode);
            Assert.InRange(Variable(steps, "secs"), 0, 5);
        }

        [Fact]
        public void StopGivesTheElapsedTimeAndEndsTheSession()
        {
            // A second Start of stop1 after Stop must still exit with 0.
            var steps = Steps.Run("Timer.Start SessionName=stop1", "Timer.Stop SessionName=stop1 ResultVariable=ms Scale=Milliseconds",
                "Timer.Start SessionName=stop1");
            Assert.Equal(0, steps.ExitCode);
            Assert.InRange(Variable(steps, "ms"), 0, 5000);
        }

        [Fact]
        public void ReadingOrStoppingASessionNeverStartedFails()
        {
            // These are separate runs, and each one fails with exit code 1.
            Assert.Equal(1, Steps.Run("Timer.Read SessionName=never1 ResultVariable=x Scale=Seconds").ExitCode);
            Assert.Equal(1, Steps.Run("Timer.Stop SessionName=never1 ResultVariable=x Scale=Seconds").ExitCode);
        }
    }
}
