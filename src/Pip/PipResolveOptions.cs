/*
 * Carries the ordered Python versions the pip resolver tries, defaulting to Python3 then Unknown.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Peldera.SourceResolver.Constants;
using Peldera.SourceResolver.Model.Internal;

namespace Peldera.SourceResolver.Pip
{
    public sealed class PipResolveOptions : ResolveOptions
    {
        /// <summary>
        /// Every instance shares the one read-only default sequence unless a caller assigns
        /// another.
        /// </summary>
        public IEnumerable<PythonVersion> VersionsByPriority { get; set; } = DefaultVersionsByPriority;
        public PipResolveOptions() : base(DependencyType.PythonPip) { }
        /// <summary>
        /// Static fields initialise in textual order, so these two must stay above the default
        /// sequence that reads them.
        /// </summary>
        public static readonly PythonVersion DefaultPythonVersion = PythonVersion.Python3;
        public static readonly PythonVersion FallbackPythonVersion = PythonVersion.Unknown;
        public static readonly IEnumerable<PythonVersion> DefaultVersionsByPriority = new ReadOnlyCollection<PythonVersion>(new[] { DefaultPythonVersion, FallbackPythonVersion });
    }
}
