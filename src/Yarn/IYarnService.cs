namespace Peldera.SourceResolver.Yarn
{
    /// <summary>
    /// The yarn commands the yarn resolver runs.
    /// </summary>
    public interface IYarnService
    {
        bool IsInstalled();

        void RunBuildCommand(string directory, bool ignoreScripts);
    }
}
