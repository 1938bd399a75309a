namespace Peldera.SourceResolver
{
    /// <summary>
    /// Reads a JSON file into an object.
    /// </summary>
    public interface IJsonFileParser
    {
        T Parse<T>(string path);
    }
}
