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
