namespace Peldera.SourceResolver
{
    /// <summary>
    /// SKELETON: to be written.
    /// </summary>
    public static class GradleWrapperValidationUtil
    {
        public static bool IsWrapperInstalled(string directory) => throw new System.NotImplementedException();
    }
}
