namespace Peldera.SourceResolver.Pip
{
    /// <summary>
    /// The Python executable of one Python version.
    /// </summary>
    public interface IPipCommandsProvider
    {
        string PythonExecutable { get; }
    }
}
