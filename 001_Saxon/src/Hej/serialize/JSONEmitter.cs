namespace Saxon.Hej.serialize
{
    using System.Collections.Generic;
    using Saxon.Ejava.util;
    using Saxon.Hej.@event;
    using Saxon.Hej.serialize.charcode;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// Writes JSON text to a UnicodeWriter from calls that open and close maps and arrays and
    /// write keys and atomic values, following the json output method's rules for escaping
    /// strings (escape-solidus, encoding) and indentation.
    /// </summary>
    public class JSONEmitter
    {
        /// <summary>The value standing for JSON null in maps made from XML or JSON: the empty sequence.</summary>
        public static readonly om.GroundedValue JSON_NULL = EmptySequence.INSTANCE;

        private readonly UnicodeWriter writer;
        private readonly bool indenting;
        private readonly bool escapeSolidus;
        private readonly CharacterSet characterSet;
        private readonly List<bool> oneLineStack = new List<bool>();
        private bool first = true;
        private bool afterKey;

        public JSONEmitter(PipelineConfiguration pipe, UnicodeWriter writer, Properties outputProperties)
        {
            this.writer = writer;
            // Indentation is on only for exactly "yes" after trimming. escape-solidus is on unless
            // it is "no", and the encoding defaults to UTF-8.
            indenting = "yes".Equals(Whitespace.trim(outputProperties.getProperty(SaxonOutputKeys.INDENT)));
            escapeSolidus = !"no".Equals(Whitespace.trim(outputProperties.getProperty("escape-solidus")));
            characterSet = CharacterSet.forEncoding(outputProperties.getProperty(SaxonOutputKeys.ENCODING) ?? "UTF-8");
        }

        /// <summary>
        /// With nothing open, output counts as one line, so a top-level value gets no line break.
        /// </summary>
        private bool oneLine() => oneLineStack.Count == 0 || oneLineStack[oneLineStack.Count - 1];

        /// <summary>Writes what comes before a new member: a comma unless first, and a line break if indenting.</summary>
        private void separate()
        {
            // A value right after its key takes no comma or line break.
            if (afterKey)
            {
                afterKey = false;
                return;
            }
            if (!first)
            {
                writer.writeCodePoint(',');
            }
            first = false;
            if (indenting && !oneLine())
            {
                newLine(oneLineStack.Count);
            }
        }

        private void newLine(int depth)
        {
            writer.writeCodePoint('\n');
            writer.write(new string(' ', depth * 2));
        }

        public void writeKey(UnicodeString key)
        {
            separate();
            writeString(key);
            writer.write(indenting ? " : " : ":");
            // This makes the following value's separate() write nothing.
            afterKey = true;
        }

        public void writeAtomicValue(AtomicValue value)
        {
            separate();
            if (value is NumericValue num)
            {
                string s = num.getStringValue();
                // The suffix test covers both INF and -INF.
                if (num.isNaN() || s.EndsWith("INF"))
                {
                    throw new XPathException("Cannot serialize NaN or infinity as a JSON number", "SERE0020");
                }
                writer.write(s);
            }
            else if (value is BooleanValue b)
            {
                writer.write(b.getBooleanValue() ? "true" : "false");
            }
            else
            {
                writeString(value.getUnicodeStringValue());
            }
        }

        public void writeNull()
        {
            separate();
            writer.write("null");
        }

        public void startArray(bool oneLine) => open('[', oneLine);

        public void endArray() => close(']');

        public void startMap(bool oneLine) => open('{', oneLine);

        public void endMap() => close('}');

        private void open(char bracket, bool oneLine)
        {
            separate();
            writer.writeCodePoint(bracket);
            oneLineStack.Add(oneLine);
            // The first member of the new container gets no comma.
            first = true;
        }

        private void close(char bracket)
        {
            bool wasOneLine = oneLine();
            oneLineStack.RemoveAt(oneLineStack.Count - 1);
            // A line break comes before the bracket only if the container had members, so an empty
            // one stays [] or {}. The depth is taken after the pop, so the bracket lines up with
            // its opener.
            if (indenting && !wasOneLine && !first)
            {
                newLine(oneLineStack.Count);
            }
            writer.writeCodePoint(bracket);
            // This makes the container's next sibling take a comma.
            first = false;
        }

        private void writeString(UnicodeString s)
        {
            writer.writeCodePoint('"');
            for (long i = 0; i < s.length(); i++)
            {
                int c = s.codePointAt(i);
                switch (c)
                {
                    case '"':
                        writer.write("\\\"");
                        break;
                    case '\\':
                        writer.write("\\\\");
                        break;
                    case '/':
                        writer.write(escapeSolidus ? "\\/" : "/");
                        break;
                    case '\b':
                        writer.write("\\b");
                        break;
                    case '\f':
                        writer.write("\\f");
                        break;
                    case '\n':
                        writer.write("\\n");
                        break;
                    case '\r':
                        writer.write("\\r");
                        break;
                    case '\t':
                        writer.write("\\t");
                        break;
                    default:
                        if (c < 0x20 || (c >= 0x7F && c <= 0x9F) || !characterSet.inCharset(c))
                        {
                            foreach (char u in char.ConvertFromUtf32(c))
                            {
                                writer.write("\\u" + ((int)u).ToString("X4"));
                            }
                        }
                        else
                        {
                            writer.writeCodePoint(c);
                        }
                        break;
                }
            }
            writer.writeCodePoint('"');
        }

        public void close()
        {
            writer.close();
        }
    }
}
