/*
 * Drives the EnvironmentVariables steps through Steps.Run on one process-scope variable per test,
 * then checks the real environment and the printed output. Each test writes step lines with
 * placeholders that Run expands, so every line targets the same variable and scope. Dispose clears
 * the variable after each test so that a failed test leaves nothing for the next. Refused
 * operations are expected to give exit code 1 and an "error:" line, while successful ones give 0.
 */
using System;
using Xunit;

namespace Tests
{
    public class EnvironmentVariablesTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own GUID-suffixed name.
        /// The "N" format is 32 hex digits with no hyphens, which keeps the name a single token in
        /// a step line.
        /// </summary>
        private readonly string name = "EVT_" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            // A null value deletes the variable from the process environment, and this runs even
            // when the test failed midway.
            Environment.SetEnvironmentVariable(name, null);
        }

        private Steps Run(params string[] lines)
        {
            // "$N" becomes "Name=<variable>" and "$S" becomes "EnvVarScope=Process", so
            // "EnvironmentVariables.Set $N Value=one $S" names this test's variable in process
            // scope, which the assertions read back through Environment.GetEnvironmentVariable.
            return Steps.Run(Array.ConvertAll(lines, l => l.Replace("$N", "Name=" + name).Replace("$S", "EnvVarScope=Process")));
        }

        [Fact]
        public void SetCreatesAVariableAndGetReadsItIntoATaskVariable()
        {
            var steps = Run("EnvironmentVariables.Set $N Value=one $S", "EnvironmentVariables.Get $N $S ResultVariable=v");
            Assert.Equal(0, steps.ExitCode);
            Assert.Equal("one", Environment.GetEnvironmentVariable(name));
            Assert.Contains("variable v = one", steps.Output);
        }

        [Fact]
        public void SetRefusesAnExistingVariableUnlessOverwrite()
        {
            var steps = Run("EnvironmentVariables.Set $N Value=one $S", "EnvironmentVariables.Set $N Value=two $S");
            Assert.Equal(1, steps.ExitCode);
            Assert.Contains("error: EnvironmentVariablesError.AlreadyExists", steps.Output);
            // The refused second Set must leave the value at "one".
            Assert.Equal("one", Environment.GetEnvironmentVariable(name));
            // The same Set with Overwrite=true replaces the value.
            Assert.Equal(0, Run("EnvironmentVariables.Set $N Value=two $S Overwrite=true").ExitCode);
            Assert.Equal("two", Environment.GetEnvironmentVariable(name));
        }

        [Fact]
        public void AppendAddsToTheValueAndRefusesAMissingVariable()
        {
            // Append on a variable that doesn't exist fails with NotFound and, as the next check
            // shows, does not create it.
            Assert.Contains("error: EnvironmentVariablesError.NotFound",
                Run("EnvironmentVariables.Append $N Value=x $S ResultVariable=v").Output);
            Assert.Null(Environment.GetEnvironmentVariable(name));
            // Appending ";b" to "a" gives "a;b", so the text is joined with no separator added.
            var steps = Run("EnvironmentVariables.Set $N Value=a $S", "EnvironmentVariables.Append $N Value=;b $S ResultVariable=v");
            Assert.Equal(0, steps.ExitCode);
            Assert.Equal("a;b", Environment.GetEnvironmentVariable(name));
            Assert.Contains("variable v = a;b", steps.Output);
        }

        [Fact]
        public void ListPutsTheVariableAndItsValueInTheDataset()
        {
            var steps = Run("EnvironmentVariables.Set $N Value=listed $S", "EnvironmentVariables.List $S ResultDataset=vars");
            Assert.Equal(0, steps.ExitCode);
            Assert.Contains("VarName | VarValue", steps.Output);
            // Carriage returns are stripped so that the row can be matched ending in "\n"; a row
            // is indented four spaces with its columns joined by " | ".
            Assert.Contains("    " + name + " | listed\n", steps.Output.Replace("\r", ""));
        }

        [Fact]
        public void DeleteRemovesTheVariableThenGetAndDeleteFailWithNotFound()
        {
            // All three steps run in one call, and the Get after the Delete fails, so the whole
            // run exits with 1.
            var steps = Run("EnvironmentVariables.Set $N Value=gone $S", "EnvironmentVariables.Delete $N $S",
                "EnvironmentVariables.Get $N $S ResultVariable=v");
            Assert.Equal(1, steps.ExitCode);
            Assert.Contains("error: EnvironmentVariablesError.NotFound", steps.Output);
            // The failing Get must not set its result variable.
            Assert.DoesNotContain("variable v", steps.Output);
            Assert.Null(Environment.GetEnvironmentVariable(name));
            // A second Delete on the now-missing variable also reports NotFound.
            Assert.Contains("error: EnvironmentVariablesError.NotFound", Run("EnvironmentVariables.Delete $N $S").Output);
        }

        [Fact]
        public void AScopeOtherThanUserMachineOrProcessIsInvalid()
        {
            // Four step kinds each get scope "7", which is none of User, Machine or Process, and
            // the error quotes the scope text.
            foreach (var step in new[] { "Set $N Value=x", "Append $N Value=x ResultVariable=v", "Delete $N", "List ResultDataset=d" })
            {
                var steps = Run("EnvironmentVariables." + step + " EnvVarScope=7");
                Assert.Equal(1, steps.ExitCode);
                Assert.Contains("error: EnvironmentVariablesError.InvalidScope: \"7\"", steps.Output);
            }
            // None of the rejected Set or Append steps may have created the variable.
            Assert.Null(Environment.GetEnvironmentVariable(name));
        }
    }
}
