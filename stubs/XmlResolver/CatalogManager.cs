// Stand-in for the XML resolver library (namespace XmlResolver), which no registry serves here:
// reads OASIS XML catalog files and answers lookups from their entries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Entry = (string Kind, string Key, string Value, bool PreferPublic);

namespace XmlResolver
{
    /// <summary>
    /// Reads OASIS XML catalogs (each file once, when first needed) and looks up their system,
    /// public, uri, rewriteSystem and rewriteURI entries, following nextCatalog entries when a
    /// catalog has no answer. Other entries and elements outside the catalog namespace are ignored;
    /// a catalog that cannot be read counts as empty.
    /// </summary>
    internal class CatalogManager
    {
        private const string CatalogNamespace = "urn:oasis:names:tc:entity:xmlns:xml:catalog";

        private readonly List<string> files = new List<string>();
        private readonly bool preferPublic;
        private readonly Dictionary<string, List<Entry>> loaded = new Dictionary<string, List<Entry>>();

        public CatalogManager(IEnumerable<string> catalogFiles, bool preferPublic)
        {
            foreach (string file in catalogFiles)
            {
                files.Add(Uri.TryCreate(file, UriKind.Absolute, out Uri uri)
                    ? uri.AbsoluteUri
                    : new Uri(Path.GetFullPath(file)).AbsoluteUri);
            }
            this.preferPublic = preferPublic;
        }

        /// <summary>The mapping of a URI by uri and rewriteURI entries, or null.</summary>
        public string LookupUri(string uri) =>
            Search(files, new HashSet<string>(), entries => Match(entries, "uri", "rewriteURI", uri));

        /// <summary>
        /// The mapping of an external identifier by system and rewriteSystem entries, then by public
        /// entries (only those preferring public when a system identifier is given), or null.
        /// </summary>
        public string LookupEntity(string publicId, string systemId)
        {
            string normalizedPublicId = publicId == null ? null : Regex.Replace(publicId.Trim(), "\\s+", " ");
            return Search(files, new HashSet<string>(), entries =>
            {
                string hit = systemId == null ? null : Match(entries, "system", "rewriteSystem", systemId);
                if (hit == null && normalizedPublicId != null)
                {
                    foreach (Entry entry in entries)
                    {
                        if (entry.Kind == "public" && entry.Key == normalizedPublicId && (systemId == null || entry.PreferPublic))
                        {
                            return entry.Value;
                        }
                    }
                }
                return hit;
            });
        }

        private string Search(IEnumerable<string> catalogs, HashSet<string> visited, Func<List<Entry>, string> lookup)
        {
            foreach (string catalog in catalogs)
            {
                if (!visited.Add(catalog))
                {
                    continue;
                }
                List<Entry> entries = Load(catalog);
                string hit = lookup(entries) ?? Search(NextCatalogs(entries), visited, lookup);
                if (hit != null)
                {
                    return hit;
                }
            }
            return null;
        }

        private static IEnumerable<string> NextCatalogs(List<Entry> entries)
        {
            foreach (Entry entry in entries)
            {
                if (entry.Kind == "nextCatalog")
                {
                    yield return entry.Value;
                }
            }
        }

        /// <summary>An exact match of an entry of the given kind, else the longest matching rewrite prefix.</summary>
        private static string Match(List<Entry> entries, string kind, string rewriteKind, string name)
        {
            Entry? best = null;
            foreach (Entry entry in entries)
            {
                if (entry.Kind == kind && entry.Key == name)
                {
                    return entry.Value;
                }
                if (entry.Kind == rewriteKind && name.StartsWith(entry.Key, StringComparison.Ordinal) &&
                    (best == null || entry.Key.Length > best.Value.Key.Length))
                {
                    best = entry;
                }
            }
            return best == null ? null : best.Value.Value + name.Substring(best.Value.Key.Length);
        }

        private List<Entry> Load(string catalog)
        {
            lock (loaded)
            {
                if (!loaded.TryGetValue(catalog, out List<Entry> entries))
                {
                    entries = ReadCatalog(catalog);
                    loaded[catalog] = entries;
                }
                return entries;
            }
        }

        private List<Entry> ReadCatalog(string catalog)
        {
            var entries = new List<Entry>();
            try
            {
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using var stream = (Stream)new XmlUrlResolver().GetEntity(new Uri(catalog), null, typeof(Stream));
                using XmlReader reader = XmlReader.Create(stream, settings, catalog);
                var document = new XmlDocument();
                document.Load(reader);
                XmlElement root = document.DocumentElement;
                if (root.NamespaceURI == CatalogNamespace && root.LocalName == "catalog")
                {
                    Read(root, catalog, preferPublic, entries);
                }
            }
            catch (Exception e) when (e is IOException || e is XmlException || e is UnauthorizedAccessException ||
                                      e is UriFormatException || e is System.Net.WebException ||
                                      e is System.Net.Http.HttpRequestException || e is NotSupportedException)
            {
                entries.Clear();
            }
            return entries;
        }

        private static void Read(XmlElement element, string baseUri, bool preferPublic, List<Entry> entries)
        {
            if (element.HasAttribute("xml:base"))
            {
                baseUri = Absolute(baseUri, element.GetAttribute("xml:base"));
            }
            string prefer = element.GetAttribute("prefer");
            if (prefer == "public" || prefer == "system")
            {
                preferPublic = prefer == "public";
            }
            switch (element.LocalName)
            {
                case "catalog":
                case "group":
                    foreach (XmlNode child in element.ChildNodes)
                    {
                        if (child is XmlElement childElement && childElement.NamespaceURI == CatalogNamespace)
                        {
                            Read(childElement, baseUri, preferPublic, entries);
                        }
                    }
                    break;
                case "system":
                    Add(entries, "system", element.GetAttribute("systemId"), element, "uri", baseUri, preferPublic);
                    break;
                case "public":
                    Add(entries, "public", Regex.Replace(element.GetAttribute("publicId").Trim(), "\\s+", " "),
                        element, "uri", baseUri, preferPublic);
                    break;
                case "uri":
                    Add(entries, "uri", element.GetAttribute("name"), element, "uri", baseUri, preferPublic);
                    break;
                case "rewriteSystem":
                    Add(entries, "rewriteSystem", element.GetAttribute("systemIdStartString"), element, "rewritePrefix", baseUri, preferPublic);
                    break;
                case "rewriteURI":
                    Add(entries, "rewriteURI", element.GetAttribute("uriStartString"), element, "rewritePrefix", baseUri, preferPublic);
                    break;
                case "nextCatalog":
                    Add(entries, "nextCatalog", "", element, "catalog", baseUri, preferPublic);
                    break;
            }
        }

        private static void Add(List<Entry> entries, string kind, string key, XmlElement element, string target,
            string baseUri, bool preferPublic)
        {
            string value = element.GetAttribute(target);
            if (value.Length > 0 && (key.Length > 0 || kind == "nextCatalog"))
            {
                entries.Add((kind, key, Absolute(baseUri, value), preferPublic));
            }
        }

        private static string Absolute(string baseUri, string reference) =>
            Uri.TryCreate(new Uri(baseUri), reference, out Uri uri) ? uri.AbsoluteUri : reference;
    }
}
