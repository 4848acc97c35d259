/*
 * Turns any string into an NCName by copying the characters that are legal at their position. An
 * underscore becomes two underscores, and every other character becomes an underscore, a hex form
 * of its code point, and another underscore. The first code point is tested against the stricter
 * start-character rule, and later ones against the name-character rule.
 */
using Saxon.Impl.Helpers;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    /// <summary>
    /// Implement the saxon:EscapeNCName() function
    /// </summary>
    public class EscapeNCName: SystemFunction {

        public override StringValue call(XPathContext context, Sequence[] arguments) {
            UnicodeString input = arguments[0].head().getUnicodeStringValue();
            // An empty input cannot be an NCName, so a single underscore stands in for it.
            if (input.isEmpty()) {
                return new StringValue("_", BuiltInAtomicType.NCNAME);
            }
            // The estimated length only sizes the builder, and the builder may grow past it.
            TwineBuilder tb = TwineBuilder.make((int)input.estimatedLength());
            var cpIter = input.codePoints();
            // A leading digit or hyphen fails the start-character test and is escaped. For
            // example, a leading 1 (code point 49) becomes an underscore, the hex digits of 49,
            // and another underscore.
            if (cpIter.hasNext()) {
                int cp = cpIter.next();
                if (NameChecker.isNCNameStartChar(cp)) {
                    // Doubling literal underscores keeps them distinct from the single underscores
                    // that wrap an escape.
                    if (cp == '_') {
                        tb = tb.append('_').append('_');
                    } else {
                        tb = tb.append(cp);
                    }
                } else {
                    tb = escape(cp, tb);
                }
            }
            // for the remaining characters, we allow digits, hyphens, and "NameChar" characters
            while (cpIter.hasNext()) {
                int cp2 = cpIter.next();
                if (NameChecker.isNCNameChar(cp2)) {
                    if (cp2 == '_') {
                        tb = tb.append('_').append('_');
                    } else {
                        tb = tb.append(cp2);
                    }
                } else {
                    tb = escape(cp2, tb);
                }
            }
            // The result is typed as an NCName because every path above yields only legal name
            // characters.
            return new StringValue(tb.toUnicodeString(), BuiltInAtomicType.NCNAME);
        }

        private TwineBuilder escape(int codepoint, TwineBuilder tb) {
            return tb.append('_').append(Utils.intToHexString(codepoint)).append('_');
        }
    }

}
