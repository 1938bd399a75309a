/*
 * Resolves Gradle dependencies for one build file. It asks the Gradle service for the root
 * project's dependency text rows, then for each configured module's rows, and parses all rows
 * together as one text tree. The result starts with the GradleNotInstalled status, which is
 * returned as is when the service reports Gradle missing. Otherwise the status ends as success, as
 * success with warnings, or as an error status derived from the caught exception.
 */
using System;
using System.IO;
using System.Linq;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Exceptions;
using Peldera.SourceResolver.Model.Internal;
using Peldera.SourceResolver.Pipeline.Common.Diagnostics;

namespace Peldera.SourceResolver
{
	public sealed class GradleDependencyResolver : IDependencyResolver, IDependencyResolutionConfiguration
	{
		private static readonly IExtendedLogger Logger = Peldera.Logging.Logger.LogManager.GetCurrentClassLogger();

		private const string PackageManagerFileName = "build.gradle";
		private const string PackageManagerExtensionFileName = "build.gradle.kts";

		private readonly IGradleService _gradleService;

		public GradleDependencyResolver(IGradleService gradleService)
		{
			_gradleService = gradleService;
		}

		/// <summary>
		/// Matches both the Groovy and the Kotlin build file names.
		/// </summary>
		public ScanFilePattern SupportedFilePatterns => new ScanFilePattern($"{PackageManagerFileName},{PackageManagerExtensionFileName}");

		public DependencyType DependencyType => DependencyType.Gradle;

		public DependencyResolutionResult ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions, IScanMetadataCollectionScope scope)
		{
			using (scope.StartNewScope(nameof(GradleDependencyResolver)))
			{
				Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
				Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);
				// The cast below relies on this check; any other option type fails here instead.
				Ensure.That($"Must be of type {typeof(GradleResolveOptions)}", resolveOptions is GradleResolveOptions);

				var fullFilePath = Path.Combine(baseDirectory, relativeFilePath);

				var gradleResolveOptions = (GradleResolveOptions)resolveOptions;
				var isUseGradleWrapper = gradleResolveOptions.UseGradleWrapper;
				var modules = gradleResolveOptions.Modules;
				var ignoreFailedPackages = gradleResolveOptions.IgnoreFailedPackages;

				var resolutionResult = new DependencyResolutionResult(null)
				{
					PackageManagerFile = relativeFilePath,
					DependencyResolverStatus = DependencyResolverStatus.GradleNotInstalled
				};

				if (!_gradleService.IsInstalled(isUseGradleWrapper))
				{
					Logger.Error($"Gradle package manager is not installed");
					return resolutionResult;
				}

				// Gradle runs from the build file's directory, e.g. baseDirectory/app for the
				// relative path app/build.gradle.
				var rootDirectory = Path.GetDirectoryName(fullFilePath);

				try
				{
					var (textRows, skippedFailedPackages) = _gradleService.ResolveDependencies(rootDirectory, ignoreFailedPackages, isUseGradleWrapper);
					// Copied into a list so module rows can be appended after the root rows,
					// keeping the root rows first.
					var subTreeTextRows = textRows.ToList();
					// The flag is true if the root or any module skipped packages that
					// failed to resolve.
					var hasSkippedFailedPackages = skippedFailedPackages;

					foreach (var module in modules)
					{
						(textRows, skippedFailedPackages) = _gradleService.ResolveModuleDependencies(rootDirectory, module, ignoreFailedPackages, isUseGradleWrapper);
						subTreeTextRows.AddRange(textRows);
						hasSkippedFailedPackages |= skippedFailedPackages;
					}

					// With no rows at all the dependency list is left as it was, yet the status
					// below still becomes a success status.
					if (!subTreeTextRows.IsNullOrEmpty())
					{
						resolutionResult.Dependencies.AddRange(
							TextTreeDependencyResolver<GradleTextTreeRow>.ResolveTreeDependencies(subTreeTextRows));
					}

					// Skipped packages map to the warnings status, none to plain success.
					resolutionResult.DependencyResolverStatus = hasSkippedFailedPackages
						? DependencyResolverStatus.CommandExecutionSucceededWithWarnings
						: DependencyResolverStatus.CommandExecutionSucceeded;
				}
				catch (PackageManagerException e)
				{
					e.Log(Logger);
					// Known package manager failures carry their own status; any other exception
					// becomes UnknownErrorResolvingDependencies, and neither kind is rethrown.
					resolutionResult.DependencyResolverStatus = e.Status;
				}
				catch (Exception e)
				{
					Logger.Error("GradleDependencyResolver failed.", e);
					resolutionResult.DependencyResolverStatus = DependencyResolverStatus.UnknownErrorResolvingDependencies;
				}

				return resolutionResult;
			}
		}
	}
}
