namespace Peldera.CommandLineExecution.Abstractions
{
    /// <summary>
    /// Exit code and both output streams of a finished command.
    /// </summary>
    public sealed class CommandLineResult
    {
        public CommandLineResult(int exitCode, string standardOutput, string standardError)
        {
            ExitCode = exitCode;
            StandardOutput = standardOutput;
            StandardError = standardError;
        }

        public int ExitCode { get; }

        public string StandardOutput { get; }

        public string StandardError { get; }

        public bool Succeeded => ExitCode == 0;
    }
}
