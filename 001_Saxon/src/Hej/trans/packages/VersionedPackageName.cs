namespace Saxon.Hej.trans.packages
{
    /// <summary>The name and version of a package.</summary>
    public class VersionedPackageName
    {
        public readonly string packageName;
        public readonly PackageVersion packageVersion;

        public VersionedPackageName(string packageName, string version)
        {
            this.packageName = packageName;
            packageVersion = new PackageVersion(version);
        }

        public override bool Equals(object other) =>
            other is VersionedPackageName v && v.packageName == packageName && v.packageVersion.Equals(packageVersion);

        /// <summary>
        /// Hashes the same two fields that Equals compares, so equal names give equal hashes.
        /// </summary>
        public override int GetHashCode() => packageName.GetHashCode() ^ packageVersion.GetHashCode();

        public override string ToString() => packageName + " (" + packageVersion + ")";
    }
}
