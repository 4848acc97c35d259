namespace Saxon.Hej
{
    /// <summary>Facts about the running product; here, the platform it runs on.</summary>
    public static class Version
    {
        /// <summary>
        /// The services of the platform in use: .NET. The platform class is found by name, so that the core
        /// depends only on the Platform interface.
        /// </summary>
        public static readonly Platform platform = (Platform)global::System.Activator.CreateInstance(
            typeof(Version).Assembly.GetType("Saxon.Impl.Helpers.DotNetPlatform", true));
    }
}
