/*
 * Autofac module that wires the package manager services, the resolvers for each ecosystem, the
 * resolve-option analyzers and the resolution manager. A builder property can turn partial results
 * off, and that choice is passed into the NuGet service and both pip service factories. The two
 * pip factories are keyed by Python version and differ only in their commands provider. Resolvers
 * are exposed through all their interfaces and tagged with their package manager type as metadata.
 */
using Autofac;
using Peldera.CommandLineExecution.Abstractions;
using Peldera.CommandLineExecution.Autofac;
using Peldera.CommandLineExecution.Implementations;
using Peldera.SourceResolver.DI;
using Peldera.SourceResolver.Pip;
using Peldera.SourceResolver.Yarn;

namespace Peldera.SourceResolver
{
    public sealed class DependencyResolverRegistrar : Module
    {
        public static readonly string UsePartialResultsKey = "usePartialResults";

        protected override void Load(ContainerBuilder builder)
        {
            // A missing property means true; a present value must be a bool or the cast throws
            // InvalidCastException, so a stored false turns partial results off.
            bool usePartialResults = !builder.Properties.ContainsKey(UsePartialResultsKey) || (bool)builder.Properties[UsePartialResultsKey];

            // Package manager services are single instances, shared by every resolver in the
            // container.
            builder.RegisterType<NpmService>().As<INpmService>().SingleInstance();
            builder.RegisterType<PipService>().As<IPipService>().SingleInstance();
            builder.RegisterType<BowerService>().As<IBowerService>().SingleInstance();
            builder.RegisterType<GradleService>().As<IGradleService>().SingleInstance();
            // A delegate is used so the flag read above can be passed in alongside the two
            // resolved services.
            builder.Register(context => new NugetService(context.Resolve<CommandLineExecution.Abstractions.ICommandLineService>(), context.Resolve<UserManagement.IUserContext>(), usePartialResults)).As<INugetService>().SingleInstance();
            builder.RegisterType<ComposerService>().As<IComposerService>().SingleInstance();
            builder.RegisterType<SbtService>().As<ISbtService>().SingleInstance();
            builder.RegisterType<YarnService>().As<IYarnService>().SingleInstance();
            builder.RegisterType<YarnDependenciesProvider>().As<IYarnDependenciesProvider>().SingleInstance();
            // Without SingleInstance this uses Autofac's default, which creates a new instance for
            // each dependency.
            builder.RegisterType<LernaService>().As<ILernaService>();
            builder.RegisterType<JsonParser>().As<IJsonFileParser>().SingleInstance();

            // Registration order matters, because the manager picks the first resolver whose
            // pattern matches a file name in the order these are enumerated.
            builder.RegisterType<NpmDependencyResolver>()
                   .AsImplementedInterfaces()
                   .WithMetadata<DependencyResolverMetadata>(cfg => cfg.For(drm => drm.DependencyType, DependencyType.Npm));
            builder.RegisterType<PipDependencyResolver>()
                   .AsImplementedInterfaces()
                   .WithMetadata<DependencyResolverMetadata>(cfg => cfg.For(drm => drm.DependencyType, DependencyType.Pip));
            builder.RegisterType<NugetDependencyResolver>()
                   .AsImplementedInterfaces()
                   .WithMetadata<DependencyResolverMetadata>(cfg => cfg.For(drm => drm.DependencyType, DependencyType.Nuget));
            // Both NuGet resolvers carry the Nuget type in their metadata.
            builder.RegisterType<NugetLegacyDependencyResolver>()
                   .AsImplementedInterfaces()
                   .WithMetadata<DependencyResolverMetadata>(cfg => cfg.For(drm => drm.DependencyType, DependencyType.Nuget));
            builder.RegisterType<BowerDependencyResolver>()
                   .AsImplementedInterfaces()
                   .WithMetadata<DependencyResolverMetadata>(cfg => cfg.For(drm => drm.DependencyType, DependencyType.Bower));
            builder.RegisterType<GradleDependencyResolver>()
                   .AsImplementedInterfaces()
                   .WithMetadata<DependencyResolverMetadata>(cfg => cfg.For(drm => drm.DependencyType, DependencyType.Gradle));
            // AsSelf also lets this resolver be requested by its concrete type.
            builder.RegisterType<YarnDependencyResolver>().AsImplementedInterfaces().AsSelf()
                   .WithMetadata<DependencyResolverMetadata>(cfg => cfg.For(drm => drm.DependencyType, DependencyType.Yarn));
            builder.RegisterType<ComposerDependencyResolver>()
                   .AsImplementedInterfaces()
                   .WithMetadata<DependencyResolverMetadata>(cfg => cfg.For(drm => drm.DependencyType, DependencyType.Composer));
            builder.RegisterType<SbtDependencyResolver>()
                   .AsImplementedInterfaces()
                   .WithMetadata<DependencyResolverMetadata>(cfg => cfg.For(drm => drm.DependencyType, DependencyType.Sbt));

            builder.RegisterType<MavenDependencyResolutionConfiguration>().AsImplementedInterfaces();

            builder.RegisterType<GradleResolveOptions>().AsSelf();

            // Each analyzer joins the IResolveOptionsAnalyzer collection, and the manager merges
            // the results in registration order, with later analyzers only filling gaps.
            builder.RegisterType<GradleResolveOptionsAnalyzer>().As<IResolveOptionsAnalyzer>();
            builder.RegisterType<NpmResolveOptionsAnalyzer>().As<IResolveOptionsAnalyzer>();
            builder.RegisterType<NugetResolveOptionsAnalyzer>().As<IResolveOptionsAnalyzer>();
            builder.RegisterType<MavenResolveOptionsAnalyzer>().As<IResolveOptionsAnalyzer>();

            builder.RegisterType<DependencyResolutionManager>().As<IDependencyResolutionManager>();
            builder.RegisterType<ConfigurationFileProvider>().As<IConfigurationFileProvider>();
            
            //Python2
            builder.Register(context => new PipServiceFactory(new Pip2CommandsProvider(), context.Resolve<ICommandLineService>(), new PipExtraArgumentsProvider(),  usePartialResults))
                                                              .Keyed<IPipServiceFactory>(PythonVersion.Python2);
            //Python3
            builder.Register(context => new PipServiceFactory(new Pip3CommandsProvider(), context.Resolve<ICommandLineService>(), new PipExtraArgumentsProvider(), usePartialResults))
                                                              .Keyed<IPipServiceFactory>(PythonVersion.Python3);

            // Although it is placed after the pip factories, this is the last analyzer registered
            // in this module, so its entries rank lowest when merged.
            builder.RegisterType<PipResolveOptionsAnalyzer>().As<IResolveOptionsAnalyzer>();

            // There is one command line service per lifetime scope, shared by everything resolved
            // within that scope.
            builder.RegisterLocalCommandLineService().WithILoggerParameter().InstancePerLifetimeScope();
            // A fresh fallback service is created for each dependency that needs it.
            builder.RegisterType<NpmPartialResultFallbackService>().AsSelf().InstancePerDependency();
        }
    }
}
