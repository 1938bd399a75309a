using System.Threading.Tasks;

namespace Peldera.SourceResolver.Pipeline.Common
{
    /// <summary>
    /// The sending end of a port.
    /// </summary>
    public interface IOutputPort<T, TContext>
    {
        Task SendAsync(IContextualPayload<T, TContext> payload);
    }
}
