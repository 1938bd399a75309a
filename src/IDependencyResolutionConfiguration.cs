/*
 * Declares the file patterns and dependency type that a resolver handles.
 */
namespace Peldera.SourceResolver
{
    public interface IDependencyResolutionConfiguration
    {
        ScanFilePattern SupportedFilePatterns { get; }

        DependencyType DependencyType { get; }
    }
}
