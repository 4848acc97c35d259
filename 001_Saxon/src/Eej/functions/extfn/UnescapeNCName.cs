/*
 * Decodes an NCName in which characters were escaped as an underscore, a hexadecimal code point
 * and another underscore. The input is first validated as an NCName and then scanned code point by
 * code point. The result is typed as NCName when it is still a valid one.
 */
using System;
using Saxon.Ejava.lang;
using Saxon.Impl.Helpers;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.serialize.charcode;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;

namespace Saxon.Eej.functions.extfn
{
    public class UnescapeNCName : SystemFunction {

        public override StringValue call(XPathContext context, Sequence[] arguments) {

            StringValue inValue = (StringValue) arguments[0].head();
            UnicodeString inStr = inValue.getUnicodeStringValue();

            TypeHierarchy th = context.getConfiguration().getTypeHierarchy();
            // Input already typed as NCName passes without a lexical check; anything else must
            // pass the NCName test.
            if ((!BuiltInAtomicType.NCNAME.matches(inValue)) && (!NameChecker.isValidNCName(inStr.codePoints()))) {
                throw new XPathException(
                        "Input to saxon:unescape-NCName must be a valid NCName: supplied value is '" + inStr + "'", "FORG0001");
            }
            // A lone underscore decodes to the empty string.
            if (inStr.length() == 1 && inStr.codePointAt(0) == '_') {
                return new StringValue("");
            }
            TwineBuilder output = TwineBuilder.make((int)inStr.estimatedLength());
            IntIterator iter = inStr.codePoints();
            while (iter.hasNext()) {
                int c = iter.next();
                // Digits are collected until the closing underscore: two adjacent underscores give
                // a literal underscore, and e.g. a_20_b decodes to a space between a and b.
                if (c == '_') {
                    StringBuilder sb = new StringBuilder(6);
                    while (iter.hasNext()) {
                        int c2 = iter.next();
                        if (c2 == '_') {
                            if (sb.length() == 0) {
                                output = output.append('_');
                                break;
                            }
                            int codepoint = Utils.ParseInt(sb.ToString(), 16);
                            // A decoded value that is not an allowed XML 1.1 character raises
                            // FORG0001.
                            if (!XMLCharacterData.isValid11(codepoint)) {
                                throw new XPathException("Invalid escaped XML character: " + sb, "FORG0001");
                            }
                            output = output.append(codepoint);
                            break;
                        } else {
                            // Only ASCII hexadecimal digits may appear between the underscores;
                            // any other character raises an error.
                            if (c2 < 128 && "0123456789abcdefABCDEF".IndexOf((char) c2) >= 0) {
                                sb.append((char) c2);
                            } else {
                                throw new XPathException(
                                        "Invalid character '" + Utils.intToHexString(c2) + " in escaped NCName");
                            }
                        }
                    }
                } else {
                    output = output.append(c);
                }
            }
            // The result is typed as NCName only when the decoded value is a valid NCName.
            UnicodeString result = output.toUnicodeString();
            if (NameChecker.isValidNCName(result.codePoints())) {
                return new StringValue(result, BuiltInAtomicType.NCNAME);
            }
            return new StringValue(result);
        }

        /// <summary>
        /// Writes the escaped form that call decodes, e.g. code point 32 becomes _20_.
        /// </summary>
        private void escape(int codepoint, UnicodeBuilder sb) {
            sb.append('_');
            sb.append(Utils.intToHexString(codepoint));
            sb.append('_');
        }
    }
}
