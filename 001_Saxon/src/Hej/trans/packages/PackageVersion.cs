namespace Saxon.Hej.trans.packages
{
    using System;
    using System.Linq;

    /// <summary>A package version (XSLT 3.0 section 3.5.1): integers separated by dots, optionally followed by "-" and a suffix.</summary>
    public class PackageVersion : IEquatable<PackageVersion>, IComparable<PackageVersion>
    {
        private readonly int[] parts;
        private readonly string suffix;

        public PackageVersion(string version)
        {
            int dash = version.IndexOf('-');
            suffix = dash < 0 ? null : version.Substring(dash + 1);
            try
            {
                parts = (dash < 0 ? version : version.Substring(0, dash)).Trim().Split('.').Select(int.Parse).ToArray();
            }
            catch (FormatException)
            {
                throw new XPathException("Invalid package version " + version, "XTSE0020");
            }
        }

        /// <summary>Versions are equal when their suffixes are equal and their integers are, trailing zeros ignored.</summary>
        public bool Equals(PackageVersion other) => other != null && suffix == other.suffix && trimmed().SequenceEqual(other.trimmed());

        public override bool Equals(object other) => Equals(other as PackageVersion);

        public override int GetHashCode() => string.Join(".", trimmed()).GetHashCode();

        private int[] trimmed()
        {
            int n = parts.Length;
            while (n > 1 && parts[n - 1] == 0)
            {
                n--;
            }
            return parts.Take(n).ToArray();
        }

        /// <summary>Versions are ordered by their integers (missing ones counting as zero), then a version with a suffix before one without, then by suffix.</summary>
        public int CompareTo(PackageVersion other)
        {
            for (int i = 0; i < Math.Max(parts.Length, other.parts.Length); i++)
            {
                int c = part(i).CompareTo(other.part(i));
                if (c != 0)
                {
                    return c;
                }
            }
            return suffix == other.suffix ? 0 : suffix == null ? 1 : other.suffix == null ? -1 : string.CompareOrdinal(suffix, other.suffix);
        }

        private int part(int i) => i < parts.Length ? parts[i] : 0;

        /// <summary>True if the version's first integers are those of the prefix (as "1.2.*" requires).</summary>
        public bool hasPrefix(PackageVersion prefix) => Enumerable.Range(0, prefix.parts.Length).All(i => part(i) == prefix.parts[i]);

        public override string ToString() => string.Join(".", parts) + (suffix == null ? "" : "-" + suffix);
    }
}
