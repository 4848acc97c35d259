namespace Saxon.Hej.functions
{
    using System;
    using System.Text.RegularExpressions;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:resolve-uri: a relative URI reference resolved against a base URI (by default the static base URI)
    /// by the algorithm of RFC 3986 section 5.2, without other normalization.
    /// </summary>
    public class ResolveURI : SystemFunction
    {
        /// <summary>
        /// These are the RFC 3986 component groups: 1 scheme, 2 authority, 3 path, 4 query, 5
        /// fragment. An unmatched group means the component is absent, which is not the same as
        /// present but empty. "x?" has an empty query, while "x" has none.
        /// </summary>
        private static readonly Regex PARTS = new Regex(@"^(?:([^:/?#]+):)?(?://([^/?#]*))?([^?#]*)(?:\?([^#]*))?(?:#(.*))?$", RegexOptions.Singleline);
        /// <summary>
        /// This finds a "%" that is not followed by two hex digits.
        /// </summary>
        private static readonly Regex BAD_ESCAPE = new Regex("%(?![0-9A-Fa-f]{2})");

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item relative = arguments[0].head();
            if (relative == null)
            {
                return EmptySequence.getInstance();
            }
            // With two arguments, the base comes from the second. Otherwise the static base URI is
            // used, which may be null.
            string baseUri = arguments.Length == 2 ? arguments[1].head().getStringValue() : getStaticBaseUriString();
            if (baseUri == null)
            {
                throw new XPathException("The static base URI for resolve-uri() is absent", "FONS0005", context);
            }
            string rel = relative.getStringValue();
            if (BAD_ESCAPE.IsMatch(rel) || BAD_ESCAPE.IsMatch(baseUri))
            {
                throw new XPathException("Invalid URI in resolve-uri(): " + Err.wrap(BAD_ESCAPE.IsMatch(rel) ? rel : baseUri), "FORG0002", context);
            }
            string result = resolve(rel, baseUri);
            if (result == null)
            {
                throw new XPathException("The base URI " + Err.wrap(baseUri) + " is not absolute", "FORG0009", context);
            }
            return new AnyURIValue(result);
        }

        /// <summary>The reference resolved against the base (an absolute reference unchanged); null if the reference is relative and the base is not absolute.</summary>
        public static string resolve(string relative, string baseUri)
        {
            Match r = PARTS.Match(relative);
            // A reference that has a scheme is returned unchanged, and its dot segments are not
            // removed.
            if (r.Groups[1].Success)
            {
                return relative;
            }
            Match b = baseUri == null ? null : PARTS.Match(baseUri);
            // A base without a scheme cannot be resolved against, so null is returned and the
            // caller reports FORG0009.
            if (b == null || !b.Groups[1].Success)
            {
                return null;
            }
            string scheme = b.Groups[1].Value;
            if (r.Groups[2].Success)
            {
                // The reference has an authority, so only the scheme is taken from the base.
                return compose(scheme, r.Groups[2], removeDotSegments(r.Groups[3].Value), r.Groups[4], r.Groups[5]);
            }
            string path = r.Groups[3].Value;
            Group query = r.Groups[4];
            if (path.Length == 0)
            {
                path = b.Groups[3].Value;
                query = query.Success ? query : b.Groups[4];
            }
            else if (path[0] != '/')
            {
                string basePath = b.Groups[3].Value;
                path = b.Groups[2].Success && basePath.Length == 0 ? "/" + path : basePath.Substring(0, basePath.LastIndexOf('/') + 1) + path;
            }
            // The fragment always comes from the reference, never from the base.
            return compose(scheme, b.Groups[2], removeDotSegments(path), query, r.Groups[5]);
        }

        private static string compose(string scheme, Group authority, string path, Group query, Group fragment)
        {
            return scheme + ":" + (authority.Success ? "//" + authority.Value : "") + path
                + (query.Success ? "?" + query.Value : "") + (fragment.Success ? "#" + fragment.Value : "");
        }

        /// <summary>
        /// This removes "." and ".." segments, so "/a/b/../c/./d" becomes "/a/c/d".
        /// </summary>
        private static string removeDotSegments(string path)
        {
            System.Text.StringBuilder output = new System.Text.StringBuilder();
            while (path.Length > 0)
            {
                if (path.StartsWith("../", StringComparison.Ordinal)) { path = path.Substring(3); }
                else if (path.StartsWith("./", StringComparison.Ordinal) || path.StartsWith("/./", StringComparison.Ordinal)) { path = path.Substring(2); }
                else if (path == "/.") { path = "/"; }
                else if (path.StartsWith("/../", StringComparison.Ordinal) || path == "/..")
                {
                    // "/.." becomes "/" and "/../x" becomes "/x". The segment before it is then
                    // dropped from the output.
                    path = "/" + path.Substring(path.Length == 3 ? 3 : 4);
                    int last = output.ToString().LastIndexOf('/');
                    // This cuts the output back to its last slash, removing that slash too. Max
                    // keeps the length at 0 when the output has no slash.
                    output.Length = Math.Max(last, 0);
                }
                else if (path == "." || path == "..") { path = ""; }
                else
                {
                    // The search starts at index 1, so a leading slash moves to the output
                    // together with the segment that follows it.
                    int next = path.IndexOf('/', 1);
                    next = next < 0 ? path.Length : next;
                    output.Append(path, 0, next);
                    path = path.Substring(next);
                }
            }
            return output.ToString();
        }

        /// <summary>The URI reference made absolute against the base URI.</summary>
        /// <exception cref="UriFormatException">if the result is not an absolute URI</exception>
        public static Uri makeAbsolute(string relativeURI, string baseURI)
        {
            // A null result, from a relative base or a base without a scheme, is reported as
            // UriFormatException instead of being returned.
            string resolved = resolve(relativeURI, baseURI);
            if (resolved == null)
            {
                throw new UriFormatException("Cannot resolve " + relativeURI + " against " + (baseURI ?? "an absent base URI"));
            }
            return new Uri(resolved);
        }
    }
}
