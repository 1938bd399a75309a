using System;

namespace Peldera.SourceResolver.Exceptions
{
    /// <summary>
    /// Something the scan needs before resolving is missing or broken.
    /// </summary>
    public sealed class PrerequisiteException : Exception
    {
        public PrerequisiteException(string message, ResolvingModuleType module, string remediation, string details, string exception)
            : base($"{message} [module={module}] {remediation} {details}{Environment.NewLine}{exception}")
        {
        }
    }
}
