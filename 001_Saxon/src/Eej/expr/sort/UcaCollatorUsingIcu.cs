/*
 * Provides a collation that follows the UCA collation URI parameters, built on an ICU4N
 * RuleBasedCollator. The constructor starts from ICU's default collator, parses the URI query into
 * properties with parseProps and applies them with setProps. setProps may swap in a locale
 * collator for lang, then adjusts strength, variable handling, case, numeric and reorder settings,
 * and finally fills maxIgnorable. Whole-string comparison and collation keys go straight to ICU.
 * contains, startsWith, endsWith, substringBefore and substringAfter instead walk
 * CollationElementIterators and compare single elements through a Strength object. That object is
 * chosen lazily from the collator's strength and reads maxIgnorable to decide which elements to
 * skip.
 */
using System;
using System.Collections.Generic;
using J2N.Text;
using ICU4N.Globalization;
using System.Text.RegularExpressions;
using Saxon.Ejava.util;
using Saxon.Hej.expr.sort;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using LocaleConvertor = Saxon.Hej.type.StringConverter.StringToLanguage;
using Saxon.Ejava.lang;
using System.Globalization;
using ICU4N.Text;
using Saxon.Hej.lib;
using ICU4N.Util;
										

namespace Saxon.Eej.expr.sort
{
    public class UcaCollatorUsingIcu : SubstringMatcher, StringCollator
    {
        /// <summary>
        /// Replaced in setProps when lang is given. Every other setting is applied after that swap,
        /// so none of them is lost.
        /// </summary>
        private RuleBasedCollator uca;

        /// <summary>
        /// The parameter names parseProps recognizes. Any other name is collected as unknown.
        /// </summary>
        private static readonly string[] keywords = {"fallback", "lang", "version", "strength", "alternate",
            "backwards", "normalization", "maxVariable", "caseLevel", "caseFirst", "numeric", "reorder"};

        private static readonly ISet<string> keys =
                new HashSet<string>(Arrays.asList(keywords));

        /// <summary>
        /// Kept only so that getCollationURI and error messages can report it.
        /// </summary>
        private readonly string uri;

        /// <summary>
        /// Created on the first substring-style match and then reused. Because makeStrengthObject
        /// only fills it when it is null, a later setStrength does not replace it.
        /// </summary>
        private UcaCollatorUsingIcu.Strength strengthLevel;

        /// <summary>
        /// Get the version of UCA supported by the underlying ICU collator.
        /// </summary>
        /// <returns> the version of UCA supported. </returns>

        public static string getUCAVersion()
        {
            // Reads the version from a fresh default collator, not from this instance's collator.
            VersionInfo ucaVersion = ICU4N.Text.Collator.GetInstance().GetUCAVersion();
            return ucaVersion.Major + "." + ucaVersion.Minor + "." + ucaVersion.Milli + "." + ucaVersion.Micro;
        }

        /// <summary>
        /// Create a UCA collation: not public, external code should use CollationFactory
        /// </summary>
        /// <param name="uri">  The collation URI </param>
        /// <exception cref="XPathException">      if the URI contains parameters unrecognized by the collator </exception>

        public UcaCollatorUsingIcu(string uri)
        {

            this.uri = uri;
            uca = (RuleBasedCollator)ICU4N.Text.Collator.GetInstance();
            // parseProps runs before setProps, so unknown parameters are rejected before any
            // setting is applied.
            setProps(parseProps(uri));

        }

        /// <summary>
        /// Get the underlying RuleBasedCollator object.
        /// </summary>
        /// <returns> The underlying RuleBasedCollator object.
        ///  </returns>

        public RuleBasedCollator getRuleBasedCollator()
        {
            return uca;
        }

        /// <summary>
        /// All three overloads end in the XPathException thrown below, with code FOCH0002 and the
        /// URI in the message. None of them returns, so each call stops the collator setup.
        /// </summary>
        private void error(string field, string allowed)
        {
            error("value of " + field + " must be " + allowed);
        }

        private void error(string field, string allowed, string requested)
        {
            error("value of " + field + " must be " + allowed + ", requested was:" + requested);
        }

        private void error(string message)
        {

            XPathException err = new XPathException("Error in UCA Collation URI " + uri + ": " + message);
            err.setErrorCode("FOCH0002");
            throw err;

        }

        public Saxon.Ejava.text.CollationKey getCollationKey(string source)
        {
            // Pairs the source string with ICU's sort-key bytes for that string.
            return new UcaCollationKeyUsingIcu(source, ((Collator)uca).GetCollationKey(source).ToByteArray());
        }

        public override int GetHashCode()
        {
            return uca.GetHashCode();
        }

        /// <summary>
        /// Set collator properties
        /// </summary>
        /// <param name="props"> the properties defining the collation </param>
        /// <exception cref="XPathException"> if any of the properties are unrecognized </exception>

        public void setProps(Properties props)
        {
            // The flag ends up true only for fallback=no. The checks below report bad values only
            // when it is true, so when fallback is absent or yes, unsupported values are ignored.
            // The lang check is the exception and always reports.
            bool fallback = false;
            string s = props.getProperty("fallback");
            if (s != null)
            {
                if (s.Equals("yes"))
                {
                }
                else if (s.Equals("no"))
                {
                    fallback = true;
                }
                else
                {
                    error("fallback", "yes|no");
                }
            }

            s = props.getProperty("lang");
            if (s != null && !s.Equals(""))
            {
                // A non-null result from validate is treated as an invalid code. This error is
                // raised whatever fallback says.
                object unused = LocaleConvertor.INSTANCE.validate(StringView.tidy(s));
                if (unused != null)
                {
                    error("lang", "a valid language code");
                }

                string language;
                string country = "";
                string variant = "";

                // The tag is split on hyphens. For example, lang=en-GB gives language en and
                // country GB. A third part becomes the variant, and any further parts are dropped.
                string[] parts = Regex.Split(s, "-");
                language = parts[0];
                if (parts.Length > 1)
                {
                    country = parts[1];
                }
                if (parts.Length > 2)
                {
                    variant = parts[2];
                }
                CultureInfo locale = makeLocale(language, country, variant);
                // The new collator replaces the default one. It starts with its own default
                // settings, which the steps below then adjust.
                uca = (RuleBasedCollator)ICU4N.Text.Collator.GetInstance(locale);
            }

            string version;
            if ((version = props.getProperty("version")) != null)
            {
                try
                {
                    var requested = VersionInfo.GetInstance(version);
                    var imp = ((Collator)uca).GetUCAVersion();
                    // With fallback=no, asking for a newer UCA than ICU provides is an error. For
                    // example, version=99.0 fails, while the same request without fallback=no is
                    // accepted.
                    if (requested.CompareTo(imp) > 0 & fallback)
                    {
                        error("requesting UCA version " + requested + ", implementation supports UCA version " + imp);
                    }
                }
                catch (System.Exception)
                {
                    // A version string that cannot be parsed is ignored unless fallback=no.
                    if (fallback)
                    {
                        error("version number format incorrect:" + version);
                    }
                }
            }

            string strength;
            if ((strength = props.getProperty("strength")) != null)
            {
                     // Words and digits map to ICU CollationStrength values through setStrength,
                     // which casts its argument directly. Primary to quaternary become 0 to 3 and
                     // identical becomes 15, so strength=2 ends up as ICU secondary (1).
                     switch (strength)
                     {
                         case "primary":
                         case "1":
                             setStrength(0);
                             break;
                         case "secondary":
                         case "2":
                             setStrength(1);
                             break;
                         case "tertiary":
                         case "3":
                             setStrength(2);
                             break;
                         case "quaternary":
                         case "4":
                             setStrength(3);
                             break;
                         case "identical":
                         case "5":
                             setStrength(15);
                             break;
                         default:
                             {
                                 if (fallback)
                                 {
                                     error("strength", "primary|secondary|tertiary|quaternary|identical|1|2|3|4|5", strength);
                                 }
                                 break;
                             }
                     }
            }

            string maxVariable;
            if ((maxVariable = props.getProperty("maxVariable")) != null)
            {
                // Sets the highest character group treated as variable. This changes the
                // collator's VariableTop, which is read at the end of this method.
                if (maxVariable.Equals("space"))
                {
                    ((Collator)uca).MaxVariable = ReorderCodes.Space;
                }
                else if (maxVariable.Equals("punct"))
                {
                    ((Collator)uca).MaxVariable = ReorderCodes.Punctuation;
                }
                else if (maxVariable.Equals("symbol"))
                {
                    ((Collator)uca).MaxVariable = ReorderCodes.Symbol;
                }
                else if (maxVariable.Equals("currency"))
                {
                    ((Collator)uca).MaxVariable = ReorderCodes.Currency;
                }
                else if (fallback)
                {
                    error("maxVariable", "space|punct|symbol|currency");
                }
            }

            string alternate;
            if ((alternate = props.getProperty("alternate")) != null)
            {
                    switch (alternate)
                    {
                        case "non-ignorable":
                            uca.IsAlternateHandlingShifted = false;
                            break;
                        case "shifted":
                            uca.IsAlternateHandlingShifted = true;
                            break;
                        // blanked is treated as shifted. If strength was quaternary it is lowered
                        // to tertiary; because this runs after the strength step, it overrides
                        // that step.
                        case "blanked":
                            uca.IsAlternateHandlingShifted = true;
                        {
                            if ("quaternary".Equals(props.getProperty("strength")))
                            {
                                setStrength(2);
                            }
                            break;
                        }
                        default:
                        {
                            if (fallback)
                                error("alternate", "non-ignorable|shifted|blanked", alternate);
                            break;
                        }
                            
                    }
            }

            string backwards;
            if ((backwards = props.getProperty("backwards")) != null)
            {
                    switch (backwards)
                    {
                        case "yes":
                            uca.IsFrenchCollation = true;
                            break;
                        case "no":
                            uca.IsFrenchCollation = false;
                            break;
                        default:
                        {
                            if (fallback)
                            {
                                error("backwards", "yes|no");
                            }
                            break;
                        }
                    }
            }

            string normalization;
            if ((normalization = props.getProperty("normalization")) != null)
            {
                    // yes turns on canonical decomposition, so composed and decomposed forms of a
                    // character compare alike.
                    switch (normalization)
                    {
                        case "yes":
                            ((Collator)uca).Decomposition = NormalizationMode.CanonicalDecomposition;
                            break;
                        case "no":
                            ((Collator)uca).Decomposition = NormalizationMode.NoDecomposition;
                            break;
                        default:
                            {
                                if (fallback)
                                {
                                    error("normalization", "yes|no");
                                }
                                break;
                            }
                    }
            }

            string casesensitivity;
            if ((casesensitivity = props.getProperty("caseLevel")) != null)
            {
                
                    switch (casesensitivity)
                    {
                        case "yes":
                            uca.IsCaseLevel = true;
                            break;
                        case "no":
                            uca.IsCaseLevel = false;
                            break;
                        default:
                        {
                            if (fallback)
                            {
                                error("caseLevel", "yes|no");
                            }
                            break;
                        }
                    }
            }

            string caseFirst;
            if ((caseFirst = props.getProperty("caseFirst")) != null)
            {
                    switch (caseFirst)
                    {
                        case "upper":
                            uca.IsUpperCaseFirst = true;
                            break;
                        case "lower":
                            uca.IsLowerCaseFirst = true;
                            break;
                        default:
                        {
                            if (fallback)
                            {
                                error("caseFirst", "upper|lower");
                            }
                            break;
                        }
                    }
            }

            string numeric;
            if ((numeric = props.getProperty("numeric")) != null)
            {
                     switch (numeric)
                     {
                         case "yes":
                             uca.IsNumericCollation = true;
                             break;
                         case "no":
                             uca.IsNumericCollation = false;
                             break;
                         default:
                             {
                                 if (fallback)
                                 {
                                     error("numeric", "yes|no");
                                 }
                                 break;
                             }
                     }
            }

            // Takes a comma-separated list. The keywords space, punct, symbol, currency and digit
            // map to ReorderCodes, and a four-character segment is looked up as a script code,
            // using its first code. For example, reorder=Grek,digit gives the Greek script
            // followed by Digit. Unrecognized segments are dropped unless fallback=no.
            string reorder;
            if ((reorder = props.getProperty("reorder")) != null)
            {
                List<int?> reorderCodes = new List<int?>();
                string[] segments = Regex.Split(reorder, ",");
                foreach (string segment in segments)
                {
                    if (segment.Equals("space"))
                    {
                        reorderCodes.Add(ReorderCodes.Space);
                    }
                    else if (segment.Equals("punct"))
                    {
                        reorderCodes.Add(ReorderCodes.Punctuation);
                    }
                    else if (segment.Equals("symbol"))
                    {
                        reorderCodes.Add(ReorderCodes.Symbol);
                    }
                    else if (segment.Equals("currency"))
                    {
                        reorderCodes.Add(ReorderCodes.Currency);
                    }
                    else if (segment.Equals("digit"))
                    {
                        reorderCodes.Add(ReorderCodes.Digit);
                    }
                    else if (segment.Length == 4)
                    {
                        int[] codes = UScript.GetCode(segment);
                        if (codes != null)
                        {
                            reorderCodes.Add( codes[0]);
                        }
                        else if (fallback)
                        {
                            error("reorder-code", "space|punct|symbol|currency|digit or 4-character script");
                        }
                    }
                    else
                    {
                        if (fallback)
                        {
                            error("reorder-code", "space|punct|symbol|currency|digit or 4-character script");
                        }
                    }

                }
                // The nullable list is unboxed into the int array that SetReorderCodes takes.
                // Every entry was added from a non-null value.
                int[] result = new int[reorderCodes.Count];
                {
                    int i = 0;
                    foreach (var value in reorderCodes)
                    {
                        result[i++] = (int)value;
                    }

                    ((Collator)uca).SetReorderCodes(result);
                }

            }

            // This must come last, because it reads the final collator state, including the effect
            // of maxVariable. The first four entries all hold VariableTop; the Strength classes
            // read only entry 0.
            int variableTop = ((Collator)uca).VariableTop;
            maxIgnorable = new int[]{variableTop, variableTop, variableTop, variableTop, 0};
        }

        private static CultureInfo makeLocale(string language, string country, string variant)
        {
            return makeCSharpLocale(language, country, variant);
        }

        /// <summary>
        /// Joins the non-empty parts with hyphens. For example, ("de", "CH", "") gives de-CH.
        /// </summary>
        private static CultureInfo makeCSharpLocale(string language, string country, string variant)
        {
            StringBuilder result = new StringBuilder(language);
            if (country != null && !country.Equals(""))
            {
                result.append("-").append(country);
            }
            if (variant != null && !variant.Equals(""))
            {
                result.append("-").append(variant);
            }
            return new CultureInfo(result.ToString());

        }

        /// <summary>
        /// Only the URI's query is read. Each ;-separated name=value pair becomes a property, and a
        /// pair without = gets an empty value. For example, ?lang=fr;strength=primary gives lang=fr
        /// and strength=primary. Unknown names are still stored, and they cause an error only with
        /// fallback=no.
        /// </summary>
        private Properties parseProps(string uri)
        {

            Uri u;
            List<string> unknownProps = new List<string>();

            try
            {
                u = new System.Uri(uri, UriKind.RelativeOrAbsolute);
            }
            catch (System.UriFormatException e)
            {
                throw new XPathException(e);
            }

            Properties result = new Properties();
            string query = AnyURIValue.decode(u.Query);
            if (query != null && !query.Equals(""))
            {
                // Uri.Query keeps its leading ?, which is removed here before splitting.
                if (query.StartsWith("?"))
                {
                    query = query.Substring(1);
                }
                string[] propvals = Regex.Split(query, ";");
                foreach (string propval in propvals)
                {
                    // Only the text between the first and second = is kept, so a=b=c gives a the
                    // value b.
                    string[] pq = Regex.Split(propval, "=");
                    if (!keys.Contains(pq[0]))
                    {
                        unknownProps.Add(pq[0]);
                    }
                    string val = (pq.Length >= 2 ? pq[1] : "");
                    result.setProperty(pq[0], val);
                }
            }
            string fallback = result.getProperty("fallback");
            // Unknown names are checked only after every pair is read, so fallback=no placed
            // anywhere in the query applies. With two unknown names, the message lists both.
            if (fallback != null && fallback.Equals("no") && unknownProps.Count != 0)
            {
                StringBuilder propNames = new StringBuilder(unknownProps.Count > 1 ? "unknown parameters:" : "unknown parameter:");
                foreach (var name in unknownProps)
                {
                    propNames.append(name).append(" ");
                }
                error(propNames.ToString());
            }
            return result;
        }


        ////////////////////////
        // implement the methods of StringCollator



        /// <summary>
        /// Set strength.
        /// </summary>
        /// <param name="newStrength"> Collation strength. </param>

        public void setStrength(int newStrength) { 
            ((Collator)uca).Strength = (CollationStrength) newStrength;
        }
         

        /// <summary>
        /// Get strength.
        /// </summary>
        /// <returns> The strength set on this class. </returns>

        public int getStrength()
        {
            // Returns the raw ICU strength (0 to 3, or 15). makeStrengthObject switches on this
            // value.
            return (int)((Collator)uca).Strength;
        }

        public bool comparesEqual(UnicodeString s1, UnicodeString s2)
        {
            // Two strings are equal when the collator ranks them the same at its current strength,
            // so with primary strength "a" equals "A".
            return uca.Compare(s1.ToString(), s2.ToString()) == 0;
        }

        public string getCollationURI()
        {
            return uri;
        }

        public int compareStrings(UnicodeString o1, UnicodeString o2)
        {
            return uca.Compare(o1.ToString(), o2.ToString());
        }

        /// <summary>
        /// Wraps the ICU-based key so that equal-collating strings produce equal match keys.
        /// </summary>
        public AtomicMatchKey getCollationKey(UnicodeString s)
        {
            return new CollationMatchKey(getCollationKey(s.ToString()));
        }

        public bool contains(UnicodeString s1, UnicodeString s2)
        {

            RuleBasedCollator collator = getRuleBasedCollator();
            // used ICU CollationElementIterator to compare Strings to see if items within source are substring of input.
            var source = collator.GetCollationElementIterator(s1.ToString());
            var input = collator.GetCollationElementIterator(s2.ToString());
            // No offsets are needed, and matchAtEnd is false, so the match may lie anywhere in s1.
            return collationContains(source, input, null, false);

        }

        public bool endsWith(UnicodeString s1, UnicodeString s2)
        {
            RuleBasedCollator collator = getRuleBasedCollator();
            // using ICU CollationElementIterator to compare Strings to determine if input is a suffix of source.
            var source = collator.GetCollationElementIterator(s1.ToString());
            var input = collator.GetCollationElementIterator(s2.ToString());
            // matchAtEnd makes a match count only when nothing but ignorable elements follows it
            // in s1.
            return collationContains(source, input, null, true);
        }

        public bool startsWith(UnicodeString s1, UnicodeString s2)
        {
            bool b;
            RuleBasedCollator collator = getRuleBasedCollator();
            // using ICU CollationElementIterator to compare Strings to determine if input is a prefix of source.
            var source = collator.GetCollationElementIterator(s1.ToString());
            var input = collator.GetCollationElementIterator(s2.ToString());
            // Unlike contains, this only checks whether s2's elements match the start of s1.
            b = collationStartsWith(source, input);
            return b;
        }

        public UnicodeString substringAfter(UnicodeString s1, UnicodeString s2)
        {
            RuleBasedCollator collator = getRuleBasedCollator();
            string source = s1.ToString();
            var s0 = collator.GetCollationElementIterator(source);
            var s1x = collator.GetCollationElementIterator(s2.ToString());
            // offsets receives the start and end of the match in s1. For example, with s1 "abc"
            // and s2 "b" the match spans 1 to 2, so the result is "c". An empty or fully ignorable
            // s2 matches without setting offsets, so offsets stays 0 and the whole of s1 is
            // returned.
            int[] offsets = new int[2];
            if (collationContains(s0, s1x, offsets, false))
            {
                return s1.substring(offsets[1]);
            }
            else
            {
                return EmptyUnicodeString.getInstance();
            }
        }

        public UnicodeString substringBefore(UnicodeString s1, UnicodeString s2)
        {
            RuleBasedCollator collator = getRuleBasedCollator();
            string source = s1.ToString();
            var sourceIterator = collator.GetCollationElementIterator(source);
            var inputIterator = collator.GetCollationElementIterator(s2.ToString());
            int[] offsets = new int[2];
            if (collationContains(sourceIterator, inputIterator, offsets, false))
            {
                // Uses the same offsets as substringAfter, so "abc" before "b" gives "a". An empty
                // or fully ignorable s2 leaves offsets[0] at 0 and yields the empty string.
                return s1.substring(0, offsets[0]);
            }
            else
            {
                return EmptyUnicodeString.getInstance();
            }
        }


        /// <summary>
        /// Reads both iterators in step, skipping ignorable elements on each side. It returns true
        /// when s1 runs out first, and false when s0 runs out or a pair differs at the current
        /// strength. s0 is left just after the last element read, which collationContains relies on
        /// for offsets and for the end check.
        /// </summary>
        private bool collationStartsWith(CollationElementIterator s0, CollationElementIterator s1)
        {
            makeStrengthObject();
            while (true)
            {
                int ce0 = 0;
                int ce1 = s1.Next();
                while (strengthLevel.isIgnored(ce1))
                {
                    ce1 = s1.Next();
                }

                if (ce1 == CollationElementIterator.NullOrder)
                {
                    return true;
                }

                do
                {
                    ce0 = s0.Next();
                } while(strengthLevel.isIgnored(ce0));
                if (ce0 == CollationElementIterator.NullOrder)
                {
                    return false;
                }

                if (strengthLevel.compareCollationElements(ce0, ce1) != 0)
                {
                    break;
                }
            }
            return false;
        }

        /// <summary>
        /// Formats a collation element as primary/secondary/tertiary weights.
        /// </summary>
        private string show(int ce)
        {
            return CollationElementIterator.PrimaryOrder(ce) + "/" + CollationElementIterator.SecondaryOrder(ce) +
                    "/" + CollationElementIterator.TertiaryOrder(ce);
        }

        /// <summary>
        /// Quaternary (3) and identical (15) both fall to Identical, which compares whole element
        /// values.
        /// </summary>
        private void makeStrengthObject()
        {
            if (strengthLevel == null)
            {
                switch (this.getStrength())
                {
                    case (int)CollationStrength.Primary:
                        strengthLevel = new Primary(this);
                        break;
                    case (int)CollationStrength.Secondary:
                        strengthLevel = new Secondary(this);
                        break;
                    case (int)CollationStrength.Tertiary:
                        strengthLevel = new Tertiary(this);
                        break;
                    default:
                        strengthLevel = new Identical(this);
                        break;

                }
            }
        }

        /// <summary>
        /// Searches s0 for s1's element sequence. It reads s0 until an element equals s1's first
        /// non-ignorable element, records the offset, and lets collationStartsWith check the rest.
        /// If that fails, s0 goes back to the recorded offset and s1 is reset, so the next attempt
        /// starts after the element that matched before. An empty or fully ignorable s1 matches at
        /// once.
        /// </summary>
        private bool collationContains(CollationElementIterator s0, CollationElementIterator s1, int[] offsets, bool matchAtEnd)
        {

            makeStrengthObject();

            int ce1;
            do
            {
                ce1 = s1.Next();
            } while(strengthLevel.isIgnored(ce1));
            if (ce1 == CollationElementIterator.NullOrder)
            {
                return true;
            }
            // This starting value forces a source element to be fetched before the first real
            // comparison. It is set again after each failed attempt.
            int ce0 = -1;

            while (true)
            {
                if (strengthLevel.compareCollationElements(ce0, ce1) != 0)
                {
                    do
                    {
                        ce0 = s0.Next();
                    } while (strengthLevel.isIgnored(ce0));
                    if (ce0 == CollationElementIterator.NullOrder)
                    {
                        return false;
                    }
                    continue;
                }

                // This is the offset just after the matching first element. offsets[0] therefore
                // subtracts one, which assumes that element came from a single character.
                int start0 = s0.GetOffset();
                if (collationStartsWith(s0, s1))
                {
                    // When the match has to be at the end and more non-ignorable source follows,
                    // control falls through to the retry below.
                    if (matchAtEnd)
                    {
                        do
                        {
                            ce0 = s0.Next();
                        } while (strengthLevel.isIgnored(ce0));
                        if (ce0 == CollationElementIterator.NullOrder)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (offsets != null)
                        {
                            offsets[0] = start0 - 1;
                            offsets[1] = s0.GetOffset();
                        }
                        return true;
                    }
                }

                s0.SetOffset(start0);
                // If SetOffset lands somewhere other than start0, one extra element is skipped so
                // the search still moves forward.
                if (s0.GetOffset() != start0)
                {
                    s0.Next();
                }

                s1.Reset();
                ce0 = -1;
                do
                {
                    ce1 = s1.Next();
                } while (strengthLevel.isIgnored(ce1));
            }
        }

        /// <summary>
        /// True when s1 ranks equal to the empty string, for example a string made only of
        /// characters ignorable at this strength.
        /// </summary>
        public virtual bool isEqualToEmpty(UnicodeString s1)
        {
            return this.comparesEqual(s1, EmptyUnicodeString.getInstance());
        }

        /// <summary>
        /// compareCollationElements orders two elements at one strength, and isIgnored decides
        /// which elements the matching loops skip. No subclass ignores NullOrder, so the loops
        /// always stop at the end of the text.
        /// </summary>
        private abstract class Strength
        {
            protected internal UcaCollatorUsingIcu collator;

            public Strength(UcaCollatorUsingIcu thisCollator)
            {
                this.collator = thisCollator;
            }

            public abstract int compareCollationElements(int ce1, int ce2);
            public abstract bool isIgnored(int ce);
        }
        private class Primary : Strength
        {

            public Primary(UcaCollatorUsingIcu collator) : base(collator)
            {
            }

            /// <summary>
            /// Compares only the primary weights, so elements that differ only in accent or case
            /// compare equal.
            /// </summary>
            public override int compareCollationElements(int ce1, int ce2)
            {
                return CollationElementIterator.PrimaryOrder(ce1).CompareTo(
                        CollationElementIterator.PrimaryOrder(ce2));
            }


            // Implement the UCA rules for collation elements ignorability.
            public override bool isIgnored(int ce)
            {
                if (ce == CollationElementIterator.NullOrder)
                {
                    return false;
                }
                // An element is skipped when its primary weight is 0 or when its whole value is
                // below maxIgnorable[0], the variable top.
                return CollationElementIterator.PrimaryOrder(ce) == 0 || ce < collator.maxIgnorable[0];
            }

        }

        private class Secondary : Strength
        {

            public Secondary(UcaCollatorUsingIcu collator) : base(collator)
            {
            }
            /// <summary>
            /// Compares secondary weights only when the primary weights are equal.
            /// </summary>
            public override int compareCollationElements(int ce1, int ce2)
            {
                int primary1 = CollationElementIterator.PrimaryOrder(ce1);
                int primary2 = CollationElementIterator.PrimaryOrder(ce2);
                if (primary1 == primary2)
                {
                    return CollationElementIterator.SecondaryOrder(ce1).CompareTo(
                            CollationElementIterator.SecondaryOrder(ce2));
                }
                else
                {
                    return primary1.CompareTo(primary2);
                }
            }

            public override bool isIgnored(int ce)
            {
                // Nothing is skipped at this strength, so every collation element takes part in
                // matching.
                return false;
            }
        }

        private class Tertiary : Strength
        {

            public Tertiary(UcaCollatorUsingIcu collator) : base(collator)
            {
            }

            /// <summary>
            /// Compares level by level: primary first, then secondary, then tertiary, stopping at
            /// the first difference.
            /// </summary>
            public override int compareCollationElements(int ce1, int ce2)
            {

                int primary1 = CollationElementIterator.PrimaryOrder(ce1);
                int primary2 = CollationElementIterator.PrimaryOrder(ce2);
                if (primary1 == primary2)
                {
                    int secondary1 = CollationElementIterator.SecondaryOrder(ce1);
                    int secondary2 = CollationElementIterator.SecondaryOrder(ce2);
                    if (secondary1 == secondary2)
                    {
                        return CollationElementIterator.TertiaryOrder(ce1).CompareTo(
                                CollationElementIterator.TertiaryOrder(ce2));
                    }
                    else
                    {
                        return secondary1.CompareTo(secondary2);
                    }
                }
                else
                {
                    return primary1.CompareTo(primary2);
                }
            }

            public override bool isIgnored(int ce)
            {
                if (ce == CollationElementIterator.NullOrder)
                {
                    return false;
                }
                int lvt1 = CollationElementIterator.SecondaryOrder(ce);
                // An element is skipped when its secondary weight is below 6 and its primary
                // weight is below the primary weight of maxIgnorable[0].
                return lvt1 < 6 && CollationElementIterator.PrimaryOrder(ce) < CollationElementIterator.PrimaryOrder(collator.maxIgnorable[0]);
            }


        }

        private class Identical : Strength
        {

            public Identical(UcaCollatorUsingIcu collator) : base(collator)
            {
            }

            public override int compareCollationElements(int ce1, int ce2)
            {
                // Compares whole element values, including every weight level.
                return ce1.CompareTo(ce2);
            }

            public override bool isIgnored(int ce)
            {
                return false;
            }
        }


        /// <summary>
        /// Filled at the end of setProps. Only entry 0 is read, by Primary and Tertiary.
        /// </summary>
        public int[] maxIgnorable;

    }
}
