namespace Peldera.SourceResolver
{
    /// <summary>
    /// The part of the scan a dependency or a prerequisite failure belongs to.
    /// </summary>
    public enum ResolvingModuleType
    {
        Library,
        ExternalPackageManagersVerification
    }
}
