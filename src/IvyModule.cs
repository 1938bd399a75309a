using System.Collections.Generic;
using System.Xml.Serialization;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// A module element of an Ivy report with the revisions resolution met.
    /// </summary>
    public sealed class IvyModule
    {
        [XmlAttribute("organisation")]
        public string Organisation { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("revision")]
        public List<IvyRevision> Revisions { get; set; }
    }
}
