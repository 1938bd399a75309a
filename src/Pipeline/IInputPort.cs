using System;
using System.Threading.Tasks;

namespace Peldera.SourceResolver.Pipeline.Common
{
    /// <summary>
    /// The receiving end of a port: handlers are called for every payload sent.
    /// </summary>
    public interface IInputPort<T, TContext>
    {
        Task SubscribeAsync(Func<IContextualPayload<T, TContext>, Task> handler);
    }
}
