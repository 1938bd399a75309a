namespace Peldera.SourceResolver.Model.Internal
{
    /// <summary>
    /// Options handed to a resolver for one manifest; the dependency type picks the resolver.
    /// </summary>
    public class ResolveOptions
    {
        public ResolveOptions(DependencyType dependencyType)
        {
            DependencyType = dependencyType;
        }

        public DependencyType DependencyType { get; }
    }
}
