namespace Peldera.SourceResolver.Model.Internal
{
    /// <summary>
    /// One manifest to resolve, or to report as ignored, with the options its resolver gets.
    /// </summary>
    public sealed class ManifestResolvingConfiguration
    {
        public ManifestResolvingConfiguration(string manifestFileRelativePath, ResolveOptions resolveOptions, bool isIgnored = false)
        {
            ManifestFileRelativePath = manifestFileRelativePath;
            ResolveOptions = resolveOptions;
            IsIgnored = isIgnored;
        }

        public string ManifestFileRelativePath { get; }

        public ResolveOptions ResolveOptions { get; }

        public bool IsIgnored { get; }
    }
}
