namespace Peldera.SourceResolver.Pip
{
    /// <summary>
    /// SKELETON: to be written.
    /// </summary>
    public sealed class Pip2CommandsProvider : IPipCommandsProvider
    {
        public string PythonExecutable => throw new System.NotImplementedException();
    }
}
