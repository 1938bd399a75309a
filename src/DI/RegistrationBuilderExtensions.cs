/*
 * Gives LocalCommandLineService's constructor a logger named after that class. It is chained onto
 * the registration that RegisterLocalCommandLineService returns.
 */
using Autofac;
using Autofac.Builder;
using Peldera.CommandLineExecution.Implementations;
using Peldera.Logging.Logger;

namespace Peldera.SourceResolver.DI
{
    /// <summary>
    /// Gives the command line service its logger when Autofac creates it.
    /// </summary>
    public static class RegistrationBuilderExtensions
    {
        public static IRegistrationBuilder<LocalCommandLineService, ConcreteReflectionActivatorData, SingleRegistrationStyle> WithILoggerParameter(
            this IRegistrationBuilder<LocalCommandLineService, ConcreteReflectionActivatorData, SingleRegistrationStyle> registration)
        {
            // The logger is fetched once, when this runs. That same instance goes to every service
            // Autofac builds from the registration.
            return registration.WithParameter(TypedParameter.From(LogManager.GetLogger(nameof(LocalCommandLineService))));
        }
    }
}
