using System.IO;
using StepRunner;

namespace Tests
{
    /// <summary>Runs step lines through the step runner, as the start does, and keeps what it printed.</summary>
    public class Steps
    {
        private static readonly System.Reflection.Assembly Plugin = StepRunner.StepRunner.LoadPlugin();

        public int ExitCode { get; }
        public string Output { get; }

        private Steps(int exitCode, string output)
        {
            ExitCode = exitCode;
            Output = output;
        }

        public static Steps Run(params string[] lines)
        {
            var output = new StringWriter();
            var runner = new StepRunner.StepRunner(Plugin, output);
            var exitCode = runner.Run(new StringReader(string.Join("\n", lines)));
            return new Steps(exitCode, output.ToString());
        }
    }
}
