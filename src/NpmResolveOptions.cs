/*
 * Immutable per-manifest npm settings, fixed to DependencyType.Npm. They say whether a missing
 * lock file is filled by an install or by lock-only generation, whether Lerna and hoisting are
 * used, and give an optional npm configuration file path, null by default.
 */
using JetBrains.Annotations;
using Peldera.SourceResolver.Model.Internal;

namespace Peldera.SourceResolver
{
    [UsedImplicitly]
    public sealed class NpmResolveOptions : ResolveOptions
    {
        public bool InstallDependencies { get; }

        public bool UseLerna { get; }

        public bool LernaHoist { get; }

        public string ConfigFileFullPath { get; }

        public NpmResolveOptions(
            bool installDependencies,
            bool useLerna,
            bool lernaHoist,
            string configFileFullPath = null) : base(DependencyType.Npm)
        {
            InstallDependencies = installDependencies;
            UseLerna = useLerna;
            LernaHoist = lernaHoist;
            ConfigFileFullPath = configFileFullPath;
        }
    }
}
