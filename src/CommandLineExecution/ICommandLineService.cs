using System.Collections.Generic;

namespace Peldera.CommandLineExecution.Abstractions
{
    /// <summary>
    /// Runs a program and returns what it printed; the one way the services start a package
    /// manager.
    /// </summary>
    public interface ICommandLineService
    {
        /// <summary>
        /// Runs the executable with the arguments in the working directory, with the extra
        /// environment variables added to this process's environment.
        /// </summary>
        CommandLineResult Run(string executable, IEnumerable<string> arguments, string workingDirectory, IReadOnlyDictionary<string, string> environment = null);
    }
}
