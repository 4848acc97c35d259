/*
 * Breaks a URI string into a map of its parts: the original string, fragment, query and query
 * parameters, scheme, hierarchical and absolute flags, authority with user info, host and port,
 * path, decoded path segments and a file path. The string is cut from the right, first at "#" and
 * then at "?", and the scheme is then taken from the left. Each step narrows the working string
 * suri that later steps read. The option checks and the option fields used along the way come from
 * the URIFunctions base class.
 */
using System;
using System.Text.RegularExpressions;
using Saxon.Hej.expr;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.str;

using Saxon.Ejava.lang;
using Saxon.Ejava.util.regex;
using Saxon.Hej.trans;
using Saxon.Hej.@value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.functions.qt4;

public class ParseURI : URIFunctions {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        Item value = arguments[0].head();

        if (value == null) {
            return EmptySequence.INSTANCE;
        }
        string suri = value.getStringValue();
        // The "uri" entry keeps the input exactly as given, before backslashes are turned into
        // slashes for the parse below.
        StringMapBuilder m = new StringMapBuilder(40);
        m.put(URI.getUnicodeStringValue(), new StringValue(suri));
        suri = suri.Replace('\\', '/');

        try {
            // Option errors from checkOptions are rethrown as XPathException.
            checkOptions(arguments);
        } catch (IllegalArgumentException e) {
            throw new XPathException(e);
        }

        // Split off the fragment identifier

        string fragment;
        // Everything after the first "#" is the fragment, percent-decoded. A whitespace-only
        // fragment is left out of the map and, like no fragment at all, still lets the URI count
        // as absolute.
        int fragPos = suri.IndexOf("#");
        if (fragPos >= 0) {
            fragment = DecodeFromURI.decode(suri.Substring(fragPos + 1));
            if (fragment.Trim().Length != 0) {
                m.put(FRAGMENT.getUnicodeStringValue(), new StringValue(fragment));
            }
            suri = suri.Substring(0, fragPos);
        } else {
            fragment = null;
        }

        // Split off the query string

        string query;
        // The query is the trimmed text after the first "?". An empty query is treated as absent,
        // so "a?" yields no query entries.
        int queryPos = suri.IndexOf("?");
        if (queryPos >= 0) {
            // Set the query
            string tmpQuery = suri.Substring(queryPos + 1).Trim();
            if (tmpQuery.Length == 0) {
                query = null;
            } else {
                query = tmpQuery;
                m.put(QUERY.getUnicodeStringValue(), new StringValue(query));
            }
            suri = suri.Substring(0, queryPos);
        } else {
            query = null;
        }

        // Matches Scheme
        string scheme = null;
        Matcher matcher = Pattern.compile("^([A-Za-z][-+.A-Za-z0-9]+):(.*)$").matcher(suri);
        if (matcher.matches()) {
            scheme = matcher.group(1).ToLower();
            suri = matcher.group(2);
        }

        // A URI counts as absolute only if it has a scheme and no non-blank fragment, and, as
        // checked further down, only if it is also hierarchical.
        bool absolute = scheme != null && (fragment == null || (fragment.Trim().Length == 0));

        // Try to work out for paths starting with a single / where it's supposed to be the
        // path segment separator or the path itself.

        if (scheme == null || "file".Equals(scheme)) {
            // A leading drive letter followed by ":" or "|" marks a file path: "C:/dir/f.txt"
            // becomes scheme "file" with suri "/C:/dir/f.txt".
            matcher = Pattern.compile("^/*([A-Za-z])[:|](.*)$").matcher(suri);
            if (matcher.find()) {
                scheme = "file";
                suri = "/" + matcher.group(1) + ":" + matcher.group(2);
            } else if (uncPath) {
                scheme = "file";
            }
        }

        if (scheme != null) {
            m.put(SCHEME.getUnicodeStringValue(), new StringValue(scheme));
        }

        // Try to work out whether the scheme is hierarchical or not

        if (scheme != null && hierarchicalSchemes.Contains(scheme)) {
            // hierarchical is an inherited field, not a local, so it is instance state written on
            // each call. The known scheme lists decide its value; otherwise a leading "/" does,
            // and the entry is left out when the remaining string is empty.
            hierarchical = true;
            m.put(HIERARCHICAL.getUnicodeStringValue(), BooleanValue.get(hierarchical));
        } else if (scheme != null && nonHierarchicalSchemes.Contains(scheme)) {
            hierarchical = false;
            m.put(HIERARCHICAL.getUnicodeStringValue(), BooleanValue.get(hierarchical));
        } else {
            hierarchical = suri.StartsWith("/");
            // If there was insufficient data to work it out, we won't add the key
            if (suri.Length != 0) {
                m.put(HIERARCHICAL.getUnicodeStringValue(), BooleanValue.get(hierarchical));
            }
        }

        if (!hierarchical) {
            absolute = false;
        }

        if (absolute) {
            m.put(ABSOLUTE.getUnicodeStringValue(), BooleanValue.get(absolute));
        }

        // If it's a UNC path, get the host (authority)

        string filepathRaw = null;

        string authority;
        // File URIs have no authority. With uncPath set and a "//host" form, the path keeps its
        // leading "//". Otherwise leading slashes collapse to one, and a drive path drops that
        // slash, so "/C:/dir/f.txt" gives file path "C:/dir/f.txt".
        if ("file".Equals(scheme)) {
            authority = null;
            matcher = Pattern.compile("^/*(//[^/].*)$").matcher(suri);
            if (uncPath && matcher.find()) {
                suri = matcher.group(1);
                filepathRaw = suri;
            } else {
                suri = Regex.Replace(suri, "^/+", "/");
                if (Regex.IsMatch(suri, "^/[A-Za-z]:.*$")) {
                    filepathRaw = suri.Substring(1);
                } else {
                    filepathRaw = suri;
                }
            }
        } else if (hierarchical) {
            // For hierarchical URIs, "//host" alone yields authority "host" and an empty path, and
            // "//host/a/b" yields authority "host" and path "/a/b". "///a" yields no authority and
            // path "/a".
            matcher = Pattern.compile("^//([^/]+)$").matcher(suri);
            if (matcher.find()) {
                authority = matcher.group(1);
                suri = "";
            } else {
                matcher = Pattern.compile("^//([^/]*)(/.*)$").matcher(suri);
                if (matcher.find()) {
                    if (matcher.group(1) != null && matcher.group(1).Length != 0) {
                        authority = matcher.group(1);
                    } else {
                        authority = null;
                    }
                    suri = matcher.group(2);
                } else {
                    authority = null;
                }
            }
        } else {
            authority = null;
        }

        if (authority != null) {
            m.put(AUTHORITY.getUnicodeStringValue(), new StringValue(authority));
        }

        string port = null;

        if (authority != null) {
            int atPos = authority.IndexOf("@");
            string userInfo;
            // User info is the text before "@", for example "user" in "user@host:8080". User info
            // that contains ":" is accepted only when deprecated features are allowed.
            if (atPos >= 0
                && (allowDeprecatedFeatures
                    || !authority.Substring(0, atPos).Contains(":"))) {
                userInfo = authority.Substring(0, atPos);
            } else {
                userInfo = null;
            }

            if (userInfo != null) {
                m.put(USERINFO.getUnicodeStringValue(), new StringValue(userInfo));
            }
            // A bracketed host such as "[::1]:8080" is matched first, so colons inside the
            // brackets are not read as the port separator. An opening bracket that fails this
            // pattern throws.
            matcher = Pattern.compile("^([^@]*@)?(\\[[^]]*])(:([^:]*))?$").matcher(authority);
            if (matcher.find()) {
                m.put(HOST.getUnicodeStringValue(), new StringValue(matcher.group(2)));
                port = "".Equals(matcher.group(4)) ? null : matcher.group(4);

            } else {
                matcher = Pattern.compile("^([^@]*@)?\\[.*$").matcher(authority);
                if (matcher.find()) {
                    throw new Exception("Unparsable authority component");
                }
                // Otherwise the host runs up to the first ":" and the port follows it, so
                // "user@host:8080" gives host "host" and port "8080". An empty port after ":" is
                // dropped.
                matcher = Pattern.compile("^([^@]*@)?([^:]+)(:([^:]*))?$").matcher(authority);

                if (matcher.find()) {
                    m.put(HOST.getUnicodeStringValue(), new StringValue(matcher.group(2)));
                    port = "".Equals(matcher.group(4)) ? null : matcher.group(4);
                }
            }
        }

        // Default ports should be omited from output.

        if (port != null && omitDefaultPorts && port.Equals(MapUtils.Get(defaultPorts, scheme))) {
            port = null;
        }


        // A numeric port becomes an integer entry; a port that fails to parse is kept as a string.
        if (port != null) {
            try {
                int pn = Utils.ParseInt(port);
                m.put(PORT.getUnicodeStringValue(), new Int64Value(pn));
            } catch (NumberFormatException) {
                m.put(PORT.getUnicodeStringValue(), new StringValue(port));
            }
        }

        // When the path is non-empty, URIs with no scheme and file URIs use it as the file path,
        // unless a file path was already set above.
        if (!"".Equals(suri)) {
            if (filepathRaw == null) {
                if (scheme == null || "file".Equals(scheme)) {
                    filepathRaw = suri;
                }
            }
            m.put(PATH.getUnicodeStringValue(), new StringValue(suri));
            GroundedValue segments = EmptySequence.INSTANCE;

            // The path is split at every "/" and each piece is percent-decoded, so "/a/b" gives
            // segments ("", "a", "b") and a trailing "/" adds a final empty segment.
            int slpos = suri.IndexOf("/");
            while (slpos >= 0) {
                string sp = DecodeFromURI.decode(suri.Substring(0, slpos));
                // For the tel scheme, a leading space in the first decoded segment is replaced by
                // "+".
                if (segments.getLength() == 0 && "tel".Equals(scheme) && sp.StartsWith(" ")) {
                    sp = "+" + sp.Substring(1);
                }
                segments = segments.concatenate(new StringValue(sp));
                suri = suri.Substring(slpos + 1);

                slpos = suri.IndexOf("/");
            }

            segments = segments.concatenate(new StringValue(DecodeFromURI.decode(suri)));
            m.put(PATH_SEGMENTS.getUnicodeStringValue(), segments);
        }

        if (filepathRaw != null) {
            // The file path is percent-decoded only when it is stored, so all the earlier steps
            // worked on the encoded form.
            string filepath = DecodeFromURI.decode(filepathRaw);
            m.put(FILEPATH.getUnicodeStringValue(), new StringValue(filepath));
        }

        if (query != null) {
            // Query parameters are split at "&" and then at the first "=" of each pair, with key
            // and value both decoded. A pair without "=" is stored under the empty key. Repeated
            // keys are combined by concatenation, so "a=1&a=2" maps "a" to a sequence holding both
            // values.
            StringMapBuilder qpm = new StringMapBuilder(40);
            qpm.setCombiner((a, b, cxt) => a.concatenate(b));
            foreach (string kv in Regex.Split(query, "&")) {
                int eqPos = kv.IndexOf("=");
                UnicodeString qpk;
                StringValue qpv;
                if (eqPos >= 0) {
                    qpk = StringView.of(DecodeFromURI.decode(kv.Substring(0, eqPos)));
                    qpv = (new StringValue(DecodeFromURI.decode(kv.Substring(eqPos + 1))));
                } else {
                    qpk = EmptyUnicodeString.getInstance();
                    qpv = new StringValue(DecodeFromURI.decode(kv));
                }
                qpm.put(qpk, qpv);
            }
            m.put(QUERY_PARAMETERS.getUnicodeStringValue(), qpm.getCompletedMap());
        }

        return m.getCompletedMapConfidently();
    }

}
