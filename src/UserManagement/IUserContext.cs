namespace Peldera.SourceResolver.UserManagement
{
    /// <summary>
    /// The user a scan runs for.
    /// </summary>
    public interface IUserContext
    {
    }
}
