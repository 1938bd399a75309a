/*
 * Holds one yarn.lock entry's fields plus the direct and development flags set from package.json.
 * AllDependencies joins the regular and optional child specifiers, treats a missing list as empty,
 * and builds a new list on every read.
 */
namespace Peldera.SourceResolver
{
    using System.Collections.Generic;
    using System.Linq;
    using Peldera.Infra;

    public sealed class YarnPackageLockDependency
    {
        public YarnPackageLockDependency()
        {
            this.IsDevelopment = false;
        }

        public string Version { get; set; }

        public string Resolved { get; set; }

        public string Integrity { get; set; }

        public bool IsDirect { get; set; }

        public bool IsDevelopment { get; set; }

        public List<string> Dependencies { get; set; }

        public List<string> OptionalDependencies { get; set; }

        public IReadOnlyCollection<string> AllDependencies => this.Dependencies.EmptyIfNull()
                                                                  .Concat(this.OptionalDependencies.EmptyIfNull())
                                                                  .ToList();
    }
}
