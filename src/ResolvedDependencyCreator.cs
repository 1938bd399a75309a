/*
 * Factory helpers that build library-type resolved dependencies for npm, yarn, Composer and NuGet,
 * attaching the resolved location where the ecosystem reports one.
 */
namespace Peldera.SourceResolver
{
    /// <summary>
    /// Creates resolved dependencies for each ecosystem.
    /// </summary>
    public static class ResolvedDependencyCreator
    {
        public static ResolvedDependency CreateNpm(string name, string version, bool isDirect, bool isDevelopment, string resolved)
        {
            return new ResolvedDependency(name, version, isDirect, isDevelopment, ResolvingModuleType.Library) { ResolvedLocation = resolved };
        }

        /// <summary>
        /// Unlike CreateNpm, this takes isDevelopment before isDirect, so callers must pass the
        /// flags in that order.
        /// </summary>
        public static ResolvedDependency CreateYarn(string name, string version, bool isDevelopment, bool isDirect, string resolved)
        {
            return new ResolvedDependency(name, version, isDirect, isDevelopment, ResolvingModuleType.Library) { ResolvedLocation = resolved };
        }

        /// <summary>
        /// No resolved location is given, so ResolvedLocation stays null.
        /// </summary>
        public static ResolvedDependency CreateComposer(string name, string version, bool isDirect, bool isDevelopment)
        {
            return new ResolvedDependency(name, version, isDirect, isDevelopment, ResolvingModuleType.Library);
        }

        /// <summary>
        /// NuGet dependencies are never marked as development dependencies.
        /// </summary>
        public static ResolvedDependency CreateNuget(string name, string version, bool isDirect)
        {
            return new ResolvedDependency(name, version, isDirect, false, ResolvingModuleType.Library);
        }
    }
}
