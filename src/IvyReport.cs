using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// An Ivy resolution report (ivy-report element) as sbt writes one per configuration.
    /// </summary>
    [XmlRoot("ivy-report")]
    public sealed class IvyReport
    {
        [XmlElement("info")]
        public IvyInfo Info { get; set; }

        [XmlArray("dependencies")]
        [XmlArrayItem("module")]
        public List<IvyModule> Modules { get; set; }

        /// <summary>
        /// One entry per revision neither evicted nor in error, direct when the project of the
        /// report calls it, with the other callers as its parents.
        /// </summary>
        public IReadOnlyCollection<SbtResolvedDependency> ToResolvedDependenciesTree()
        {
            var project = new ResolvedDependencyId($"{Info.Organisation}:{Info.Module}", Info.Revision);
            return Modules.SelectMany(module => module.Revisions
                              .Where(revision => revision.Evicted == null && revision.Error == null)
                              .Select(revision =>
                              {
                                  var callers = revision.Callers.Select(caller => new ResolvedDependencyId($"{caller.Organisation}:{caller.Name}", caller.CallerRevision)).ToList();
                                  var dependency = new ResolvedDependency($"{module.Organisation}:{module.Name}", revision.Name, callers.Contains(project), false, ResolvingModuleType.Library);
                                  return new SbtResolvedDependency(dependency, callers.Where(caller => !caller.Equals(project)).ToList());
                              }))
                          .ToList();
        }
    }
}
