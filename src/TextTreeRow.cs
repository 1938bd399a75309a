namespace Peldera.SourceResolver
{
    /// <summary>
    /// One package line of a package manager's text tree: its depth (0 for a direct dependency),
    /// name and version.
    /// </summary>
    public abstract class TextTreeRow
    {
        protected TextTreeRow(int depth, string name, string version)
        {
            Depth = depth;
            Name = name;
            Version = version;
        }

        public int Depth { get; }

        public string Name { get; }

        public string Version { get; }
    }
}
