namespace Peldera.SourceResolver
{
    /// <summary>
    /// The lerna commands the npm resolver runs for a monorepo root.
    /// </summary>
    public interface ILernaService
    {
        bool IsInstalled();

        void RunBootstrapCommand(string directory, bool hoist);
    }
}
