using System;
using System.Text;
using System.Text.RegularExpressions;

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
