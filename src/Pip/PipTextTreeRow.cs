namespace Peldera.SourceResolver.Pip
{
    /// <summary>
    /// SKELETON: to be written.
    /// </summary>
    public sealed class PipTextTreeRow : TextTreeRow
    {
        public PipTextTreeRow(int depth, string name, string version) : base(depth, name, version) { }
    }
}
