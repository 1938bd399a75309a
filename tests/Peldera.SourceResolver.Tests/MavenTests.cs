/*
 * Covers Maven resolution run offline against a fixed local repository, and how
 * MavenResolutionResultsConvertor turns an error payload into a result status. Project writes each
 * POM together with a settings.xml under .cxsca.configurations. Convert connects an input port to
 * the convertor and subscribes to its output port. It then sends one error payload and returns the
 * status of the single result that comes back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Peldera.Logging.Logger;
using Peldera.SourceResolver.DependencyManagerServices.Maven;
using Peldera.SourceResolver.Exceptions;
using Peldera.SourceResolver.Pipeline.Common;
using Xunit;

namespace Peldera.SourceResolver.Tests
{
    public sealed class MavenTests
    {
        /// <summary>
        /// Points Maven at a local repository folder and sets offline mode, so resolution can use
        /// only what that folder already holds.
        /// </summary>
        private const string Settings = "<settings><localRepository>/usr/share/maven-repo</localRepository><offline>true</offline></settings>";

        [Fact]
        public void PomResolvesOfflineFromDebianRepository()
        {
            using var project = Project("pom.xml",
                "<dependencies><dependency><groupId>org.apache.commons</groupId><artifactId>commons-lang3</artifactId><version>3.12.0</version></dependency>" +
                "<dependency><groupId>junit</groupId><artifactId>junit</artifactId><version>4.13.2</version><scope>test</scope></dependency></dependencies>");

            var result = TempProject.Single(Program.Resolve(project.Path, new ScanArguments()), "pom.xml");

            // Debian's repository lacks the default build plugins' POMs, so mvn warns.
            Assert.Equal(DependencyResolverStatus.CommandExecutionSucceededWithWarnings, result.DependencyResolverStatus);
            var dependencies = result.Dependencies.ToDictionary(d => d.Id.Name);
            // commons-lang3 is declared without a scope and must be reported as direct.
            Assert.True(dependencies["org.apache.commons:commons-lang3"].IsDirect);
            Assert.Equal("4.13.2", dependencies["junit:junit"].Id.Version);
            // junit has test scope and is still reported as direct at its declared version. Its
            // one child, hamcrest, is transitive.
            Assert.True(dependencies["junit:junit"].IsDirect);
            Assert.Equal("org.hamcrest:hamcrest", dependencies["junit:junit"].Children.Single().Name);
            Assert.False(dependencies["org.hamcrest:hamcrest"].IsDirect);
        }

        [Fact]
        public void MissingParentPomReportsTheFailureForTheTopMostPom()
        {
            // The parent coordinates name nothing in the repository, so Maven cannot build the
            // project model for app/pom.xml.
            using var project = Project("app/pom.xml", "<parent><groupId>no</groupId><artifactId>such</artifactId><version>1</version></parent>");

            var result = TempProject.Single(Program.Resolve(project.Path, new ScanArguments()), "app/pom.xml");

            // The missing parent gives UnknownErrorResolvingDependencies and an empty dependency
            // list, reported against app/pom.xml, which is the top-most POM in this project.
            Assert.Equal(DependencyResolverStatus.UnknownErrorResolvingDependencies, result.DependencyResolverStatus);
            Assert.Empty(result.Dependencies);
        }

        [Fact]
        public void ConvertorTakesThePackageManagerExceptionStatus()
        {
            // A PackageManagerException carries its own status, and that status comes back
            // unchanged.
            Assert.Equal(DependencyResolverStatus.Failure, Convert(new PackageManagerException("mvn failed", DependencyResolverStatus.Failure)));
        }

        [Fact]
        public void ConvertorReportsAnyOtherErrorAsUnknown()
        {
            // Any other exception type comes back as UnknownErrorResolvingDependencies.
            Assert.Equal(DependencyResolverStatus.UnknownErrorResolvingDependencies, Convert(new InvalidOperationException("bug")));
        }

        /// <summary>
        /// Wraps content in a minimal project with fixed coordinates t:t:1, then writes the offline
        /// settings and the POM at the given path.
        /// </summary>
        private static TempProject Project(string pom, string content)
        {
            return new TempProject().Write(".cxsca.configurations/settings.xml", Settings).Write(pom,
                $"<project><modelVersion>4.0.0</modelVersion><groupId>t</groupId><artifactId>t</artifactId><version>1</version>{content}</project>");
        }

        private static DependencyResolverStatus Convert(Exception error)
        {
            // Two empty POMs, one nested under a. The error result must name pom.xml, the top-most
            // of the two, as its file.
            using var project = new TempProject().Write("a/pom.xml", "").Write("pom.xml", "");
            DependencyResolutionResult result = null;
            // The subscriber copies each published result into the local variable. The asserts
            // read it only after SendAsync(...).Wait() returns, so the test counts on delivery
            // finishing before that task completes.
            var output = new InMemoryPort<DependencyResolutionResult, ScanContext>();
            output.SubscribeAsync(payload => Task.FromResult(result = payload.Value)).Wait();
            var input = new InMemoryPort<MavenDependencyServiceResolutionResult, ScanContext>();
            new MavenResolutionResultsConvertor<ScanContext>(output, LogManager.GetLogger("test")).Init(input).Wait();

            // The error is wrapped in a ScanPipelineException. The status expected back is decided
            // by the inner exception's type, so the convertor looks through the wrapper.
            input.SendAsync(ContextualPayload<MavenDependencyServiceResolutionResult, ScanContext>.FromError(new ScanPipelineException(error.Message, error), new ScanContext(project.Path))).Wait();

            Assert.Equal("pom.xml", result.PackageManagerFile);
            return result.DependencyResolverStatus;
        }
    }
}
