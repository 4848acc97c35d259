namespace Saxon.Hej
{
    using Saxon.Impl.Helpers;

    /// <summary>Facts about the running product; here, the platform it runs on.</summary>
    public static class Version
    {
        /// <summary>The services of the platform in use: .NET.</summary>
        public static readonly Platform platform = new DotNetPlatform();
    }
}
