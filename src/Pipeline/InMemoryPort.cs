/*
 * Connects pipeline steps inside one process: subscribers are kept in a list, and SendAsync awaits
 * each one in subscription order before starting the next.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Peldera.SourceResolver.Pipeline.Common
{
    /// <summary>
    /// A port inside one process: sending a payload awaits every subscriber in turn.
    /// </summary>
    public sealed class InMemoryPort<T, TContext> : IInputPort<T, TContext>, IOutputPort<T, TContext>
    {
        private readonly List<Func<IContextualPayload<T, TContext>, Task>> _handlers = new List<Func<IContextualPayload<T, TContext>, Task>>();

        public Task SubscribeAsync(Func<IContextualPayload<T, TContext>, Task> handler)
        {
            _handlers.Add(handler);
            return Task.CompletedTask;
        }

        public async Task SendAsync(IContextualPayload<T, TContext> payload)
        {
            // Only handlers subscribed before the send see the payload. A handler that throws
            // stops the loop, and the exception reaches the sender.
            foreach (var handler in _handlers)
            {
                await handler(payload);
            }
        }
    }
}
