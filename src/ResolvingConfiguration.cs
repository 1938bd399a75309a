/*
 * Pairs a dependency resolver with the resolve options to use for one manifest file.
 */
namespace Peldera.SourceResolver
{
    using Peldera.SourceResolver.Model.Internal;

    public sealed class ResolvingConfiguration
    {
        public IDependencyResolver DependencyResolver { get; set; }
        public ResolveOptions ResolveOptions { get; set; }
    }
}
