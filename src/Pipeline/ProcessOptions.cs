namespace Peldera.SourceResolver.Pipeline.Common
{
    /// <summary>
    /// How a payload treats an empty value when it is processed.
    /// </summary>
    public enum ProcessOptions
    {
        None,
        IgnoreEmpty
    }
}
