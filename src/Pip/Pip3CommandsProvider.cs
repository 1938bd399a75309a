namespace Peldera.SourceResolver.Pip
{
    /// <summary>
    /// Runs pip through Python 3.
    /// </summary>
    public sealed class Pip3CommandsProvider : IPipCommandsProvider
    {
        public string PythonExecutable => "python3";
    }
}
