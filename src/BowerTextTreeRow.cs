namespace Peldera.SourceResolver
{
    /// <summary>
    /// SKELETON: to be written.
    /// </summary>
    public sealed class BowerTextTreeRow : TextTreeRow
    {
        public BowerTextTreeRow(int depth, string name, string version) : base(depth, name, version) { }
    }
}
