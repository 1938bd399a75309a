/*
 * Converts Maven resolution results arriving on an input port into dependency resolution results
 * on an output port. Each payload is processed with empty values ignored. If the payload has an
 * error, HandleError turns it into a status. Otherwise the Maven dependencies are copied in and
 * the status is set from the warning flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.DependencyManagerServices.Maven;
using Peldera.SourceResolver.Exceptions;
using Peldera.SourceResolver.Pipeline.Common;
using static MoreLinq.Extensions.ExceptByExtension;

namespace Peldera.SourceResolver
{
    public sealed class MavenResolutionResultsConvertor<TContext> :
        IPipelineStep<MavenDependencyServiceResolutionResult, TContext>
        where TContext : IScanContext
    {
        private readonly IOutputPort<DependencyResolutionResult, TContext> _outputPort;
        private readonly IExtendedLogger _logger;

        public MavenResolutionResultsConvertor(IOutputPort<DependencyResolutionResult, TContext> outputPort, IExtendedLogger logger)
        {
            _outputPort = outputPort;
            _logger = logger;
        }

        public Task Init(IInputPort<MavenDependencyServiceResolutionResult, TContext> inputPort)
        {
            return inputPort.SubscribeAsync(HandleInputPayload);
        }

        private Task HandleInputPayload(IContextualPayload<MavenDependencyServiceResolutionResult, TContext> payload)
        {
            var output = payload.Process<DependencyResolutionResult>(
                (results, context) => OptionalValue.AsOptional(ConvertMavenResultsToDependencyResolutionResult(payload, results, context)),
                ProcessOptions.IgnoreEmpty);

            return _outputPort.SendAsync(output);
        }

        private DependencyResolutionResult ConvertMavenResultsToDependencyResolutionResult(
            IContextualPayload<MavenDependencyServiceResolutionResult, TContext> payload,
            MavenDependencyServiceResolutionResult results, TContext context)
        {
            // Starts as MavenManagerNotInstalled; the manifest path falls back to the one derived
            // from the context when results is null.
            var resolutionResult = new DependencyResolutionResult(null)
            {
                DependencyResolverStatus = DependencyResolverStatus.MavenManagerNotInstalled,
                PackageManagerFile = results?.ManifestFileRelativePath ?? MavenResolution.GetMavenManifestFile(context)
            };

            // When the payload's error is handled, the result keeps the status HandleError set and
            // no dependencies are copied.
            var wasErrorHandled = payload.HandleError((e, _)=> HandleError(resolutionResult, e));

            if (!wasErrorHandled)
            {
                var (dependencies, hasWarnings) = results;

                // MoreLinq ExceptBy drops entries whose Id is already present as well as repeated
                // Ids, keeping the first of each, so two Maven entries with the same Id add one.
                resolutionResult.Dependencies.AddRange(dependencies.ExceptBy(resolutionResult.Dependencies, rd => rd.Id));
                resolutionResult.DependencyResolverStatus = hasWarnings
                    ? DependencyResolverStatus.CommandExecutionSucceededWithWarnings
                    : DependencyResolverStatus.CommandExecutionSucceeded;
            }

            return resolutionResult;
        }

        private void HandleError(DependencyResolutionResult resolutionResult, ScanPipelineException e)
        {
            // Only the inner exception is examined. A PackageManagerException supplies its own
            // status; anything else is logged with the wrapping exception and becomes
            // UnknownErrorResolvingDependencies.
            if (e.InnerException is PackageManagerException packageManagerException)
            {
                packageManagerException.Log(_logger);
                resolutionResult.DependencyResolverStatus = packageManagerException.Status;
            }
            else
            {
                _logger.Error($"{nameof(MavenResolutionResultsConvertor<TContext>)} failed.", e);
                resolutionResult.DependencyResolverStatus = DependencyResolverStatus.UnknownErrorResolvingDependencies;
            }
        }
    }
}
