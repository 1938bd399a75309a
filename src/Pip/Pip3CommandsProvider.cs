namespace Peldera.SourceResolver.Pip
{
    /// <summary>
    /// SKELETON: to be written.
    /// </summary>
    public sealed class Pip3CommandsProvider : IPipCommandsProvider
    {
        public string PythonExecutable => throw new System.NotImplementedException();
    }
}
