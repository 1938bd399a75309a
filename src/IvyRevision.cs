using System.Collections.Generic;
using System.Xml.Serialization;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// A revision element of an Ivy report module; Evicted and Error are null unless the
    /// revision was evicted or failed.
    /// </summary>
    public sealed class IvyRevision
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("evicted")]
        public string Evicted { get; set; }

        [XmlAttribute("error")]
        public string Error { get; set; }

        [XmlElement("caller")]
        public List<IvyCaller> Callers { get; set; }
    }
}
