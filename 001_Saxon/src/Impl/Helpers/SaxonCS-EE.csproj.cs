using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Tracing;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.IO.Enumeration;
using System.IO.Hashing;
using System.IO.Pipes;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace Saxon.Impl.Helpers {
    public class UcaCollatorUsingCSharp : Saxon.Hej.lib.SubstringMatcher, Saxon.Hej.lib.StringCollator
    {

        /// <summary>
        /// Names outside this list are collected as unknown in parseProps. They are reported only
        /// when fallback=no.
        /// </summary>
        private static readonly string[] keywords = new string[] { "fallback", "lang", "version", "strength", "alternate",
        "backwards", "normalization", "maxVariable", "caseLevel", "caseFirst", "numeric", "reorder" };
        private static HashSet<string> keys = new HashSet<string>(Saxon.Ejava.util.Arrays.asList(keywords));

        private string uri;
        private Saxon.Ejava.util.Properties properties;
        private Saxon.Hej.Configuration config;
        private StringComparer stringComparer;
        private bool ignoreCase;
        private CompareOptions compareOptions = CompareOptions.None;
        private CultureInfo cultureInfo = CultureInfo.InvariantCulture;

        public UcaCollatorUsingCSharp(string urim, Saxon.Hej.Configuration config)
        {
            this.config = config;
            this.uri = urim;
            // setProps replaces this comparer with one built from the parsed options, unless it
            // throws first.
            stringComparer = StringComparer.CurrentCultureIgnoreCase;
            setProps(parseProps(urim));
        }

        private void setProps(Saxon.Ejava.util.Properties props)
        {
            properties = props;
            CompareOptions options = CompareOptions.None;


            string versions = props.getProperty("fallback");
            if (versions != null )
            {
                if (versions == "yes")
                {
                    // fallback to Java code point comparison always allowed
                }
                else if (versions == "no")
                {
                    // Every branch here raises FOCH0002, so fallback=no is always rejected.
                    if (config.getEditionCode().Equals("HE"))
                    {
                        error("fallback=no is not supported in Saxon-HE");
                    } else if (!Saxon.Impl.Overrides.ICULibrary.isICUCollatorAvailable())
                    {
                        error("fallback=no is not available because ICU4N is not available");
                    }
                    else
                    {
                        error("fallback=no is not available except when ICU4N is in use");
                    }
                }
                else
                {
                    error("fallback", "yes|no");
                }
            }


            string lang = props.getProperty("lang");
            if (!string.IsNullOrEmpty(lang))
            {
                // validate returns null when the value is acceptable. Any other result counts as a
                // failure.
                if (Saxon.Hej.type.StringConverter.StringToLanguage.INSTANCE.validate(
                    Saxon.Hej.str.StringView.tidy(lang)) != null)
                {
                    error("lang", "a valid language code");
                }
                string language;
                string country = "";
                string variant = "";
                // The tag is split at "-" into language, country and variant, and parts after the
                // third are dropped. Example: "en-US" gives language "en" and country "US".
                string[] parts = lang.Split("-");
                language = parts[0];
                if (parts.Length > 1)
                {
                    country = parts[1];
                }
                if (parts.Length > 2)
                {
                    variant = parts[2];
                }
                cultureInfo = makeLocale(language, country, variant);
            }

            string strength = props.getProperty("strength");
            // Strength sets the base options, and the ignore-* parameters below can only add flags
            // to them. Example: strength=tertiary with ignore-case=yes gives IgnoreWidth |
            // IgnoreCase. An unrecognised strength value gives None.
            if (strength != null && options == CompareOptions.None)
            {
                options = strength switch
                {
                    "primary" => CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace | CompareOptions.IgnoreWidth,
                    "secondary" => CompareOptions.IgnoreCase | CompareOptions.IgnoreWidth,
                    "tertiary" => CompareOptions.IgnoreWidth,
                    "identical" => CompareOptions.None,
                    _ => CompareOptions.None,
                };
                // Only strength sets ignoreCase. The substring matching and the collation keys
                // use the full set of options instead.
                ignoreCase = strength switch
                {
                    "primary" => true,
                    "secondary" => true,
                    "tertiary" => false,
                    "identical" => false,
                    _ => false,
                };
            }

            string val = props.getProperty("ignore-case");
            if (val != null)
            {
                if (val == "yes")
                {
                    options = options | CompareOptions.IgnoreCase;
                }
                else if (val != "no")
                {
                    throw new Saxon.Hej.trans.XPathException("ignore-case must be yes or no");
                }
            }

            val = props.getProperty("ignore-modifiers");
            if (val != null)
            {
                if (val == "yes")
                {
                    options = options | CompareOptions.IgnoreNonSpace;
                }
                else if (val != "no")
                {
                    throw new Saxon.Hej.trans.XPathException("ignore-modifiers must be yes or no");
                }
            }
            val = props.getProperty("ignore-symbols");
            if (val != null)
            {
                if (val == "yes")
                {
                    options = options | CompareOptions.IgnoreSymbols;
                }
                else if (val != "no")
                {
                    throw new Saxon.Hej.trans.XPathException("ignore-symbols must be yes or no");
                }
            }
            val = props.getProperty("ignore-width");
            if (val != null)
            {
                if (val == "yes")
                {
                    options = options | CompareOptions.IgnoreWidth;
                }
                else if (val != "no")
                {
                    throw new Saxon.Hej.trans.XPathException("ignore-width must be yes or no");
                }
            }
            // cultureInfo stays InvariantCulture when no lang is given.
            compareOptions = options;
            stringComparer = StringComparer.Create(cultureInfo, options);
        }

        private static CultureInfo makeLocale(string language, string country, string variant)
        {
            StringBuilder b = new StringBuilder(language);
            if (!string.IsNullOrEmpty(country))
            {
                b.Append("-").Append(country);
            }
            if (!string.IsNullOrEmpty(variant))
            {
                b.Append("-").Append(variant);
            }

            // new CultureInfo throws CultureNotFoundException for a name the platform does not
            // recognise.
            return new CultureInfo(b.ToString());
        }

        private Saxon.Ejava.util.Properties parseProps(string uri)
        {
            Uri u;
            try
            {
                u = new Uri(uri, UriKind.RelativeOrAbsolute);
            }
            catch (UriFormatException err)
            {
                throw new Saxon.Hej.trans.XPathException(err);
            }
            List<string> unknown = new List<string>();
            Saxon.Ejava.util.Properties props = new Saxon.Ejava.util.Properties();
            // The query is decoded before it is split, so an escaped ";" or "=" inside a value
            // acts as a separator. A parameter without "=" gets the empty value, and in "a=b=c"
            // only "b" is kept.
            string query = Saxon.Hej.value.AnyURIValue.decode(u.Query);
            if (!string.IsNullOrEmpty(query))
            {
                if (query.StartsWith("?"))
                {
                    query = query.Substring(1);
                }

                foreach (string param in Regex.Split(query, ";"))
                {
                    string[] kv = Regex.Split(param, "=");
                    if (!keys.Contains(kv[0]))
                    {
                        unknown.Add(kv[0]);
                    }
                    string val = kv.Length >= 2 ? kv[1] : "";
                    props.setProperty(kv[0], val);
                }
            }

            string fallback = props.getProperty("fallback");
            // Unknown names are an error only with fallback=no. Otherwise they are stored like any
            // other property and have no effect.
            if (fallback != null && fallback.Equals("no") && unknown.Count != 0)
            {
                StringBuilder msg = new StringBuilder(unknown.Count > 1 ? "unknown parameters:" : "unknown parameter:");
                foreach (string u1 in unknown)
                {
                    msg.Append(u1).Append(" ");
                }
                error(msg.ToString());
            }
            return props;
        }

        public Saxon.Ejava.util.Properties getProperties()
        {
            return properties;
        }

        public string getCollationURI()
        {
            return uri;
        }

        public int compareStrings(Saxon.Hej.str.UnicodeString s1, Saxon.Hej.str.UnicodeString s2)
        {
            return stringComparer.Compare(s1.ToString(), s2.ToString());
        }

        public bool comparesEqual(Saxon.Hej.str.UnicodeString s1, Saxon.Hej.str.UnicodeString s2)
        {
            return stringComparer.Compare(s1.ToString(), s2.ToString()) == 0;
        }

        public bool isEqualToEmpty(Saxon.Hej.str.UnicodeString s1)
        {
            // True only for a zero-length string. Characters that the collation ignores are not
            // taken into account.
            return s1.isEmpty();
        }

        public Saxon.Hej.expr.sort.AtomicMatchKey getCollationKey(Saxon.Hej.str.UnicodeString s)
        {
            // The C# string comparer doesn't implement sort keys, so a base64Binary key is generated
            // from the culture's sort key.

            return new Saxon.Hej.value.Base64BinaryValue(cultureInfo.CompareInfo.GetSortKey(s.ToString(),
                compareOptions).KeyData);
        }

        private void error(string message)
        {
            // All collation URI errors carry the error code FOCH0002.
            throw new Saxon.Hej.trans.XPathException(
                    "Error in UCA Collation URI " + uri + ": " + message, "FOCH0002");
        }

        private void error(string field, string allowed)
        {
            error("value of " + field + " must be " + allowed);
        }

        private void error(string field, string allowed, string requested)
        {
            error("value of " + field + " must be " + allowed + ", requested was:" + requested);
        }

        public bool contains(Saxon.Hej.str.UnicodeString s1, Saxon.Hej.str.UnicodeString s2)
        {
            // the comparison uses the collation's culture and options; the current culture is also switched temporarily
            CultureInfo oldLocale = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            bool result = cultureInfo.CompareInfo.IndexOf(s1.ToString(), s2.ToString(), compareOptions) >= 0;
            Thread.CurrentThread.CurrentCulture = oldLocale;
            return result;
        }

        public bool startsWith(Saxon.Hej.str.UnicodeString s1, Saxon.Hej.str.UnicodeString s2)
        {
            // the comparison uses the collation's culture and options; the current culture is also switched temporarily
            CultureInfo oldLocale = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            bool result = cultureInfo.CompareInfo.IsPrefix(s1.ToString(), s2.ToString(), compareOptions);
            Thread.CurrentThread.CurrentCulture = oldLocale;
            return result;
        }

        public bool endsWith(Saxon.Hej.str.UnicodeString s1, Saxon.Hej.str.UnicodeString s2)
        {
            // the comparison uses the collation's culture and options; the current culture is also switched temporarily
            CultureInfo oldLocale = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            bool result = cultureInfo.CompareInfo.IsSuffix(s1.ToString(), s2.ToString(), compareOptions);
            Thread.CurrentThread.CurrentCulture = oldLocale;
            return result;
        }

        public Saxon.Hej.str.UnicodeString substringBefore(Saxon.Hej.str.UnicodeString s1, Saxon.Hej.str.UnicodeString s2)
        {
            string v1 = s1.ToString();
            string v2 = s2.ToString();
            int i = IndexOf(v1, v2);
            if (i >= 0)
            {
                return Saxon.Hej.str.StringView.of(v1.Substring(0, i));
            }
            return Saxon.Hej.str.EmptyUnicodeString.getInstance();
        }

        public Saxon.Hej.str.UnicodeString substringAfter(Saxon.Hej.str.UnicodeString s1, Saxon.Hej.str.UnicodeString s2)
        {
            string v1 = s1.ToString();
            string v2 = s2.ToString();
            int i = IndexOf(v1, v2);
            if (i >= 0)
            {
                return Saxon.Hej.str.StringView.of(v1.Substring(i + v2.Length));
            }
            return Saxon.Hej.str.EmptyUnicodeString.getInstance();
        }

        private int IndexOf(string s1, string s2)
        {
            // the comparison uses the collation's culture and options; the current culture is also switched temporarily
            CultureInfo oldLocale = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            int result = cultureInfo.CompareInfo.IndexOf(s1.ToString(), s2.ToString(), compareOptions);
            Thread.CurrentThread.CurrentCulture = oldLocale;
            return result;
        }

    }
}

namespace Saxon.Impl.Helpers
{

    public class UriUtils
    {


        public static bool IsOpaque(Uri uri)
        {
            return uri.IsAbsoluteUri && !uri.LocalPath.StartsWith("/") && !uri.LocalPath.StartsWith("\\") && !uri.IsFile && !uri.IsUnc;
        }

        public static Uri Normalize(Uri uri) {
            return uri;
        }

        public static string GetQuery(Uri uri)
        {
            string query = uri.Query;
            if (query.StartsWith("?"))
            {
                query = query.Substring(1);
            }
            // Gives null rather than an empty string when there is no query. Otherwise the query
            // is percent-decoded.
            return query == "" ? null : Uri.UnescapeDataString(query);
        }

        public static string GetFragment(Uri uri) {
            string fragment = uri.Fragment;
            if (fragment.StartsWith("#")) {
                fragment = fragment.Substring(1);
            }
            // As with the query, an absent or empty fragment gives null.
            return fragment == "" ? null : Uri.UnescapeDataString(fragment);
        }

        public static Uri Build(string scheme, string userInfo, string host, int port,
            string path, string query, string fragment)
        {

            // UriBuilder treats a port of -1 as the scheme's default port.
            var u = new UriBuilder(scheme, host, port, path) { UserName = userInfo,
                Query = query, Fragment = fragment };
            return u.Uri;
        }


        public UriUtils() {

        }


        public static Saxon.Ejava.net.URL ToURL(Uri uri)
        {
            return new Saxon.Ejava.net.URL(uri);
        }

        private static readonly Regex twoHexDigits = new Regex("[0-9a-fA-F][0-9a-fA-F]");

        public static bool passesAdditionalChecks(Uri uri) {
            // A URI that is well formed as written needs none of the checks below.
            if (uri.IsWellFormedOriginalString())
            {
                return true;
            }
            string s = uri.OriginalString;
            // check that encoded characters are followed by two hex digits
            for (int i = 0; i >= 0; i += 3)
            {
                i = s.IndexOf('%', i);
                if (i < 0)
                {
                    break;
                }
                // A "%" within two characters of the end fails, as does one followed by non-hex
                // characters such as "%G1".
                if (i + 3 > s.Length || !twoHexDigits.Match(s.Substring(i + 1, 2)).Success)
                {
                    return false;
                }
            }
            // check the URI again with all "%" signs removed and all non-ASCII characters replaced by "z"
            Saxon.Hej.str.UnicodeBuilder buff = new Saxon.Hej.str.UnicodeBuilder();
            Saxon.Hej.z.IntIterator ii = Saxon.Hej.str.StringView.of(s).codePoints();
            while (ii.hasNext())
            {
                int c = ii.next();
                if (c != 37)
                {
                    // Code points 127 and above become 'z' and every "%" is dropped. This way the
                    // second well-formedness check judges only the URI's structure, not its
                    // escapes or its non-ASCII characters.
                    buff.append(c < 127 ? c : 'z');
                }
            }
            try
            {
                if (new Uri(buff.ToString(), UriKind.RelativeOrAbsolute).IsWellFormedOriginalString())
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // do nothing
            }
            // Also reached when the rebuilt string cannot be parsed, since that exception is
            // swallowed.
            return false;
        }


        public static string EscapeFilePath(Uri s)
        {
            StringBuilder sb = new StringBuilder();
            bool first = true;
            string str = s.ToString();
            int firstColon = str.IndexOf(':');
            foreach (string piece in str.Substring(firstColon + 1).Split('/'))
            {
                if (first)
                {
                    //don't add a separator before the first piece.
                    first = false;
                }
                else
                {
                    sb.Append('/');
                }
                sb.Append(Uri.EscapeDataString(piece));
            }
            return str.Substring(0, firstColon + 1) + sb.ToString();
        }

        public static string toAsciiString(Uri uri)
        {
            // Convert the characters into UTF8 bytes.
            byte[] utf8Bytes = Encoding.UTF8.GetBytes(uri.ToString());

            // Escape any bytes outside the printable ASCII range
            StringBuilder encodedString = new StringBuilder();
            for (int i = 0; i < utf8Bytes.Length; i++)
            {
                var nextByte = utf8Bytes[i];
                // Bytes below 32 or above 126 become "%" and two uppercase hex digits. This covers
                // every byte of a multi-byte UTF-8 sequence, so "é" (C3 A9) becomes "%C3%A9".
                if (nextByte > 126 || nextByte < 32)
                {
                    encodedString.Append("%");
                    encodedString.Append(Convert.ToByte(nextByte).ToString("X2")); // Hex format
                }
                else
                {
                    encodedString.Append((char)nextByte);
                }
            }
            return encodedString.ToString();

        }


    }
}


namespace Saxon.Impl.Helpers
{
    /**
     * Miscellaneous utilities.
     */

    public class Utils {

        public static int unsignedRightShift(int i, int shift) {
            // Casting to uint makes the shift fill with zeros instead of copying the sign bit.
            // Example: -8 shifted by 1 gives 2147483644, not -4.
            return ((int)(((uint)i) >> shift));
        }

        public static int RotateRight(int i, int distance) {
            // C# masks an int shift count to its low five bits, so a left shift by -distance
            // equals a left shift by 32 - distance. Example: distance 8 shifts right by 8 and left
            // by 24. Distance 0 gives i | i, which is i.
            return unsignedRightShift(i,distance) | (i << -distance);
        }
        public static long unsignedRightShift(long i, int shift) {
            return (long) (((ulong)i) >> shift);
        }

        public static string intToHexString(int i) {
            // Negative values print as their two's-complement bits: -1 gives "ffffffff".
            return i.ToString("x");
        }

        public static string longToHexString(long i) {
            return i.ToString("x");
        }

        public static int ParseInt(string input) {
            if (input.StartsWith("0x"))
            {
                throw new Ejava.lang.NumberFormatException("Leading 0x not allowed in number");
            }
            // int.TryParse uses the current culture and the integer number style, so surrounding
            // whitespace and a leading sign are accepted. Any failure, overflow included, becomes
            // NumberFormatException.
            return int.TryParse(input, out int result) ? result : throw new Ejava.lang.NumberFormatException("Invalid integer '" + input + "'");
        }

        public static int ParseInt(string input, int radix) {
            // Convert.ToInt32 with radix 16 would accept a "0x" prefix, so a lowercase "0x" is
            // rejected here for every radix.
            if (input.StartsWith("0x")) {
                throw new Ejava.lang.NumberFormatException("Leading 0x not allowed in number");
            }
            switch (radix) {
                case 2:
                case 8:
                case 10:
                case 16: {
                        try {
                            // For radix 2, 8 and 16 the digits are read as a 32-bit
                            // two's-complement pattern, so "FFFFFFFF" in radix 16 gives -1 rather
                            // than an overflow. More digits than fit in 32 bits raise
                            // OverflowException.
                            return Convert.ToInt32(input, radix);
                        } catch (Exception e) {
                            // ArgumentException also covers its subclasses. Any other exception
                            // type passes through unchanged.
                            if (e is FormatException || e is ArgumentException || e is OverflowException) {
                                throw new Ejava.lang.NumberFormatException(e.Message);
                            } else {
                                throw;
                            }
                        }
                    }

                default:
                    throw new NotSupportedException("Unsupported number radix " + radix);
            }
        }

        /*
        Round a double value
        */
        public static double roundDouble(double value)
        {
            //Handling of NaN. infinity and zero copied from Java 8 Math.rint
            if (Double.IsNaN(value) || Double.IsInfinity(value) || value == 0.0)
            {
                // NaN, both infinities and both signed zeros come back unchanged.
                return value;
            }
            else if (value > 0)
            {
                return Math.Round(value, MidpointRounding.AwayFromZero);
                // For positive values, halfway cases are rounded upwards.
            }
            else if (value >= -0.5)
            {
                // Values from -0.5 up to zero round to zero but keep the sign: -0.4 and -0.5 both
                // give -0.0.
                return -0.0;
            }
            else
            {
                // Values below -0.5 come here. The midpoint mode sends halves toward positive
                // infinity, so -2.5 becomes -2 and -2.6 becomes -3. Together with the positive
                // branch, every half rounds upward: 2.5 gives 3 and -2.5 gives -2.
                return (double)Singulink.Numerics.BigDecimal.Round(Singulink.Numerics.BigDecimal.FromDouble(value, Singulink.Numerics.FloatConversion.Truncate), 0, Singulink.Numerics.RoundingMode.MidpointToPositiveInfinity);
            }

        }

        public static double bytesToDouble(byte[] bytes, int start, bool bigendian)
        {
            // The bytes need reversing only when the requested order differs from the machine's
            // order. The reversal works on a copy, so the caller's array is left as it was.
            // Requires start + 8 <= bytes.Length.
            if (bigendian == BitConverter.IsLittleEndian )
            {
                byte[] copy = new byte[8];
                Array.Copy(bytes,start,copy,0,8);
                Array.Reverse(copy);
                return BitConverter.ToDouble(copy);
            }
            return BitConverter.ToDouble(bytes, start);
        }

        public static float bytesToFloat(byte[] bytes, int start, bool bigendian)
        {
            // Same rule as bytesToDouble, with four bytes: requires start + 4 <= bytes.Length.
            if (bigendian == BitConverter.IsLittleEndian)
            {
                byte[] copy = new byte[4];
                Array.Copy(bytes,start,copy,0,4);
                Array.Reverse(copy);
                return BitConverter.ToSingle(copy);
            }
            return BitConverter.ToSingle(bytes, start);

        }

        public static double ParseDouble(string str) {
            try {
                // The invariant culture fixes "." as the decimal point whatever the thread
                // culture. The default style also accepts thousands separators, so "1,000" parses
                // as 1000. Only FormatException is mapped to NumberFormatException.
                return double.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
            } catch (FormatException err) {
                throw new Ejava.lang.NumberFormatException(err.Message);
            }
        }
    }
}
namespace Saxon.Impl.Helpers
{

    public class XmlWriterReceiver : Saxon.Hej.@event.TreeReceiver
    {

        private readonly XmlWriter writer;
        private bool closeAfterUse = true;

        /// <summary>
        /// The base receiver is built over a Sink for pipe. The overridden events below write
        /// straight to writer.
        /// </summary>
        public XmlWriterReceiver(XmlWriter writer, Saxon.Hej.@event.PipelineConfiguration pipe) : base(new Saxon.Hej.@event.Sink(pipe))
        {
            this.writer = writer;
        }

        public void setCloseAfterUse(bool close)
        {
            closeAfterUse = close;
        }

        public override void characters(Saxon.Hej.str.UnicodeString chars, Saxon.Hej.s9api.Location locationId, int properties)
        {
            writer.WriteString(chars.ToString());
        }

        public override void close()
        {
            // closeAfterUse defaults to true. With false the writer is only flushed, so a caller
            // that owns it can keep writing to it.
            if (closeAfterUse)
            {
                writer.Close();
            }
            else
            {
                writer.Flush();
            }
        }

        public override void comment(Saxon.Hej.str.UnicodeString content, Saxon.Hej.s9api.Location locationId, int properties)
        {
            writer.WriteComment(content.ToString());
        }

        public override void endDocument()
        {
            writer.WriteEndDocument();
        }

        public override void endElement()
        {
            writer.WriteEndElement();
        }

        public override void open()
        {

        }

        public override void processingInstruction(string name, Saxon.Hej.str.UnicodeString data, Saxon.Hej.s9api.Location locationId, int properties)
        {
            writer.WriteProcessingInstruction(name, data.ToString());
        }

        public override void setUnparsedEntity(string name, string systemID, string publicID)
        {
            // do nothing
        }

        public override void startDocument(int properties)
        {
            writer.WriteStartDocument();
        }

        public override void startElement(Saxon.Hej.om.NodeName elemName, Saxon.Hej.type.SchemaType type, Saxon.Hej.om.AttributeMap attributes, Saxon.Hej.om.NamespaceMap namespaces, Saxon.Hej.s9api.Location location, int properties)
        {
            writer.WriteStartElement(elemName.getPrefix(), elemName.getLocalPart(), elemName.getURI());
            // Namespace declarations are written as attributes before the ordinary attributes. All
            // of them come before any content, since XmlWriter accepts attributes only at that
            // point.
            foreach (Saxon.Hej.om.NamespaceBinding b in namespaces)
            {
                if (b.getPrefix().Length == 0)
                {
                    // An empty prefix means the default namespace, so it is written as a plain
                    // xmlns attribute.
                    writer.WriteAttributeString("", "xmlns", null, b.getNamespaceUri().ToString());
                }
                else
                {
                    writer.WriteAttributeString("xmlns", b.getPrefix(), null, b.getNamespaceUri().ToString());
                }
            }
            foreach (Saxon.Hej.om.AttributeInfo att in attributes)
            {
                Saxon.Hej.om.NodeName name = att.getNodeName();
                writer.WriteAttributeString(name.getPrefix(),
                        name.getLocalPart(),
                        name.getURI(),
                        att.getValue().ToString());
            }
        }

        public override bool usesTypeAnnotations()
        {
            return false;
        }
    }
}

namespace Saxon.Impl.Dom {

    public class DomBuilder : Saxon.Hej.@event.Receiver, Ejavax.xml.transform.Result
    {
        private Saxon.Hej.@event.PipelineConfiguration pipe;

        private string _systemId;
        private XmlNode _currentNode;
        private XmlDocument _document;

        public void setPipelineConfiguration(Saxon.Hej.@event.PipelineConfiguration pipe)
        {
            this.pipe = pipe;
        }

        public Saxon.Hej.@event.PipelineConfiguration getPipelineConfiguration()
        {
            return pipe;
        }

        public Saxon.Hej.Configuration getConfiguration()
        {
            return pipe.getConfiguration();
        }

        public string getSystemId()
        {
            return _systemId;
        }
        public void setSystemId(string systemId)
        {
            _systemId = systemId;
        }

        /**
    * Start of event stream
    */

        public void open()
        {
            // no-op
        }


        /**
         * End of event stream
         */

        public void close()
        {
            // no-op
        }


        /**
         * Notify the start of a document node
         */

        public void startDocument(int properties)
        {
            // A document supplied through setAttachmentPoint is kept. A new one is created only
            // when none exists.
            if (_document == null)
            {
                _document = new XmlDocument();
                _currentNode = _document;
            }
        }


        /**
         * Notify the end of a document node
         */

        public void endDocument()
        {
            // no-op
        }


        /**
         * Notify the start of an element
         * @param elemName   the name of the element
         * @param attributes The attributes of this element
         */

        public void startElement(Saxon.Hej.om.NodeName elemName, Saxon.Hej.type.SchemaType type,
                           Saxon.Hej.om.AttributeMap attributes, Saxon.Hej.om.NamespaceMap namespaces,
                           Saxon.Hej.s9api.Location location, int properties)
        {
            // An event stream may start with an element and no startDocument, so the document is
            // created here as well.
            if (_document == null)
            {
                _document = new XmlDocument();
                _currentNode = _document;
            }

            String prefix = elemName.getPrefix();
            String localName = elemName.getLocalPart();
            String uri = elemName.getURI();

            try
            {
                XmlElement element = _document.CreateElement(prefix, localName, uri);

                _currentNode.AppendChild(element);
                _currentNode = element;

                foreach (Saxon.Hej.om.NamespaceBinding nsBinding in namespaces)
                {
                    String nsPrefix = nsBinding.getPrefix();
                    String nsuri = nsBinding.getNamespaceUri().ToString();
                    // The xml prefix is bound implicitly, so no declaration attribute is made for
                    // it.
                    if (nsuri.Equals("http://www.w3.org/XML/1998/namespace"))
                    {
                        continue;
                    }
                    if (nsPrefix.Length == 0)
                    {
                        element.SetAttribute("xmlns", nsuri);
                    }
                    else
                    {
                        // A prefixed declaration must sit in the xmlns namespace URI, because the
                        // DOM rejects the xmlns prefix with any other URI.
                        XmlAttribute attribute = _document.CreateAttribute("xmlns", nsPrefix, "http://www.w3.org/2000/xmlns/");
                        attribute.InnerText = nsuri;
                        element.Attributes.Append(attribute);
                    }
                }

                foreach (Saxon.Hej.om.AttributeInfo attribute in attributes)
                {
                    Saxon.Hej.om.NodeName attrName = attribute.getNodeName();

                    XmlAttribute attr = _document.CreateAttribute(attrName.getPrefix(), attrName.getLocalPart(), attrName.getURI());
                    attr.Value = attribute.getValue();
                    element.Attributes.Append(attr);
                }
            }
            catch (Exception err)
            {
                throw new Saxon.Hej.trans.XPathException(err);
            }
        }


        /**
         * Notify the end of an element
         */

        public void endElement()
        {
            // Separate characters events leave adjacent text nodes, and Normalize merges them
            // before the element is closed. The parent then becomes the insertion point again.
            _currentNode.Normalize();
            _currentNode = _currentNode.ParentNode;
        }


        /**
         * Notify character data
         * @param chars The characters
         */

        public void characters(Saxon.Hej.str.UnicodeString chars, Saxon.Hej.s9api.Location locationId, int properties)
        {
            try
            {
                XmlText text = _document.CreateTextNode(chars.ToString());
                _currentNode.AppendChild(text);
            }
            catch (Exception err)
            {
                // The document node cannot hold text, so AppendChild fails at that level.
                // Whitespace there is dropped, and any other failure is rethrown.
                if (Saxon.Hej.value.Whitespace.isAllWhite(chars) && _currentNode == _document)
                {
                    // ignore whitespace outside the outermost element.
                    return;
                }
                throw new Saxon.Hej.trans.XPathException(err);
            }
        }


        /**
         * Notify a processing instruction
         * @param target The PI target name
         * @param data The PI data
         */

        public void processingInstruction(String target, Saxon.Hej.str.UnicodeString data, Saxon.Hej.s9api.Location locationId, int properties)
        {
            try
            {
                XmlProcessingInstruction pi = _document.CreateProcessingInstruction(target, data.ToString());
                _currentNode.AppendChild(pi);
            }
            catch (Exception err)
            {
                throw new Saxon.Hej.trans.XPathException(err);
            }
        }


        /**
         * Notify a comment
         * @param chars The content of the comment
         */

        public void comment(Saxon.Hej.str.UnicodeString chars, Saxon.Hej.s9api.Location locationId, int properties)
        {
            try
            {
                XmlComment comment = _document.CreateComment(chars.ToString());
                _currentNode.AppendChild(comment);
            }
            catch (Exception err)
            {
                throw new Saxon.Hej.trans.XPathException(err);
            }

        }


        /**
         * Ask whether this Receiver (or the downstream pipeline) makes any use of the type annotations
         * supplied on element and attribute events
         *
         * @return true if the Receiver makes any use of this information. If false, the caller
         *         may supply untyped nodes instead of supplying the type annotation
         */

        public bool usesTypeAnnotations()
        {
            return false;
        }


        /**
         * Notify an unparsed entity URI.
         * @param name The name of the unparsed entity
         * @param systemID The system identifier of the unparsed entity
         * @param publicID The public identifier of the unparsed entity
         */

        public void setUnparsedEntity(String name, String systemID, String publicID)
        {
            // currently ignored
        }

        /**
         * Specify a node to act as the attachment point for the document or element. New nodes
         * are created as children of this node.
         * @param attachmentPoint the node to which new nodes in the tree will be attached.
         */

        public void setAttachmentPoint(XmlNode attachmentPoint)
        {
            // Nodes are created by _document and appended under _currentNode, so both must belong
            // to the same document. For a node that is not a document, that document is its
            // OwnerDocument.
            _currentNode = attachmentPoint;
            if (attachmentPoint is XmlDocument)
            {
                _document = (XmlDocument)attachmentPoint;
            }
            else
            {
                _document = attachmentPoint.OwnerDocument;
            }
        }

        /**
     * Get the Document node that has been constructed using this TreeBuilder
     * @return the Document that has been built
     */

        public XmlDocument getDocumentNode()
        {
            // Null until startDocument, startElement or setAttachmentPoint has run.
            return _document;
        }


        public void append(Saxon.Hej.om.Item item, Saxon.Hej.s9api.Location locationId, int properties)
        {
            throw new Ejava.lang.UnsupportedOperationException();
        }

        public void append(Saxon.Hej.om.Item item)
        {
            // This always ends in UnsupportedOperationException, because the three-argument form
            // throws. handlesAppend returns false.
            append(item, Saxon.Hej.expr.parser.Loc.NONE, 524288);
        }

        public bool handlesAppend()
        {
            return false;
        }
    }

}

namespace Saxon.Impl.Dom {
    public class DomDestinationImpl : Saxon.Hej.s9api.AbstractDestination
    {

        private readonly DomBuilder builder;

        public DomDestinationImpl(DomBuilder builder)
        {
            this.builder = builder;
        }

        public override Saxon.Hej.@event.Receiver getReceiver(Saxon.Hej.@event.PipelineConfiguration pipe, Saxon.Hej.serialize.SerializationProperties @params)
        {
            // The pipeline must be set before events arrive, since getConfiguration reads it. The
            // builder is wrapped by a NamespaceDifferencer, which is in turn wrapped by the
            // sequence normalizer from the serialization parameters.
            builder.setPipelineConfiguration(pipe);
            return @params.makeSequenceNormalizer(new Saxon.Hej.@event.NamespaceDifferencer(builder, new Ejava.util.Properties()));
        }

        /// <summary>
        /// Nothing to release here; the built document stays available from the builder.
        /// </summary>
        public override void close()
        {
            // no action.
        }

    }

}

namespace Saxon.Impl.Dom
{

    public class DomDocumentTree : Saxon.Hej.om.GenericTreeInfo {

        public DomDocumentTree(XmlDocument doc, string baseURI, Saxon.Hej.Configuration config) : base(config)
        {
            setRootNode(wrap(doc));
            setSystemId(baseURI);
        }

        public DomNodeWrapper wrap(XmlNode node) {
            return DomNodeWrapper.makeWrapper(node, this);
        }

        public override Saxon.Hej.om.NodeInfo selectID(string id, bool getParent)
        {
            XmlDocument doc = ((XmlNode)((DomNodeWrapper)getRootNode()).getUnderlyingNode()) as XmlDocument;
            if (doc != null)
            {
                // GetElementById finds only attributes declared with the ID type in a DTD, so an
                // xml:id attribute is not found here.
                XmlElement e = doc.GetElementById(id);
                if (e != null)
                {
                    return wrap(e);
                }
                // not found using the in-memory DOM, so look for an xml:id attribute in the tree
                Saxon.Hej.om.SequenceIterator iter = ((Saxon.Hej.om.GNode)wrap(doc)).iterateDescendantAxis(
                        Saxon.Hej.type.gnode.NodeKindType.ELEMENT);
                Saxon.Hej.om.NodeInfo n;
                // Every element is scanned in document order, and the first whose xml:id equals id
                // is returned. The cost grows with document size.
                while ((n = (Saxon.Hej.om.NodeInfo)iter.next()) != null)
                {
                    if (id.Equals(n.getAttributeValue(Saxon.Hej.om.NamespaceUri.XML, "id")))
                    {
                        return n;
                    }
                }
            }
            // Also null when the root is not an XmlDocument.
            return null;
        }

        public override IEnumerator<string> getUnparsedEntityNames()
        {
            XmlNode node = (XmlNode)((DomNodeWrapper)getRootNode()).getUnderlyingNode();
            List<string> list = new List<string>();
            if (node is XmlDocument)
            {
                XmlDocumentType doctype = ((XmlDocument)node).DocumentType;
                if (doctype != null)
                {
                    // Only entities with a notation name are unparsed, so parsed entities are left
                    // out.
                    list.AddRange(doctype.Entities.Cast<XmlEntity>()
                        .Where(entity => entity.NotationName != null)
                        .Select(entity => entity.Name));
                }
            }
            return list.GetEnumerator();
        }

        public override string[] getUnparsedEntity(String name)
        {
            XmlDocument doc = ((XmlNode)((DomNodeWrapper)getRootNode()).getUnderlyingNode()) as XmlDocument;
            if (doc != null)
            {
                XmlDocumentType doctype = doc.DocumentType;
                if (doctype != null)
                {
                    foreach (XmlEntity en in doctype.Entities)
                    {
                        if (en.NotationName != null && en.Name.Equals(name))
                        {
                            string sysId = en.SystemId;
                            // A relative system id is resolved against the document's base URI
                            // when both are present. The result is the system id followed by the
                            // public id.
                            if (sysId != null && doc.BaseURI != null)
                            {
                                sysId = Saxon.Hej.functions.ResolveURI.makeAbsolute(sysId, doc.BaseURI).ToString();
                            }
                            return new string[] { sysId, en.PublicId };
                        }

                    }
                }
            }
            return null;    // indicates not found
        }

    }

}
