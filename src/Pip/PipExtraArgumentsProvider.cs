using System.Collections.Generic;

namespace Peldera.SourceResolver.Pip
{
    /// <summary>
    /// The arguments every pip install gets so that it never waits on a prompt.
    /// </summary>
    public sealed class PipExtraArgumentsProvider
    {
        public IReadOnlyList<string> InstallArguments { get; } = new[] { "--no-input", "--disable-pip-version-check" };
    }
}
