namespace Peldera.SourceResolver
{
    /// <summary>
    /// The scan arguments that resolvers read.
    /// </summary>
    public interface IScanArguments
    {
        string NpmPartialResultsFallbackScriptPath { get; }

        bool IgnoreDevDependencies { get; }
    }
}
