using System.IO;
using Newtonsoft.Json;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// Reads JSON files with Newtonsoft.Json.
    /// </summary>
    public sealed class JsonParser : IJsonFileParser
    {
        public T Parse<T>(string path)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }
    }
}
