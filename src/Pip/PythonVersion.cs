namespace Peldera.SourceResolver.Pip
{
    /// <summary>
    /// The Python versions a requirements file can be resolved with.
    /// </summary>
    public enum PythonVersion
    {
        Python2,
        Python3,
        Unknown
    }
}
