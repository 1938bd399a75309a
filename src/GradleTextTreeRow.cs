namespace Peldera.SourceResolver
{
    /// <summary>
    /// SKELETON: to be written.
    /// </summary>
    public sealed class GradleTextTreeRow : TextTreeRow
    {
        public GradleTextTreeRow(int depth, string name, string version) : base(depth, name, version) { }
    }
}
