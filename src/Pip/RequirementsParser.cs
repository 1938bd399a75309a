using System.Collections.Generic;

namespace Peldera.SourceResolver.Pip
{
    /// <summary>
    /// SKELETON: to be written.
    /// </summary>
    public static class RequirementsParser
    {
        public static IEnumerable<string> GetPackageNames(string path) => throw new System.NotImplementedException();
    }
}
