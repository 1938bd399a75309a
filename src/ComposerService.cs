using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Peldera.CommandLineExecution.Abstractions;
using Peldera.Infra;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// Reads a project's locked packages through `composer show`, running `composer install`
    /// first when the project has no composer.lock yet.
    /// </summary>
    public sealed class ComposerService : IComposerService
    {
        private const string Composer = "composer";
        private static readonly IReadOnlyDictionary<string, string> Environment = new Dictionary<string, string>
        {
            ["COMPOSER_ALLOW_SUPERUSER"] = "1",
            ["COMPOSER_NO_INTERACTION"] = "1"
        };

        private readonly ICommandLineService _commandLineService;

        public ComposerService(ICommandLineService commandLineService)
        {
            _commandLineService = commandLineService;
        }

        public bool IsInstalled() => _commandLineService.Succeeds(Composer, "--version");

        public ComposerTreeResult GenerateDependencyTree(string directory)
        {
            return new ComposerTreeResult { Dependencies = Show(directory, "installed", "--tree") };
        }

        public ComposerListResult GenerateAllDependencyList(string directory)
        {
            return new ComposerListResult { Dependencies = Show(directory, "locked") };
        }

        public ComposerListResult GenerateProductionDependencyList(string directory)
        {
            return new ComposerListResult { Dependencies = Show(directory, "locked", "--no-dev") };
        }

        /// <summary>
        /// Composer prints a bare [] instead of an object when there is no package.
        /// </summary>
        private List<ComposerDependency> Show(string directory, string key, params string[] arguments)
        {
            if (!File.Exists(Path.Combine(directory, "composer.lock")))
            {
                Run(directory, "install", "--no-interaction", "--no-progress");
            }

            var output = JToken.Parse(Run(directory, new[] { "show", "--locked", "--format=json" }.Concat(arguments).ToArray()));
            return Packages((output as JObject)?[key], true);
        }

        private string Run(string directory, params string[] arguments)
        {
            return _commandLineService.RunOrThrow(DependencyResolverStatus.Failure, Composer, arguments, directory, Environment).StandardOutput;
        }

        /// <summary>
        /// Nested requirements carry version constraints, so only top-level entries get a version.
        /// Platform requirements (php, ext-*, lib-*, composer-*) are no packages; unlike packages
        /// their names hold no vendor part.
        /// </summary>
        private static List<ComposerDependency> Packages(JToken packages, bool withVersion)
        {
            return packages.EmptyIfNull()
                .Where(package => ((string)package["name"]).Contains('/'))
                .Select(package => new ComposerDependency
                {
                    Name = (string)package["name"],
                    Version = withVersion ? (string)package["version"] : null,
                    Dependencies = Packages(package["requires"], false)
                })
                .ToList();
        }
    }
}
