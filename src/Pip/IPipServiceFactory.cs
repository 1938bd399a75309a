namespace Peldera.SourceResolver.Pip
{
    /// <summary>
    /// Creates a pip service for one Python version.
    /// </summary>
    public interface IPipServiceFactory
    {
        IPipService Create();
    }
}
