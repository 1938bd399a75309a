namespace Peldera.SourceResolver.Pip
{
    /// <summary>
    /// SKELETON: to be written.
    /// </summary>
    public sealed class PipExtraArgumentsProvider
    {
    }
}
