/*
 * Command-line entry that scans a directory for manifests, resolves their dependencies and prints
 * the results as indented JSON with enum names as strings. Resolve builds an Autofac container and
 * asks the resolution manager which files to resolve. It then wires in-memory ports: manifest
 * payloads go to a resolving service and Maven results go to a convertor. Both feed one results
 * port, whose subscriber collects values and logs errors. Every send is waited on, so results
 * arrive in the order the configuration lists the files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autofac;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Peldera.CommandLineExecution.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Logger;
using Peldera.SourceResolver.DependencyManagerServices.Maven;
using Peldera.SourceResolver.Model.Internal;
using Peldera.SourceResolver.Pipeline.Common;
using Peldera.SourceResolver.UserManagement;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// The start: resolves every manifest under a directory and prints the results as JSON.
    /// </summary>
    public static class Program
    {
        private static readonly IExtendedLogger Logger = LogManager.GetCurrentClassLogger();

        public static int Main(string[] args)
        {
            // With no usable directory, the container is built only to print the manifest file
            // patterns the resolvers need; exit code 2 marks this usage case.
            if (args.Length == 0 || !Directory.Exists(args[0]))
            {
                using (var container = BuildContainer(new ScanArguments()))
                {
                    Console.WriteLine("Usage: Peldera.SourceResolver <directory> [scan-arguments.json]");
                    Console.WriteLine("Manifests: " + container.Resolve<IDependencyResolutionManager>().GetAllResolverRequiredFilesPattern());
                }

                return 2;
            }

            // A second argument that is not an existing file silently falls back to default scan
            // arguments.
            var scanArguments = args.Length > 1 && File.Exists(args[1])
                ? JsonConvert.DeserializeObject<ScanArguments>(File.ReadAllText(args[1]))
                : new ScanArguments();
            var results = Resolve(args[0], scanArguments);
            Console.WriteLine(JsonConvert.SerializeObject(results, Formatting.Indented, new StringEnumConverter()));
            return 0;
        }

        public static IReadOnlyList<DependencyResolutionResult> Resolve(string directory, ScanArguments scanArguments)
        {
            var projectPath = Path.GetFullPath(directory);
            using (var container = BuildContainer(scanArguments))
            {
                // Paths are made relative to the project and use '/' as the separator, so
                // C:\p\a\b.json under C:\p becomes a/b.json.
                var relativeFilePaths = Directory.EnumerateFiles(projectPath, "*", SearchOption.AllDirectories)
                    .Select(path => Path.GetRelativePath(projectPath, path).Replace('\\', '/'))
                    .ToList();
                var configuration = container.Resolve<IDependencyResolutionManager>()
                    .GenerateDependencyResolutionConfiguration(relativeFilePaths, projectPath, scanArguments);

                var results = new List<DependencyResolutionResult>();
                // The subscriber must be attached before any send, because the port delivers only
                // to handlers present at send time. Empty payloads are dropped, and for an error
                // the logged exception is the one the step actually threw.
                var resultsPort = new InMemoryPort<DependencyResolutionResult, ScanContext>();
                resultsPort.SubscribeAsync(payload =>
                {
                    if (payload.HasValue)
                    {
                        results.Add(payload.Value);
                    }

                    payload.HandleError((error, _) => Logger.Error("Resolving a manifest failed", error.InnerException));
                    return System.Threading.Tasks.Task.CompletedTask;
                }).Wait();

                var manifestsPort = new InMemoryPort<ManifestResolvingConfiguration, ScanContext>();
                new DependencyResolvingService<ScanContext>(resultsPort, container.Resolve<IEnumerable<Lazy<IDependencyResolver, DependencyResolverMetadata>>>())
                    .Init(manifestsPort).Wait();
                var mavenPort = new InMemoryPort<MavenDependencyServiceResolutionResult, ScanContext>();
                new MavenResolutionResultsConvertor<ScanContext>(resultsPort, LogManager.GetLogger(nameof(MavenResolutionResultsConvertor<ScanContext>)))
                    .Init(mavenPort).Wait();

                var context = new ScanContext(projectPath);
                var commandLineService = container.Resolve<ICommandLineService>();
                foreach (var (path, resolvingConfiguration) in configuration.FileResolveConfigurations)
                {
                    var options = resolvingConfiguration.ResolveOptions;
                    // The resolver the manager chose wins over the options' type, so that a
                    // package.json given to the yarn resolver reaches it.
                    if (resolvingConfiguration.DependencyResolver != null && resolvingConfiguration.DependencyResolver.DependencyType != options.DependencyType)
                    {
                        options = new ResolveOptions(resolvingConfiguration.DependencyResolver.DependencyType);
                    }

                    var payload = ContextualPayload<ManifestResolvingConfiguration, ScanContext>.FromValue(new ManifestResolvingConfiguration(path, options), context);
                    // Maven manifests skip the resolving service. MavenResolution runs here inside
                    // Process, so an exception it throws becomes an error payload for the
                    // convertor instead of escaping the loop.
                    if (options is IMavenResolveOptions)
                    {
                        mavenPort.SendAsync(payload.Process((config, _) => OptionalValue.AsOptional(
                            MavenResolution.ResolveDependencies(commandLineService, projectPath, config.ManifestFileRelativePath, (IMavenResolveOptions)config.ResolveOptions)))).Wait();
                    }
                    else
                    {
                        manifestsPort.SendAsync(payload).Wait();
                    }
                }

                // Ignored files are sent after all resolve configurations, through the same
                // manifests port, with no options and a true third argument.
                foreach (var ignoredFile in configuration.IgnoreFiles)
                {
                    manifestsPort.SendAsync(ContextualPayload<ManifestResolvingConfiguration, ScanContext>.FromValue(new ManifestResolvingConfiguration(ignoredFile, null, true), context)).Wait();
                }

                return results;
            }
        }

        /// <summary>
        /// Scan arguments are registered both as the concrete type and as IScanArguments, so
        /// resolvers can depend on either. The user context is shared as a single instance.
        /// </summary>
        private static IContainer BuildContainer(ScanArguments scanArguments)
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<DependencyResolverRegistrar>();
            builder.RegisterInstance(scanArguments).AsSelf().As<IScanArguments>();
            builder.RegisterType<UserContext>().As<IUserContext>().SingleInstance();
            return builder.Build();
        }
    }
}
