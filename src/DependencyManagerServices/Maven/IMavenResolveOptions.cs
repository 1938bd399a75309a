namespace Peldera.SourceResolver.DependencyManagerServices.Maven
{
    /// <summary>
    /// The pom.xml to resolve and the settings file to resolve it with (null for none).
    /// </summary>
    public interface IMavenResolveOptions
    {
        string ManifestFile { get; }

        string ConfigFileFullPath { get; }
    }
}
