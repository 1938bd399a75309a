namespace Peldera.SourceResolver.Pip
{
    /// <summary>
    /// Runs pip through Python 2.
    /// </summary>
    public sealed class Pip2CommandsProvider : IPipCommandsProvider
    {
        public string PythonExecutable => "python2";
    }
}
