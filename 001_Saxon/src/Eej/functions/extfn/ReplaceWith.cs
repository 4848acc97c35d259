/*
 * Implements a regex replace in which each match is replaced by the string returned from a
 * supplied function. The input, regex, function and optional flags are read from the argument
 * array. The compiled regex drives the replacement and calls back into the function once per match
 * with the matched text.
 */
using System;
using Saxon.Ejava.lang;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    public class ReplaceWith : RegexFunction {

        protected internal override bool allowRegexMatchingEmptyString() {
            return true;
        }

        public override StringValue call(XPathContext context, Sequence[] arguments) {

            StringValue inValue = (StringValue) arguments[0].head();
            if (inValue == null) {
                inValue = StringValue.EMPTY_STRING;
            }
            // Without flags, a fourth slot holding an empty string is added so the regex can
            // always be built from positions 1 and 3.
            if (arguments.Length == 3) {
                Sequence[] full = new Sequence[4];
                Saxon.Ejava.lang.System.arraycopy(arguments, 0, full, 0, 3);
                full[3] = StringValue.EMPTY_STRING;
                arguments = full;
            }
            FunctionItem fn = (FunctionItem) arguments[2].head();

            Func<UnicodeString, UnicodeString[], UnicodeString> withFunction = (in1, groups) => {
                try {
                    return fn.call(context, new Sequence[]{new StringValue(in1)}).head().getUnicodeStringValue();
                } catch (XPathException e) {
                    throw new AssertionError(e);
                }
            };

            return new StringValue(
                getRegularExpression(arguments, 1, 3).replaceWith(inValue.getUnicodeStringValue(), withFunction)
            );
        }
    }
}
