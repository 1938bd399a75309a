/*
 * Checks for bower with a version command, then installs the project and lists its tree offline in
 * the project directory. Each printed line is parsed into a row.
 */
using System.Collections.Generic;
using System.Linq;
using Peldera.CommandLineExecution.Abstractions;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// Installs a bower project and reads the tree that `bower list` prints offline.
    /// </summary>
    public sealed class BowerService : IBowerService
    {
        private readonly ICommandLineService _commandLineService;

        public BowerService(ICommandLineService commandLineService)
        {
            _commandLineService = commandLineService;
        }

        public bool IsInstalled() => _commandLineService.Succeeds("bower", "--version");

        public IEnumerable<BowerTextTreeRow> ResolveDependencyTree(string directory)
        {
            // The install must come first, because the offline list only shows packages already on
            // disk. A failing install throws with Failure status, so the list never runs.
            _commandLineService.RunOrThrow(DependencyResolverStatus.Failure, "bower", new[] { "install", "--allow-root", "--config.interactive=false" }, directory);
            // Lines that parse to null, such as the project line, are dropped. ToList parses them
            // all at once rather than on each enumeration.
            return _commandLineService.RunOrThrow(DependencyResolverStatus.Failure, "bower", new[] { "list", "--offline", "--allow-root", "--no-color" }, directory)
                .StandardOutput.Split('\n').Select(BowerTextTreeRow.Parse).Where(row => row != null).ToList();
        }
    }
}
