namespace Peldera.SourceResolver
{
    /// <summary>
    /// What an entry of project.assets.json is.
    /// </summary>
    public enum NugetDependencyType
    {
        Package,
        Project
    }
}
