namespace Saxon.Hej
{
    /// <summary>Facts about the running product: its name, version and release dates, and the platform it runs on.</summary>
    public static class Version
    {
        /// <summary>
        /// The services of the platform in use: .NET. The platform class is found by name, so that the core
        /// depends only on the Platform interface.
        /// </summary>
        public static readonly Platform platform = (Platform)global::System.Activator.CreateInstance(
            typeof(Version).Assembly.GetType("Saxon.Impl.Helpers.DotNetPlatform", true));

        private const string PRODUCT_NAME = "Saxon";
        private const string PRODUCT_VERSION = "1.0";
        private const string MAJOR_RELEASE_DATE = "2026-08-01";
        private const string RELEASE_DATE = "2026-08-01";

        public static string getProductName() => PRODUCT_NAME;

        /// <summary>The version of this build, as major.minor.</summary>
        public static string getProductVersion() => PRODUCT_VERSION;

        /// <summary>The date (yyyy-mm-dd) of the first release of this major version.</summary>
        public static string getMajorReleaseDate() => MAJOR_RELEASE_DATE;

        /// <summary>The date (yyyy-mm-dd) of this release.</summary>
        public static string getReleaseDate() => RELEASE_DATE;
    }
}
