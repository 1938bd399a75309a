/*
 * Resolves a requirements file in three steps. It creates a virtual environment in a temporary
 * folder that belongs to this instance, installs the requirements into it, and then runs
 * pipdeptree against that environment's Python for only the required packages. If the bulk install
 * fails and partial results are allowed, each requirement line is retried alone, so the packages
 * that do install still appear, and the result is flagged as partial. Dispose deletes the
 * environment folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Peldera.CommandLineExecution.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Logger;
using Peldera.SourceResolver.Exceptions;
using Peldera.SourceResolver.Pipeline.Common.Diagnostics;

namespace Peldera.SourceResolver.Pip
{
    /// <summary>
    /// Installs a requirements file into a temporary virtual environment that sees the machine's
    /// packages, then reads the tree of the required packages with pipdeptree.
    /// </summary>
    public sealed class PipService : IPipService
    {
        private static readonly IExtendedLogger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Keeps DeprecationWarning messages out of the pipdeptree run.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> PipdeptreeEnvironment = new Dictionary<string, string> { ["PYTHONWARNINGS"] = "ignore::DeprecationWarning" };
        private readonly IPipCommandsProvider _commandsProvider;
        private readonly ICommandLineService _commandLineService;
        private readonly PipExtraArgumentsProvider _extraArgumentsProvider;
        private readonly bool _usePartialResults;
        /// <summary>
        /// A new GUID per instance, so two services never share an environment folder.
        /// </summary>
        private readonly string _environmentDirectory = Path.Combine(Path.GetTempPath(), "pip-venv-" + Guid.NewGuid().ToString("N"));

        public PipService(IPipCommandsProvider commandsProvider, ICommandLineService commandLineService, PipExtraArgumentsProvider extraArgumentsProvider, bool usePartialResults)
        {
            _commandsProvider = commandsProvider;
            _commandLineService = commandLineService;
            _extraArgumentsProvider = extraArgumentsProvider;
            _usePartialResults = usePartialResults;
        }

        public bool IsInstalled() => _commandLineService.Succeeds(_commandsProvider.PythonExecutable, "--version");

        public DependencyServiceResolutionResult<PipTextTreeRow> ResolveDependencies(string requirementsPath, IScanMetadataCollectionScope scope)
        {
            var directory = Path.GetDirectoryName(requirementsPath);
            // The environment's own interpreter, used for every install and passed to pipdeptree
            // through --python.
            var python = Path.Combine(_environmentDirectory, "bin", "python");
            // --system-site-packages lets the environment see packages already installed on the
            // machine. If the environment can't be created, the failure is reported as a pip
            // manager that is not installed.
            _commandLineService.RunOrThrow(DependencyResolverStatus.PipManagerNotInstalled, _commandsProvider.PythonExecutable, new[] { "-m", "venv", "--system-site-packages", _environmentDirectory }, directory);

            var install = Install(python, directory, "-r", requirementsPath);
            var isPartialResult = !install.Succeeded;
            if (isPartialResult)
            {
                if (!_usePartialResults)
                {
                    throw new PackageManagerException($"pip install failed for {requirementsPath}: {install.StandardError.Trim()}", DependencyResolverStatus.Failure);
                }

                // Retries each requirement line alone; the lines whose install still fails are the
                // skipped ones. For example, three lines with one unknown package give a skipped
                // count of 1. ToList runs all the retries before the warning is logged.
                var skipped = RequirementsParser.GetRequirementLines(requirementsPath).Where(line => !Install(python, directory, line).Succeeded).ToList();
                Logger.Warning($"pip install failed for {requirementsPath}; skipped the requirements: {string.Join(", ", skipped)}");
                scope.AddDiagnosticNumericValue("pipSkippedRequirementsCount", skipped.Count);
            }

            // pipdeptree lists every installed package when given no name. It keys a package by the
            // name its metadata folder has, dots kept (zope.interface) or not, so both forms are given.
            var names = string.Join(",", RequirementsParser.GetPackageNames(requirementsPath, true).SelectMany(name => new[] { name, RequirementsParser.NormalizeName(name) }).Distinct());
            // An empty name list skips pipdeptree and yields no rows. Lines for which Parse
            // returns null are dropped.
            var rows = names.Length == 0
                ? new List<PipTextTreeRow>()
                : _commandLineService.RunOrThrow(DependencyResolverStatus.Failure, "pipdeptree", new[] { "--python", python, "-p", names }, directory, PipdeptreeEnvironment)
                                     .StandardOutput.Split('\n').Select(PipTextTreeRow.Parse).Where(row => row != null).ToList();
            scope.AddDiagnosticNumericValue("pipTreeRowsCount", rows.Count);
            return new DependencyServiceResolutionResult<PipTextTreeRow>(rows, isPartialResult);
        }

        public void Dispose()
        {
            if (Directory.Exists(_environmentDirectory))
            {
                Directory.Delete(_environmentDirectory, true);
            }
        }

        /// <summary>
        /// Runs pip install with the given requirement arguments plus the no-prompt arguments. It
        /// returns the result rather than throwing, so each caller decides what a failure means.
        /// </summary>
        private CommandLineResult Install(string python, string directory, params string[] requirement)
        {
            return _commandLineService.Run(python, new[] { "-m", "pip", "install" }.Concat(requirement).Concat(_extraArgumentsProvider.InstallArguments), directory);
        }
    }
}
