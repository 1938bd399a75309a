using Peldera.CommandLineExecution.Abstractions;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// Runs lerna 6. Bootstrap passes --no-ci, since with CI set lerna would otherwise run
    /// `npm ci`, which fails without lock files.
    /// </summary>
    public sealed class LernaService : ILernaService
    {
        private readonly ICommandLineService _commandLineService;

        public LernaService(ICommandLineService commandLineService)
        {
            _commandLineService = commandLineService;
        }

        public bool IsInstalled() => _commandLineService.Succeeds("lerna", "--version");

        public void RunBootstrapCommand(string directory, bool hoist)
        {
            var arguments = hoist ? new[] { "bootstrap", "--hoist", "--no-ci" } : new[] { "bootstrap", "--no-ci" };
            _commandLineService.RunOrThrow(DependencyResolverStatus.Failure, "lerna", arguments, directory);
        }
    }
}
