namespace Saxon.Hej.trans.packages
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The package-version of xsl:use-package (XSLT 3.0 section 3.5.2): "*", or a comma-separated list of
    /// ranges, each a version, a prefix "V.*", "V+" (V or later), "to V" (up to V), or "V1 to V2".
    /// </summary>
    public class PackageVersionRanges
    {
        private readonly List<Func<PackageVersion, bool>> ranges = new List<Func<PackageVersion, bool>>();

        public PackageVersionRanges(string value)
        {
            foreach (string r in value.Split(','))
            {
                string s = r.Trim();
                string[] words = s.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (s == "*")
                {
                    ranges.Add(v => true);
                }
                else if (words.Length == 2 && words[0] == "to" || words.Length == 3 && words[1] == "to")
                {
                    PackageVersion low = words.Length == 2 ? null : new PackageVersion(words[0]), high = new PackageVersion(words[words.Length - 1]);
                    ranges.Add(v => (low == null || v.CompareTo(low) >= 0) && v.CompareTo(high) <= 0);
                }
                else if (s.EndsWith(".*"))
                {
                    PackageVersion prefix = new PackageVersion(s.Substring(0, s.Length - 2));
                    ranges.Add(v => v.hasPrefix(prefix));
                }
                else if (s.EndsWith("+"))
                {
                    PackageVersion low = new PackageVersion(s.Substring(0, s.Length - 1));
                    ranges.Add(v => v.CompareTo(low) >= 0);
                }
                else
                {
                    PackageVersion exact = new PackageVersion(s);
                    ranges.Add(v => v.Equals(exact));
                }
            }
        }

        /// <summary>True if the version is in one of the ranges.</summary>
        public bool contains(PackageVersion version) => ranges.Exists(r => r(version));
    }
}
