/*
 * Shared base for the XPath 4.0 URI functions. It holds the scheme tables, default ports, key
 * strings used with maps, and percent-encoding helpers. makeFunctionCall rewrites every call to
 * the two-argument form, so checkOptions can read the options map into instance flags before a
 * subclass uses them. The encode methods escape a value's string form against one of three
 * character sets built in the static constructor.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.functions.qt4
{
    public abstract class URIFunctions : SystemFunction
    {
        /// <summary>
        /// Scheme names here and in nonHierarchicalSchemes are plain lower-case strings, and the
        /// default string comparison makes lookups case-sensitive.
        /// </summary>
        protected internal static HashSet<string> hierarchicalSchemes = new HashSet<string>((IEnumerable<string>)Saxon.Ejava.util.Arrays.asList(
            new string[]{"http", "https", "ftp", "file"}));

        protected internal static HashSet<string> nonHierarchicalSchemes = new HashSet<string>((IEnumerable<string>)Saxon.Ejava.util.Arrays.asList(
            new string[]{"urn", "mailto", "news", "tel", "tag", "jar"}));

        /// <summary>
        /// Maps a scheme to its default port as a string. It is filled in the static constructor
        /// and includes ssh, which is in neither scheme set.
        /// </summary>
        protected internal static Dictionary<string, string> defaultPorts = new Dictionary<string, string>();

        /// <summary>
        /// Key strings shared with subclasses. checkOptions looks up ALLOW_DEPRECATED_FEATURES,
        /// OMIT_DEFAULT_PORTS and UNC_PATH in the options map.
        /// </summary>
        protected internal static readonly StringValue URI = new StringValue("uri");

        protected internal static readonly StringValue ALLOW_DEPRECATED_FEATURES = new StringValue("allow-deprecated-features");

        protected internal static readonly StringValue OMIT_DEFAULT_PORTS = new StringValue("omit-default-ports");

        protected internal static readonly StringValue UNC_PATH = new StringValue("unc-path");

        protected internal static readonly StringValue SCHEME = new StringValue("scheme");

        protected internal static readonly StringValue AUTHORITY = new StringValue("authority");

        protected internal static readonly StringValue USERINFO = new StringValue("userinfo");

        protected internal static readonly StringValue HOST = new StringValue("host");

        protected internal static readonly StringValue PORT = new StringValue("port");

        protected internal static readonly StringValue PATH = new StringValue("path");

        protected internal static readonly StringValue FILEPATH = new StringValue("filepath");

        protected internal static readonly StringValue PATH_SEGMENTS = new StringValue("path-segments");

        protected internal static readonly StringValue QUERY_PARAMETERS = new StringValue("query-parameters");

        protected internal static readonly StringValue QUERY = new StringValue("query");

        protected internal static readonly StringValue KEY = new StringValue("key");

        protected internal static readonly StringValue VALUE = new StringValue("value");

        protected internal static readonly StringValue FRAGMENT = new StringValue("fragment");

        protected internal static readonly StringValue HIERARCHICAL = new StringValue("hierarchical");

        protected internal static readonly StringValue ABSOLUTE = new StringValue("absolute");

        /// <summary>
        /// Characters percent-encoded in a path segment. encodeSomeCharacters also encodes control
        /// characters below 32.
        /// </summary>
        protected internal static readonly ISet<char> escapedPathCharacters = unmodifiable(new HashSet<char>() {' ', '%', '/', '?', '#', '+', '[', ']'});

        protected internal static readonly ISet<char> escapedQueryCharacters;

        protected internal static readonly ISet<char> escapedFragidCharacters;

        static URIFunctions()
        {
            MapUtils.Put(defaultPorts, "http", "80");
            MapUtils.Put(defaultPorts, "https", "443");
            MapUtils.Put(defaultPorts, "ssh", "22");
            MapUtils.Put(defaultPorts, "ftp", "21");

            // Static field initializers run before this constructor body, so escapedPathCharacters
            // is already filled when it is copied. The query set drops / and ?, then adds = and &,
            // giving space % # + [ ] = &.
            var queryCharacters = new HashSet<char>(escapedPathCharacters);
            queryCharacters.Remove('/');
            queryCharacters.Remove('?');
            queryCharacters.Add('=');
            queryCharacters.Add('&');
            escapedQueryCharacters = unmodifiable(queryCharacters);

            // The fragment set is the path set without / and ?, giving space % # + [ ].
            var fragidCharacters = new HashSet<char>(escapedPathCharacters);
            fragidCharacters.Remove('/');
            fragidCharacters.Remove('?');
            escapedFragidCharacters = unmodifiable(fragidCharacters);
        }

        private static ISet<char> unmodifiable(ISet<char> chars)
        {
            return chars;
        }

        public override Expression makeFunctionCall(params Expression[] arguments)
        {
            var args = new Expression[2];
            args[0] = arguments[0];
            // A missing options argument, or one marked as defaulted, becomes a literal empty map,
            // so the call always has exactly two arguments.
            if (arguments.Length < 2 || arguments[1] is DefaultedArgumentExpression)
            {
                args[1] = Literal.makeLiteral(EmptyMap.INSTANCE_40);
            }
            else
            {
                args[1] = arguments[1];
            }

            // setArity(2) changes this function object, so getArity() in checkOptions sees 2 for
            // calls built here.
            setArity(2);
            return base.makeFunctionCall(args);
        }

        protected internal void checkOptions(Sequence[] arguments)
        {
            // With any other arity the three flags keep their current values.
            if (getArity() == 2)
            {
                var options = (MapItem)arguments[1].head();
                if (options == null)
                {
                    options = EmptyMap.INSTANCE_40;
                }

                // Each flag is true only when its key is present and the value's effective boolean
                // value is true. An absent key, or an empty options argument, leaves the flag
                // false.
                allowDeprecatedFeatures = options.@get(ALLOW_DEPRECATED_FEATURES) != null && options.@get(ALLOW_DEPRECATED_FEATURES).effectiveBooleanValue();
                omitDefaultPorts = options.@get(OMIT_DEFAULT_PORTS) != null && options.@get(OMIT_DEFAULT_PORTS).effectiveBooleanValue();
                uncPath = options.@get(UNC_PATH) != null && options.@get(UNC_PATH).effectiveBooleanValue();
            }
        }

        private string encodeSomeCharacters(GroundedValue value, ICollection<char> escaped)
        {
            string lexicalString = value.getStringValue();
            var @out = new Saxon.Ejava.lang.StringBuilder();
            for (int i = 0; i < lexicalString.Length; i++)
            {
                char ch = lexicalString[i];
                // Only characters below 32 or in the given set are escaped; all others, including
                // non-ASCII characters, are copied unchanged. For a path segment, "a b#c" becomes
                // "a%20b%23c".
                if (ch < 32 || escaped.Contains(ch))
                {
                    @out.append("%");
                    @out.append(toTwoHexDigits(ch));
                }
                else
                {
                    @out.append(ch);
                }
            }

            return @out.ToString();
        }

        protected internal string encodePathSegment(GroundedValue value)
        {
            return encodeSomeCharacters(value, escapedPathCharacters);
        }

        protected internal string encodeQueryPart(GroundedValue value)
        {
            return encodeSomeCharacters(value, escapedQueryCharacters);
        }

        protected internal string encodeFragmentIdentifier(GroundedValue value)
        {
            return encodeSomeCharacters(value, escapedFragidCharacters);
        }

        private string toTwoHexDigits(int ch)
        {
            // Formats as uppercase hexadecimal padded to two digits, so 9 gives 09 and 35 gives
            // 23. Every escaped character is below 0x60, so the result is always exactly two
            // digits.
            return String.Format("{0:X2}", ch);
        }

        /// <summary>
        /// Instance state read by subclasses; checkOptions sets the last three for each call.
        /// </summary>
        protected internal bool hierarchical = true;

        protected internal bool allowDeprecatedFeatures;

        protected internal bool omitDefaultPorts;

        protected internal bool uncPath;
    }
}
