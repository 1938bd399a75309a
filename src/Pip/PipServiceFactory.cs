/*
 * Keeps what a PipService needs and builds a new one on each call. Each service gets its own
 * temporary environment, which the caller must dispose.
 */
using Peldera.CommandLineExecution.Abstractions;

namespace Peldera.SourceResolver.Pip
{
    /// <summary>
    /// Creates a pip service, with its own temporary environment, for one Python version.
    /// </summary>
    public sealed class PipServiceFactory : IPipServiceFactory
    {
        private readonly IPipCommandsProvider _commandsProvider;
        private readonly ICommandLineService _commandLineService;
        private readonly PipExtraArgumentsProvider _extraArgumentsProvider;
        private readonly bool _usePartialResults;

        public PipServiceFactory(IPipCommandsProvider commandsProvider, ICommandLineService commandLineService, PipExtraArgumentsProvider extraArgumentsProvider, bool usePartialResults)
        {
            _commandsProvider = commandsProvider;
            _commandLineService = commandLineService;
            _extraArgumentsProvider = extraArgumentsProvider;
            _usePartialResults = usePartialResults;
        }

        /// <summary>
        /// The Python version comes from the injected commands provider; for example,
        /// Pip3CommandsProvider makes every command run through python3.
        /// </summary>
        public IPipService Create() => new PipService(_commandsProvider, _commandLineService, _extraArgumentsProvider, _usePartialResults);
    }
}
