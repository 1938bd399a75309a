/*
 * Outcomes a manifest's resolution can report, from success through failed commands to missing
 * package managers and parse errors.
 */
namespace Peldera.SourceResolver
{
    /// <summary>
    /// How resolving one manifest ended.
    /// </summary>
    public enum DependencyResolverStatus
    {
        /// <summary>
        /// Members take implicit values from 0 in declaration order, so Success is the default.
        /// Inserting a member shifts every later number.
        /// </summary>
        Success,
        PartialSuccess,
        Ok,
        Error,
        Failure,
        OtherError,
        SourceResolverFailed,
        ScanIgnoredFile,
        IgnoredConfiguration,
        CommandExecutionSucceeded,
        CommandExecutionSucceededWithWarnings,
        UnknownErrorResolvingDependencies,
        NpmManagerNotInstalled,
        PipManagerNotInstalled,
        YarnManagerNotInstalled,
        NugetManagerNotInstalled,
        ComposerManagerNotInstalled,
        ComposerNotInstalled,
        CondaManagerNotInstalled,
        DotnetManagerNotInstalled,
        MavenManagerNotInstalled,
        GradleNotInstalled,
        PrerequisiteFailureNpm,
        PrerequisiteFailureLerna,
        PrerequisiteFailureNuget,
        YarnMissingInstallError,
        SbtRunningError,
        IvyReportParseError
    }
}
