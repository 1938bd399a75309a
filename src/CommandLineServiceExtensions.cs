using System.Collections.Generic;
using Peldera.CommandLineExecution.Abstractions;
using Peldera.SourceResolver.Exceptions;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// The two ways the package-manager services run a command: as a check, or as a step whose
    /// failure throws a PackageManagerException with the given status.
    /// </summary>
    public static class CommandLineServiceExtensions
    {
        /// <summary>
        /// True when the command starts and exits with 0, as a version command of an installed tool does.
        /// </summary>
        public static bool Succeeds(this ICommandLineService commandLineService, string executable, params string[] arguments)
        {
            return commandLineService.Run(executable, arguments, null).Succeeded;
        }

        public static CommandLineResult RunOrThrow(this ICommandLineService commandLineService, DependencyResolverStatus failureStatus, string executable, IEnumerable<string> arguments, string workingDirectory, IReadOnlyDictionary<string, string> environment = null)
        {
            var result = commandLineService.Run(executable, arguments, workingDirectory, environment);
            if (!result.Succeeded)
            {
                throw new PackageManagerException($"{executable} exited with {result.ExitCode} in {workingDirectory}: {result.StandardError.Trim()} {result.StandardOutput.Trim()}", failureStatus);
            }

            return result;
        }
    }
}
