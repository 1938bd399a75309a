/*
 * Carries the package manager type attached to each resolver registration as metadata.
 */
namespace Peldera.SourceResolver
{
    public sealed class DependencyResolverMetadata
    {
        public DependencyType DependencyType  {get;set;}
    }
}
