using System.Xml.Serialization;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// The packages element of a packages.config file; Packages is null when it holds no package.
    /// </summary>
    [XmlRoot("packages")]
    public sealed class NugetLegacyPackages
    {
        [XmlElement("package")]
        public NugetLegacyPackage[] Packages { get; set; }
    }
}
