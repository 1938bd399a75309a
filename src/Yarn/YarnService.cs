/*
 * Runs the yarn command line for the yarn resolver: a version check to test whether yarn is
 * present, and an install in the project folder.
 */
using Peldera.CommandLineExecution.Abstractions;

namespace Peldera.SourceResolver.Yarn
{
    /// <summary>
    /// Runs yarn 1; `yarn install` writes the yarn.lock that the yarn resolver reads.
    /// </summary>
    public sealed class YarnService : IYarnService
    {
        private readonly ICommandLineService _commandLineService;

        public YarnService(ICommandLineService commandLineService)
        {
            _commandLineService = commandLineService;
        }

        public bool IsInstalled() => _commandLineService.Succeeds("yarn", "--version");

        public void RunBuildCommand(string directory, bool ignoreScripts)
        {
            // --non-interactive keeps yarn from waiting on prompts, and --ignore-scripts is added
            // only when requested. A failed install throws with DependencyResolverStatus.Error.
            var arguments = ignoreScripts ? new[] { "install", "--non-interactive", "--ignore-scripts" } : new[] { "install", "--non-interactive" };
            _commandLineService.RunOrThrow(DependencyResolverStatus.Error, "yarn", arguments, directory);
        }
    }
}
