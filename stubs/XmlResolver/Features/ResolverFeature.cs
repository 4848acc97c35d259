// Stand-in for the XML resolver library (namespace XmlResolver), which no registry serves here:
// the keys of the settings a catalog resolver takes.
using System;

namespace XmlResolver.Features
{
    /// <summary>A named setting of a <see cref="XmlResolver.Resolver"/>, with the value it has until set.</summary>
    public sealed class ResolverFeature
    {
        /// <summary>The catalog files to consult, in order: an <c>IEnumerable&lt;string&gt;</c> of paths or URIs.</summary>
        public static readonly ResolverFeature CATALOG_FILES =
            new ResolverFeature("http://xmlresolver.org/feature/catalog-files", Array.Empty<string>());

        /// <summary>
        /// Whether public entries apply when a system identifier is given too (a bool): the default of
        /// the catalogs' <c>prefer</c> attribute.
        /// </summary>
        public static readonly ResolverFeature PREFER_PUBLIC =
            new ResolverFeature("http://xmlresolver.org/feature/prefer-public", true);

        public string Name { get; }
        public object DefaultValue { get; }

        private ResolverFeature(string name, object defaultValue)
        {
            Name = name;
            DefaultValue = defaultValue;
        }

        public override string ToString() => Name;
    }
}
