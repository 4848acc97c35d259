/*
 * Returns every input item whose key is the greatest, or for the function named lowest the least,
 * of all keys, in a single pass. The key comes from the optional function argument, and defaults
 * to fn:data of the item. Each key is taken from the first item the key function returns. Untyped
 * keys are converted to xs:double, and empty or NaN keys are skipped. The list of tied items is
 * kept in input order. A new larger key discards the list, and an equal key appends to it.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.tree.iter;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Evaluate = Saxon.Eej.functions.extfn.Evaluate;

namespace Saxon.Eej.functions.extfn
{
    public class HighestOrLowest : SystemFunction
    {

        /**
         * Calls the extension function, supplying a sequence value as the first argument.
         *
         * @param context   evaluation context
         * @param arguments the actual arguments supplied, which will be in accordance with the declared
         *                  arity of the function: the function accepts either one argument, or two.
         * @return the items in the input sequence whose atomized values are equal to the greatest/least value of
         * all of the atomized values in the input.
         * @throws XPathException if any error occurs in the function.
         */


        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Configuration config = context.getConfiguration();
            FunctionItem key;
            if (arguments.Length == 2) {
                key = (FunctionItem)arguments[1].head();
            } else {
                // Without a second argument, each item's key is its atomized value.
                key = config.makeSystemFunction("data", 1, 40);
            }

            // This one-element array is reused as the argument list for every call of the key
            // function.
            Sequence[] singletonFunctionArg = new Sequence[1];
            AtomicValue maxValue = null;
            IList<Item> result = new List<Item>();

            // Strings are compared with the default collation of the static context. A name the
            // configuration does not recognise is reported as FOCH0002.
            StringCollator comparer = config.getCollation(getRetainedStaticContext().getDefaultCollationName());
            if (comparer == null) {
                throw new XPathException("Unknown collation " + getRetainedStaticContext().getDefaultCollationName(), "FOCH0002");
            }
            int hostLanguage = getRetainedStaticContext().getPackageData().getHostLanguageVersion();
            AtomicComparer atomicComparer = new GenericAtomicComparer(comparer, hostLanguage, context);

            // Wrapping the comparer in a DescendingComparer reverses its sign, so the same cmp > 0
            // test below keeps the smallest key. For example, keys 3, 1, 1 give the result of the
            // two items with key 1.
            if (getFunctionName().getLocalPart().Equals("lowest")) {
                atomicComparer = new DescendingComparer(atomicComparer);
            }

            SequenceIterator iterator = arguments[0].iterate();
            Item item;
            while ((item = iterator.next()) != null) {
                singletonFunctionArg[0] = item;
                Sequence atomizedKeyValue = Saxon.Hej.functions.SystemFunction.dynamicCall(key, context, singletonFunctionArg);
                // Only the first item of the key result counts, and an empty result leaves the
                // item out entirely.
                Item atomKey = atomizedKeyValue.head();
                if (atomKey == null) {
                    continue;       // leave an empty key out of consideration
                }
                if (!(atomKey is AtomicValue)) {
                    throw new XPathException("Result of function supplied as second argument to " + getFunctionName().getDisplayName() +
                        " must be an atomic value", "XPTY0004");
                }
                AtomicValue keyValue = (AtomicValue)atomizedKeyValue.head();
                // Untyped keys compare numerically. For example, "10" and "9" become 10.0 and 9.0,
                // so "10" ranks higher than "9", unlike a string comparison.
                if (keyValue.isUntypedAtomic()) {
                    StringToDouble converter =
                            context.getConfiguration().getConversionRules().getStringToDoubleConverter();
                    try {
                        keyValue = new DoubleValue(converter.stringToNumber(keyValue.getUnicodeStringValue()));
                    } catch (Saxon.Ejava.lang.NumberFormatException e) {
                        throw new XPathException("Failed to convert key to xs:double: " + e.Message, "FORG0001")
                                .withXPathContext(context);
                    }
                }
                if (keyValue.isNaN()) {
                    continue;       // leave a NaN out of consideration
                }
                if (!keyValue.getPrimitiveType().isOrdered(false)) {
                    throw new XPathException("Type " + keyValue.getPrimitiveType()?.ToString() + " is not an ordered type")
                        .withErrorCode("FORG0006").asTypeError().withXPathContext(context);
                }
                // The first key that survives the checks starts both the running extreme and the
                // result list.
                if (maxValue == null) {
                    result.Add(item);
                    maxValue = keyValue;
                } else {
                    int cmp;
                    try {
                        cmp = atomicComparer.compareAtomicValues(keyValue, maxValue);
                    } catch (InvalidCastException) {
                        throw new XPathException("Keys computed for " + getFunctionName().getDisplayName() +
                            " are not comparable", "FORG0006");
                    }
                    if (cmp > 0) {
                        result.Clear();
                        result.Add(item);
                        maxValue = keyValue;
                    } else if (cmp == 0) {
                        result.Add(item);
                    }
                }
            }

            // If the input is empty, or every key was empty or NaN, the result is an empty
            // sequence.
            return new SequenceExtent.Of<Item>(result);
        }

    }
}
