using System.Threading.Tasks;

namespace Peldera.SourceResolver.Pipeline.Common
{
    /// <summary>
    /// A step that subscribes to an input port and handles each payload sent to it.
    /// </summary>
    public interface IPipelineStep<TIn, TContext>
    {
        Task Init(IInputPort<TIn, TContext> inputPort);
    }
}
