namespace Saxon.Hej.trans.packages
{
    using Saxon.Hej.style;

    /// <summary>An entry of a package library: the name and version under which a compiled package is known.</summary>
    public class PackageDetails
    {
        public VersionedPackageName nameAndVersion;
        public StylesheetPackage loadedPackage;
    }
}
