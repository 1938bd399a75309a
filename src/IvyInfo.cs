using System.Xml.Serialization;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// The info element of an Ivy report: the project the report was made for.
    /// </summary>
    public sealed class IvyInfo
    {
        [XmlAttribute("organisation")]
        public string Organisation { get; set; }

        [XmlAttribute("module")]
        public string Module { get; set; }

        [XmlAttribute("revision")]
        public string Revision { get; set; }
    }
}
