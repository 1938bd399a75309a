/*
 * Nuget-specific resolve options that carry an optional path to a nuget configuration file and are
 * always tagged with the Nuget dependency type.
 */
namespace Peldera.SourceResolver
{
    using Peldera.Infra;
    using Peldera.SourceResolver.Model.Internal;

    public sealed class NugetResolveOptions : ResolveOptions
    {
        public Maybe<string> NugetConfigFullPath { get; }

        public NugetResolveOptions(Maybe<string> nugetConfigFullPath) : base(DependencyType.Nuget)
        {
            this.NugetConfigFullPath = nugetConfigFullPath;
        }
    }
}
