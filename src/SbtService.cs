/*
 * Resolves an sbt build by running `sbt update` in the folder of build.sbt, then deserialising
 * every compile-configuration Ivy report found under its target folder. A failed command or an
 * unreadable report surfaces as an exception carrying a resolver status, which tells callers which
 * step failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Peldera.CommandLineExecution.Abstractions;
using Peldera.SourceResolver.Exceptions;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// Runs `sbt update` for a build and reads the compile Ivy reports it writes under target/.
    /// </summary>
    public sealed class SbtService : ISbtService
    {
        private const string Sbt = "sbt";
        /// <summary>
        /// One serializer is shared by all reads, since building an XmlSerializer for a type is
        /// costly.
        /// </summary>
        private static readonly XmlSerializer IvyReportSerializer = new XmlSerializer(typeof(IvyReport));
        private readonly ICommandLineService _commandLineService;

        public SbtService(ICommandLineService commandLineService)
        {
            _commandLineService = commandLineService;
        }

        public bool IsInstalled(string directory) => _commandLineService.Run(Sbt, new[] { "--version" }, directory).Succeeded;

        public IEnumerable<IvyReport> ResolveDependencies(string buildSbtPath)
        {
            var directory = Path.GetDirectoryName(buildSbtPath);
            _commandLineService.RunOrThrow(DependencyResolverStatus.SbtRunningError, Sbt, new[] { "update" }, directory);
            var reportsFolder = Path.Combine("resolution-cache", "reports");
            // Only reports whose folder ends in resolution-cache/reports count, so
            // target/scala-2.12/resolution-cache/reports/app-compile.xml matches. ToList reads
            // every report now, so a parse error is thrown from this call.
            return Directory.EnumerateFiles(Path.Combine(directory, "target"), "*-compile.xml", SearchOption.AllDirectories)
                            .Where(path => Path.GetDirectoryName(path).EndsWith(reportsFolder))
                            .Select(ReadReport)
                            .ToList();
        }

        private static IvyReport ReadReport(string path)
        {
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    return (IvyReport)IvyReportSerializer.Deserialize(stream);
                }
            }
            catch (InvalidOperationException e)
            {
                // XmlSerializer reports malformed XML as InvalidOperationException; other I/O
                // errors pass through unchanged.
                throw new PackageManagerException($"Could not read the Ivy report {path}", DependencyResolverStatus.IvyReportParseError, e);
            }
        }
    }
}
