namespace Peldera.SourceResolver.UserManagement
{
    /// <summary>
    /// The user context of a scan started from the command line.
    /// </summary>
    public sealed class UserContext : IUserContext
    {
    }
}
