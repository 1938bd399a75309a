using System.Xml.Serialization;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// One package element of a packages.config file.
    /// </summary>
    public sealed class NugetLegacyPackage
    {
        [XmlAttribute("id")]
        public string Name { get; set; }

        [XmlAttribute("version")]
        public string Version { get; set; }

        [XmlAttribute("developmentDependency")]
        public bool IsDevelopment { get; set; }
    }
}
