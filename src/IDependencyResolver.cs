/*
 * Extends the pattern-and-type declaration with the resolve step: given a base directory, a file
 * path relative to it, its resolve options and a diagnostics scope, a resolver returns a
 * DependencyResolutionResult.
 */
using Peldera.SourceResolver.Model.Internal;
using Peldera.SourceResolver.Pipeline.Common.Diagnostics;

namespace Peldera.SourceResolver
{
    public interface IDependencyResolver : IDependencyResolutionConfiguration
    {
        DependencyResolutionResult ResolveDependencies(string baseDirectory,
                                                       string relativeFilePath,
                                                       ResolveOptions resolveOptions,
                                                       IScanMetadataCollectionScope scope);
    }
}
