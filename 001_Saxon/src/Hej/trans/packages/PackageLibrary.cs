namespace Saxon.Hej.trans.packages
{
    using System.Collections.Generic;
    using System.Linq;
    using Saxon.Hej.style;

    /// <summary>The compiled library packages available to the xsl:use-package declarations of a compilation.</summary>
    public class PackageLibrary
    {
        private readonly Dictionary<VersionedPackageName, PackageDetails> packages = new Dictionary<VersionedPackageName, PackageDetails>();

        /// <summary>Add a package under its own name and version.</summary>
        public void addPackage(StylesheetPackage package)
        {
            addPackage(new PackageDetails
            {
                nameAndVersion = new VersionedPackageName(package.getPackageName(), package.getPackageVersion().ToString()),
                loadedPackage = package
            });
        }

        /// <summary>Add a package under the name and version in the details, replacing one known under the same.</summary>
        public void addPackage(PackageDetails details)
        {
            packages[details.nameAndVersion] = details;
        }

        /// <summary>The packages known under the name, whatever their versions.</summary>
        public List<PackageDetails> findPackages(string name) => packages.Values.Where(d => d.nameAndVersion.packageName == name).ToList();
    }
}
