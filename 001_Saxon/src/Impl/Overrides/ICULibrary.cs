/*
 * Platform hooks for collation and locale tags: an ICU-backed collator is always reported
 * available and built per collation URI, no ICU numberer is offered, and locale names become
 * hyphenated tags.
 */
using Saxon.Eej.config;
using Saxon.Eej.expr.sort;
using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.resource;
using System;
using Saxon.Ejava.util;

namespace Saxon.Impl.Overrides
{
    public class ICULibrary
    {
        public static bool isICUCollatorAvailable()
        {
            return true;
        }

        public static bool hasNumberer()
        {
            return false;
        }

        public static StringCollator makeICUCollator(String uri, Configuration config)
        {
            return new UcaCollatorUsingIcu(uri);
        }

        /// <summary>
        /// Keeps at most language and country: "en_GB_X" gives "en-GB", "en_GB" gives "en-GB", and
        /// "en" stays unchanged.
        /// </summary>
        public static String getLanguageTag(Locale locale)
        {
            var str = locale.ToString();
            var i = str.IndexOf('_');
            if (i < 0)
            {
                return str;
            }
            int j = str.IndexOf('_', i + 1);
            if (j < 0)
            {
                return str.Replace('_', '-');

            }
            else
            {
                return str.Substring(0, j).Replace('_', '-');
            }
        }
    }
}
