/*
 * Registers LocalCommandLineService in Autofac as ICommandLineService and returns the
 * registration, so callers can chain settings such as its logger.
 */
using Autofac.Builder;
using Peldera.CommandLineExecution.Abstractions;
using Peldera.CommandLineExecution.Implementations;

namespace Peldera.CommandLineExecution.Autofac
{
    /// <summary>
    /// Registers the local command line service in an Autofac container.
    /// </summary>
    public static class CommandLineServiceRegistration
    {
        public static IRegistrationBuilder<LocalCommandLineService, ConcreteReflectionActivatorData, SingleRegistrationStyle> RegisterLocalCommandLineService(this global::Autofac.ContainerBuilder builder)
        {
            // Inside this namespace the bare name Autofac would bind to
            // Peldera.CommandLineExecution.Autofac, so global:: is needed. The static call form is
            // used because no using brings in the extension.
            return global::Autofac.RegistrationExtensions.RegisterType<LocalCommandLineService>(builder).As<ICommandLineService>();
        }
    }
}
