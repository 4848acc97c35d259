using System.Collections.Generic;
using System.Linq;
using System.Text;
using Saxon.Hej.expr;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/// <summary>
/// fn:build-uri($parts, $options): the URI string assembled from a uri-structure-record, the inverse
/// of fn:parse-uri. Path segments, query parameters and the fragment are escaped; if they are absent
/// the path and query are used as given, and userinfo, host and port take precedence over the
/// authority.
/// </summary>
public class BuildURI : URIFunctions {
    /// <summary>
    /// port may be an integer or a string; either way it is compared and written by its string
    /// value.
    /// </summary>
    public static readonly RecordType uriStructureRecord = new RecordType(
        new[]{"uri", "scheme", "absolute", "hierarchical", "authority", "userinfo", "host", "port",
            "path", "query", "fragment", "path-segments", "query-parameters", "filepath"},
        new[]{SequenceType.OPTIONAL_STRING, SequenceType.OPTIONAL_STRING, SequenceType.OPTIONAL_BOOLEAN,
            SequenceType.OPTIONAL_BOOLEAN, SequenceType.OPTIONAL_STRING, SequenceType.OPTIONAL_STRING,
            SequenceType.OPTIONAL_STRING, SequenceType.optional(LocalUnionType.of(BuiltInAtomicType.INTEGER, BuiltInAtomicType.STRING)),
            SequenceType.OPTIONAL_STRING, SequenceType.OPTIONAL_STRING, SequenceType.OPTIONAL_STRING, SequenceType.STRING_SEQUENCE,
            SequenceType.optional(new MapType(BuiltInAtomicType.STRING, SequenceType.STRING_SEQUENCE)), SequenceType.OPTIONAL_STRING},
        new[]{"uri", "scheme", "absolute", "hierarchical", "authority", "userinfo", "host", "port",
            "path", "query", "fragment", "path-segments", "query-parameters", "filepath"},
        true);

    public override Sequence call(XPathContext context, Sequence[] arguments) {
        checkOptions(arguments);
        var parts = (MapItem)arguments[0].head();
        // An absent key and an empty sequence are treated alike, as null.
        GroundedValue part(StringValue key) {
            GroundedValue v = parts.get(key);
            return v == null || v.getLength() == 0 ? null : v;
        }
        var sb = new StringBuilder();
        string scheme = part(SCHEME)?.getStringValue();
        if (scheme != null) {
            sb.Append(scheme).Append(':');
        }
        string authority = part(AUTHORITY)?.getStringValue();
        // Any of userinfo, host or port replaces the given authority entirely: authority "a:1"
        // with host "b" becomes "//b".
        if (part(USERINFO) != null || part(HOST) != null || part(PORT) != null) {
            string port = part(PORT)?.getStringValue();
            // The default port is dropped only when omitDefaultPorts is set and the scheme is
            // known, comparing the ports as strings.
            if (port != null && omitDefaultPorts && scheme != null && defaultPorts.TryGetValue(scheme, out string dp) && dp == port) {
                port = null;
            }
            authority = (part(USERINFO) == null ? "" : part(USERINFO).getStringValue() + "@")
                + (part(HOST)?.getStringValue() ?? "") + (port == null ? "" : ":" + port);
        }
        // An explicit hierarchical value wins; otherwise the URI counts as hierarchical unless its
        // scheme is listed as non-hierarchical.
        bool hier = part(HIERARCHICAL)?.effectiveBooleanValue()
            ?? (scheme == null || !nonHierarchicalSchemes.Contains(scheme));
        if (authority != null || scheme != null && hier && hierarchicalSchemes.Contains(scheme)) {
            sb.Append("//").Append(authority);
        }
        // parts.get rather than part: an empty path-segments sequence still wins over path and
        // adds nothing.
        GroundedValue segments = parts.get(PATH_SEGMENTS);
        if (segments != null) {
            // Join puts "/" only between segments, so an empty first segment gives a leading
            // slash: ("", "a", "b") gives "/a/b".
            sb.Append(string.Join("/", segments.asIterable().Select(s => encodePathSegment(s))));
        } else {
            sb.Append(part(PATH)?.getStringValue());
        }
        // query-parameters win over query; an empty map yields a bare "?".
        if (parts.get(QUERY_PARAMETERS)?.head() is MapItem parameters) {
            var pairs = new List<string>();
            foreach (Saxon.Hej.ma.map.KeyValuePair kvp in parameters.keyValuePairs()) {
                foreach (Item v in kvp.value.asIterable()) {
                    // A key with several values gives one pair each, k=1&k=2; an empty key writes
                    // only the value, and a key with no values writes nothing.
                    pairs.Add(kvp.key.getStringValue().Length == 0 ? encodeQueryPart(v) : encodeQueryPart(kvp.key) + "=" + encodeQueryPart(v));
                }
            }
            sb.Append('?').Append(string.Join("&", pairs));
        } else if (part(QUERY) != null) {
            // The query string is used as given, without escaping.
            sb.Append('?').Append(part(QUERY).getStringValue());
        }
        if (part(FRAGMENT) != null) {
            sb.Append('#').Append(encodeFragmentIdentifier(part(FRAGMENT)));
        }
        return new StringValue(sb.ToString());
    }
}
