/*
 * Starts a local process with redirected streams and gives it an empty standard input. It collects
 * both outputs and the exit code into a CommandLineResult. A start failure becomes a result with
 * NotStartedExitCode and the error message. ArgumentList passes each argument as one argument,
 * without shell quoting.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Peldera.CommandLineExecution.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.CommandLineExecution.Implementations
{
    /// <summary>
    /// Runs commands on this machine. A program that cannot be started gives a failed result
    /// instead of an exception.
    /// </summary>
    public sealed class LocalCommandLineService : ICommandLineService
    {
        /// <summary>
        /// This is non-zero, so Succeeded is false for a program that never started.
        /// </summary>
        public const int NotStartedExitCode = -1;
        private readonly IExtendedLogger _logger;

        public LocalCommandLineService(IExtendedLogger logger)
        {
            _logger = logger;
        }

        public CommandLineResult Run(string executable, IEnumerable<string> arguments, string workingDirectory, IReadOnlyDictionary<string, string> environment = null)
        {
            var startInfo = new ProcessStartInfo(executable)
            {
                WorkingDirectory = workingDirectory ?? string.Empty,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                UseShellExecute = false
            };
            foreach (var argument in arguments)
            {
                startInfo.ArgumentList.Add(argument);
            }

            // A null environment adds nothing. The given names overwrite variables inherited from
            // this process.
            foreach (var (name, value) in environment ?? new Dictionary<string, string>())
            {
                startInfo.Environment[name] = value;
            }

            _logger.Debug($"Running [{executable} {string.Join(" ", startInfo.ArgumentList)}] in {workingDirectory}");
            try
            {
                using (var process = Process.Start(startInfo))
                {
                    // Closing stdin at once makes a tool that prompts for input read end of file
                    // instead of waiting.
                    process.StandardInput.Close();
                    // Both streams are read at once so that neither pipe fills up and blocks the child.
                    var standardError = process.StandardError.ReadToEndAsync();
                    var standardOutput = process.StandardOutput.ReadToEnd();
                    // Waiting after both reads ensures ExitCode is set before it is read.
                    process.WaitForExit();
                    return new CommandLineResult(process.ExitCode, standardOutput, standardError.Result);
                }
            }
            catch (Win32Exception e)
            {
                // Only a start failure is caught, such as an executable that is not found. Its
                // message goes into standard error so that RunOrThrow can include it.
                _logger.Warning($"Could not start {executable}", e);
                return new CommandLineResult(NotStartedExitCode, string.Empty, e.Message);
            }
        }
    }
}
