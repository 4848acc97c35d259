namespace Saxon.Hej.regex
{
    using System.Collections.Generic;
    using System.Text;
    using Saxon.Hej.om;
    using Saxon.Hej.regex.charclass;
    using Saxon.Hej.str;
    using Saxon.Hej.z;
    using Saxon.Hej.trans;

    /// <summary>
    /// Translates a regular expression in the XML Schema or XPath dialect into an equivalent .NET pattern
    /// that works on code points: every character class, '.', and literal character above U+FFFF matches a
    /// whole surrogate pair. In the XPath dialect '^' and '$' are anchors, and back-references, reluctant
    /// quantifiers and non-capturing groups are allowed; in the Schema dialect '^' and '$' are ordinary
    /// characters. Case-blind matching (flag i) widens the set of each character, escape or class expression,
    /// once complete, by every character with a case mapping to or from a member: so under i, [^Q] matches "q".
    /// </summary>
    public sealed class RegexTranslator
    {
        /// <summary>
        /// Built on first use by testing every code point, then shared by all instances.
        /// </summary>
        private static CharacterClass nameStartChars, nameChars, wordChars;

        /// <summary>
        /// Tab, newline, carriage return and space as range pairs; \s matches only these.
        /// </summary>
        private static readonly CharacterClass SPACES = CharacterClass.fromRanges(new[] { 9, 10, 13, 13, 32, 32 });
        private static readonly CharacterClass NEWLINES = CharacterClass.fromRanges(new[] { 10, 10, 13, 13 });

        private readonly int[] cp;
        private int pos;
        private readonly bool xpath;
        private readonly bool xsd11;
        private readonly IList<string> warnings;
        private bool caseBlind, dotAll, multiLine, ignoreWhitespace, literal;
        /// <summary>
        /// Indexed by group number. Slot 0 stands for the whole match, so the next group number is
        /// always the current count.
        /// </summary>
        private readonly List<int> parents = new List<int> { 0 };
        /// <summary>
        /// closed[n] turns true at the ')' of group n, and only then may a back-reference name it.
        /// </summary>
        private readonly List<bool> closed = new List<bool> { true };
        /// <summary>
        /// Capturing groups whose '(' has been read but whose ')' has not, innermost on top.
        /// </summary>
        private readonly Stack<int> open = new Stack<int>();
        private readonly string pattern;

        /// <param name="regex">the expression</param>
        /// <param name="flags">the flags (s, m, i, x, q); anything after a semicolon is not for the translator</param>
        /// <param name="hostLanguage">"XSD10" or "XSD11" for the Schema dialect, anything else for XPath</param>
        /// <param name="warnings">receives warnings, if not null</param>
        /// <exception cref="XPathException">FORX0001 for invalid flags, FORX0002 for an invalid expression</exception>
        public RegexTranslator(UnicodeString regex, string flags, string hostLanguage, IList<string> warnings)
        {
            // Any host language not starting with "XSD" selects XPath.
            xpath = !hostLanguage.StartsWith("XSD");
            xsd11 = hostLanguage == "XSD11";
            this.warnings = warnings;
            // Only flags before a semicolon are checked. A repeated flag is accepted, and an empty
            // string sets none.
            int semicolon = flags.IndexOf(';');
            foreach (char c in semicolon >= 0 ? flags.Substring(0, semicolon) : flags)
            {
                switch (c)
                {
                    case 's': dotAll = true; break;
                    case 'm': multiLine = true; break;
                    case 'i': caseBlind = true; break;
                    case 'x': ignoreWhitespace = true; break;
                    case 'q': literal = true; break;
                    default:
                        throw new XPathException("Invalid character '" + c + "' in regular expression flags", "FORX0001");
                }
            }
            // Pre-pass: under x (but not q), whitespace outside square brackets is dropped, so "a
            // b" becomes "ab" while "[a b]" keeps its space.
            List<int> chars = new List<int>();
            int depth = 0;
            for (IntIterator it = regex.codePoints(); it.hasNext();)
            {
                int c = it.next();
                if (ignoreWhitespace && !literal && depth == 0 && (c == 9 || c == 10 || c == 13 || c == 32))
                {
                    continue;
                }
                chars.Add(c);
                // The character after a backslash is always kept and never counted as a bracket,
                // so "\[" does not raise the depth and "\ " keeps its space.
                if (c == '\\' && it.hasNext())
                {
                    chars.Add(it.next());
                }
                else if (c == '[')
                {
                    // The nested '[' of a subtraction also counts. A ']' at depth 0 leaves the
                    // depth at 0.
                    depth++;
                }
                else if (c == ']' && depth > 0)
                {
                    depth--;
                }
            }
            cp = chars.ToArray();
            // Under q every code point becomes a literal, so no pattern text can raise FORX0002.
            if (literal)
            {
                StringBuilder sb = new StringBuilder();
                foreach (int c in cp)
                {
                    sb.Append(literalChar(c));
                }
                pattern = sb.ToString();
            }
            else
            {
                pattern = parseRegExp();
                // parseRegExp stops only at the end or at a ')' that closes no group.
                if (pos < cp.Length)
                {
                    error("Unmatched ')'");
                }
            }
        }

        /// <summary>The translated expression in .NET syntax.</summary>
        public string getPattern() => pattern;

        /// <summary>For each capturing group number, the number of the group it is nested in (0 for none).</summary>
        public int[] getGroupParents() => parents.ToArray();

        /// <summary>True if the flags make the expression (and replacement strings) literal text.</summary>
        public bool isLiteral() => literal;

        private static void error(string message)
        {
            throw new XPathException(message + " in regular expression", "FORX0002");
        }

        /// <summary>
        /// -1 past the end equals none of the characters it is compared with, so every scanning
        /// loop stops there.
        /// </summary>
        private int peek(int ahead = 0) => pos + ahead < cp.Length ? cp[pos + ahead] : -1;

        /// <summary>
        /// Applied to a finished class expression, after negation and subtraction, which is why
        /// under i [^Q] still matches "q".
        /// </summary>
        private CharacterClass fold(CharacterClass cc) => caseBlind ? cc.caseClosure() : cc;

        private string literalChar(int c)
        {
            // Under i, a character with case partners becomes a class of all of them; one without
            // partners stays a single literal.
            if (caseBlind)
            {
                CharacterClass cc = CharacterClass.of(c).caseClosure();
                if (!cc.subtract(CharacterClass.of(c)).isEmpty())
                {
                    return cc.toRegex();
                }
            }
            if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9'))
            {
                return ((char)c).ToString();
            }
            if (c <= 0xFFFF)
            {
                return "\\u" + c.ToString("X4");
            }
            string pair = char.ConvertFromUtf32(c);
            return "(?:\\u" + ((int)pair[0]).ToString("X4") + "\\u" + ((int)pair[1]).ToString("X4") + ")";
        }

        private string parseRegExp()
        {
            StringBuilder sb = new StringBuilder(parseBranch());
            while (peek() == '|')
            {
                pos++;
                sb.Append('|').Append(parseBranch());
            }
            return sb.ToString();
        }

        private string parseBranch()
        {
            StringBuilder sb = new StringBuilder();
            // An empty branch yields an empty string, so "a|" and "()" are accepted.
            while (pos < cp.Length && peek() != '|' && peek() != ')')
            {
                sb.Append(parsePiece());
            }
            return sb.ToString();
        }

        private string parsePiece()
        {
            int c = peek();
            string atom;
            // Only XPath treats these as anchors. In the Schema dialect they reach parseAtom as
            // literals.
            bool anchor = xpath && (c == '^' || c == '$');
            if (anchor)
            {
                pos++;
                // \z rather than $, because the .NET $ also matches before a final newline. m is
                // switched on only inside the anchor's own group.
                atom = c == '^' ? (multiLine ? "(?m:^)" : "\\A") : (multiLine ? "(?m:$)" : "\\z");
            }
            else
            {
                atom = parseAtom();
            }
            c = peek();
            if (c == '?' || c == '*' || c == '+' || c == '{')
            {
                if (anchor)
                {
                    error("A quantifier cannot follow '^' or '$'");
                }
                return atom + parseQuantifier();
            }
            return atom;
        }

        private string parseQuantifier()
        {
            int c = cp[pos++];
            string q = ((char)c).ToString();
            // The quantifier is rebuilt from the parsed numbers, so {007} becomes {7} and {2,}
            // stays open-ended.
            if (c == '{')
            {
                int min = parseNumber();
                int max = min;
                bool comma = peek() == ',';
                if (comma)
                {
                    pos++;
                    // max -1 marks {n,} with no upper bound.
                    max = peek() == '}' ? -1 : parseNumber();
                }
                if (peek() != '}')
                {
                    error("Invalid quantifier: expected '}'");
                }
                pos++;
                if (max >= 0 && max < min)
                {
                    error("In quantifier {" + min + "," + max + "} the maximum is less than the minimum");
                }
                q = "{" + min + (comma ? "," + (max >= 0 ? max.ToString() : "") : "") + "}";
            }
            // Only XPath allows a reluctant '?'. In the Schema dialect the '?' is left for
            // parsePiece, where it has nothing to repeat, so "a*?" is an error there.
            if (xpath && peek() == '?')
            {
                pos++;
                q += "?";
            }
            return q;
        }

        private int parseNumber()
        {
            int start = pos;
            // Accumulated in a long and checked after every digit, so a value above int.MaxValue
            // is rejected before it can wrap.
            long n = 0;
            while (peek() >= '0' && peek() <= '9')
            {
                n = n * 10 + (cp[pos++] - '0');
                if (n > int.MaxValue)
                {
                    error("Number too large in quantifier");
                }
            }
            // "{,3}" and "{}" fail here.
            if (pos == start)
            {
                error("Invalid quantifier: expected a number");
            }
            return (int)n;
        }

        private string parseAtom()
        {
            int c = cp[pos];
            switch (c)
            {
                case '(':
                    {
                        pos++;
                        int group = 0;
                        // Non-capturing groups take no number and are neither pushed nor recorded
                        // in parents.
                        if (peek() == '?')
                        {
                            if (!xpath || peek(1) != ':')
                            {
                                error("'(?' is only allowed as '(?:' in XPath");
                            }
                            pos += 2;
                        }
                        else
                        {
                            // Groups are numbered in the order of their '(', so in "((a)b)" the
                            // outer group is 1 and the inner is 2 with parent 1.
                            group = parents.Count;
                            parents.Add(open.Count > 0 ? open.Peek() : 0);
                            closed.Add(false);
                            open.Push(group);
                        }
                        string inner = parseRegExp();
                        if (peek() != ')')
                        {
                            error("Missing ')'");
                        }
                        pos++;
                        if (group == 0)
                        {
                            return "(?:" + inner + ")";
                        }
                        open.Pop();
                        closed[group] = true;
                        return "(" + inner + ")";
                    }
                case '[':
                    return fold(parseCharClassExpr()).toRegex();
                case '.':
                    pos++;
                    // Dot excludes only \n and \r, and always matches one whole code point.
                    return (dotAll ? CharacterClass.ALL : CharacterClass.ALL.subtract(NEWLINES)).toRegex();
                case '\\':
                    pos++;
                    // In the Schema dialect \1 falls through to parseEscape, which rejects it.
                    if (xpath && peek() >= '1' && peek() <= '9')
                    {
                        return parseBackReference();
                    }
                    return fold(parseEscape(out int _)).toRegex();
                case '?':
                case '*':
                case '+':
                case '{':
                    error("Quantifier '" + (char)c + "' has nothing to repeat");
                    return null;
                case '}':
                case ']':
                    error("Unescaped '" + (char)c + "'");
                    return null;
                default:
                    pos++;
                    return literalChar(c);
            }
        }

        // A back-reference takes as many digits as still name a group whose '(' precedes it.
        private string parseBackReference()
        {
            // With 11 groups (parents.Count 12), "\12" is group 1 followed by a literal 2; with 12
            // groups it is group 12.
            int n = cp[pos++] - '0';
            while (peek() >= '0' && peek() <= '9' && n * 10 + (peek() - '0') < parents.Count)
            {
                n = n * 10 + (cp[pos++] - '0');
            }
            // This also rejects a reference inside the group it names, as in "(a\1)".
            if (n >= parents.Count || !closed[n])
            {
                error("Back-reference \\" + n + " does not refer to a preceding closed group");
            }
            // Under i the comparison with the captured text is made case-blind here, since other
            // atoms express i only through widened classes.
            string reference = caseBlind ? "(?i:\\k<" + n + ">)" : "\\k<" + n + ">";
            // A group that took no part in the match is referenced as a zero-length string.
            return "(?(" + n + ")" + reference + ")";
        }

        // After the backslash. For a single-character escape, 'single' receives the character, else -1.
        private CharacterClass parseEscape(out int single)
        {
            single = -1;
            if (pos >= cp.Length)
            {
                error("'\\' at end");
            }
            int c = cp[pos++];
            switch (c)
            {
                case 'n':
                    single = '\n';
                    break;
                case 'r':
                    single = '\r';
                    break;
                case 't':
                    single = '\t';
                    break;
                case '\\': case '|': case '.': case '?': case '*': case '+': case '(': case ')':
                case '{': case '}': case '-': case '[': case ']': case '^':
                    single = c;
                    break;
                case '$':
                    // "\$" is an escape only in XPath, where '$' is otherwise an anchor. "\^" is
                    // accepted in both dialects.
                    if (!xpath)
                    {
                        error("Invalid escape '\\$'");
                    }
                    single = c;
                    break;
                case 's':
                    return SPACES;
                case 'S':
                    return SPACES.complement();
                case 'd':
                    // \d is every decimal digit (category Nd), not just 0-9.
                    return Categories.getCategory("Nd");
                case 'D':
                    return Categories.getCategory("Nd").complement();
                case 'i':
                case 'I':
                    // XML name characters plus ':', built on first use by a full scan.
                    nameStartChars ??= CharacterClass.fromPredicate(ch => ch == ':' || NameChecker.isNCNameStartChar(ch));
                    return c == 'i' ? nameStartChars : nameStartChars.complement();
                case 'c':
                case 'C':
                    nameChars ??= CharacterClass.fromPredicate(ch => ch == ':' || NameChecker.isNCNameChar(ch));
                    return c == 'c' ? nameChars : nameChars.complement();
                case 'w':
                case 'W':
                    // \w is everything outside the punctuation, separator and other categories.
                    wordChars ??= Categories.getCategory("P").union(Categories.getCategory("Z")).union(Categories.getCategory("C")).complement();
                    return c == 'w' ? wordChars : wordChars.complement();
                case 'p':
                case 'P':
                    {
                        CharacterClass cc = parseProperty();
                        return c == 'p' ? cc : cc.complement();
                    }
                default:
                    error("Invalid escape '\\" + char.ConvertFromUtf32(c) + "'");
                    break;
            }
            // Reached only by single-character escapes; the default case never gets here because
            // error throws.
            return CharacterClass.of(single);
        }

        private CharacterClass parseProperty()
        {
            if (peek() != '{')
            {
                error("Expected '{' after \\p or \\P");
            }
            int start = ++pos;
            while (pos < cp.Length && cp[pos] != '}')
            {
                pos++;
            }
            if (pos >= cp.Length)
            {
                error("Missing '}' after \\p{ or \\P{");
            }
            StringBuilder name = new StringBuilder();
            for (int i = start; i < pos; i++)
            {
                name.Append(char.ConvertFromUtf32(cp[i]));
            }
            pos++;
            string n = name.ToString();
            // "Is" followed by at least one character names a block, so "\p{IsBasicLatin}" looks
            // up "BasicLatin". A bare "Is" is looked up as a category.
            if (n.StartsWith("Is") && n.Length > 2)
            {
                foreach (char ch in n)
                {
                    if (!char.IsAsciiLetterOrDigit(ch) && ch != '-')
                    {
                        error("Invalid block name '" + n + "'");
                    }
                }
                CharacterClass block = UnicodeBlocks.getBlock(n.Substring(2));
                if (block == null)
                {
                    if (!xsd11)
                    {
                        error("Unknown Unicode block '" + n + "'");
                    }
                    // XSD 1.1 accepts an unknown block name, which matches any character.
                    warnings?.Add("Unknown Unicode block name '" + n + "' in regular expression: it matches any character");
                    // Because \P complements this, an unknown block under \P matches nothing.
                    return CharacterClass.ALL;
                }
                return block;
            }
            CharacterClass category = Categories.getCategory(n);
            if (category == null)
            {
                error("Unknown character category '" + n + "'");
            }
            return category;
        }

        private CharacterClass parseCharClassExpr()
        {
            pos++;
            CharacterClass cc = parseCharGroup();
            if (peek() != ']')
            {
                error("Missing ']'");
            }
            pos++;
            return cc;
        }

        // A '-' is a literal at the start or end of a group; elsewhere it forms a range or, before '[',
        // a subtraction, which must end the group.
        private CharacterClass parseCharGroup()
        {
            // Negation applies before subtraction: [^a-z-[0-9]] is everything outside a-z, minus
            // the digits.
            bool negated = peek() == '^';
            if (negated)
            {
                pos++;
            }
            CharacterClass set = CharacterClass.EMPTY;
            CharacterClass subtracted = null;
            bool first = true;
            while (true)
            {
                int c = peek();
                if (c < 0)
                {
                    error("Missing ']'");
                }
                if (c == ']')
                {
                    // "[]" and "[^]" fail here. ']' has no literal meaning as the first member.
                    if (first)
                    {
                        error("Empty character class");
                    }
                    break;
                }
                // A '-' before '[' always means subtraction, wherever it stands.
                if (c == '-' && peek(1) == '[')
                {
                    if (first)
                    {
                        error("Character class subtraction with nothing to subtract from");
                    }
                    pos++;
                    subtracted = parseCharClassExpr();
                    if (peek() != ']')
                    {
                        error("A character class subtraction must come last in its group");
                    }
                    break;
                }
                if (c == '[')
                {
                    error("Unescaped '[' within a character class");
                }
                CharacterClass part = null;
                int start = c;
                if (c == '\\')
                {
                    pos++;
                    // A single-character escape such as \} yields its character and can bound a
                    // range. A class escape such as \d becomes the part itself.
                    part = parseEscape(out start);
                    if (start >= 0)
                    {
                        part = null;
                    }
                }
                else
                {
                    // So "[-a]" and "[a-]" hold a literal '-', while "[a-c-e]" is rejected.
                    if (c == '-' && !first && peek(1) != ']')
                    {
                        error("Unescaped '-' within a character class");
                    }
                    pos++;
                }
                // A '-' before ']' or '[', or at the end, does not start a range.
                bool range = peek() == '-' && peek(1) != ']' && peek(1) != '[' && peek(1) >= 0;
                if (part != null)
                {
                    if (range)
                    {
                        error("A character class escape cannot start a range");
                    }
                }
                else if (range)
                {
                    pos++;
                    int end = peek();
                    if (end == '\\')
                    {
                        pos++;
                        parseEscape(out end);
                        if (end < 0)
                        {
                            error("A character class escape cannot end a range");
                        }
                    }
                    else if (end == '[' || end == '-')
                    {
                        error("Invalid end of range");
                    }
                    else
                    {
                        pos++;
                    }
                    // Equal ends are allowed, as in [a-a].
                    if (end < start)
                    {
                        error("Invalid range: the end is before the start");
                    }
                    part = CharacterClass.range(start, end);
                }
                else
                {
                    part = CharacterClass.of(start);
                }
                set = set.union(part);
                first = false;
            }
            if (negated)
            {
                set = set.complement();
            }
            return subtracted == null ? set : set.subtract(subtracted);
        }
    }
}
