namespace Peldera.SourceResolver
{
    /// <summary>
    /// The package manager ecosystems; PythonPip is another name for Pip.
    /// </summary>
    public enum DependencyType
    {
        Npm,
        Pip,
        Yarn,
        Nuget,
        Composer,
        Gradle,
        Conan,
        Dotnet,
        Maven,
        Bower,
        Sbt,
        PythonPip = Pip
    }
}
