using System.Xml.Serialization;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// A caller element of an Ivy report revision: a module that depends on the revision.
    /// </summary>
    public sealed class IvyCaller
    {
        [XmlAttribute("organisation")]
        public string Organisation { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("callerrev")]
        public string CallerRevision { get; set; }
    }
}
