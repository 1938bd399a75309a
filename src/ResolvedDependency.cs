using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// One resolved package with the ids of the packages it depends on.
    /// </summary>
    public sealed class ResolvedDependency
    {
        public ResolvedDependency(string name, string version, bool isDirect, bool isDevelopment, ResolvingModuleType moduleType)
        {
            Id = new ResolvedDependencyId(name, version);
            IsDirect = isDirect;
            IsDevelopment = isDevelopment;
            ModuleType = moduleType;
        }

        public ResolvedDependencyId Id { get; }

        public bool IsDirect { get; set; }

        public bool IsDevelopment { get; }

        public ResolvingModuleType ModuleType { get; }

        /// <summary>
        /// Where the package manager got the package from, when it says.
        /// </summary>
        public string ResolvedLocation { get; set; }

        public List<ResolvedDependencyId> Children { get; } = new List<ResolvedDependencyId>();

        public void AddChild(ResolvedDependencyId id)
        {
            if (!Children.Contains(id))
            {
                Children.Add(id);
            }
        }
    }
}
