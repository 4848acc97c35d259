/*
 * Implements highest and lowest: returns every input item whose computed key is greatest (or
 * least, for lowest), keeping ties in input order. Keys come from an optional key function, data#1
 * by default, and are compared under the chosen collation. The comparer is reversed for lowest, so
 * one maximum search serves both functions.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Ejava.lang;

namespace Saxon.Eej.functions.qt4;

public class HighestOrLowest : SystemFunction
{

    public override Sequence call(XPathContext context, Sequence[] arguments)
    {
        var config = context.getConfiguration();
        var input = arguments[0];
        string collationName = null;
        if (arguments.Length >= 2)
        {
            var collationValue = (StringValue)arguments[1].head();
            if (collationValue != null)
            {
                try
                {
                    // A relative collation URI is resolved against the static base URI; a
                    // malformed URI is wrapped as an XPathException.
                    collationName = ResolveURI.makeAbsolute(
                        collationValue.getStringValue(), getStaticBaseUriString()).ToString();
                }
                catch (UriFormatException e)
                {
                    throw new XPathException(e);
                }
            }
        }
        if (collationName == null)
        {
            // Without an explicit collation the static default collation is used; an unknown name
            // fails with FOCH0002.
            collationName = getRetainedStaticContext().getDefaultCollationName();
        }
        var collator = config.getCollation(collationName);
        if (collator == null)
        {
            throw new XPathException("Unknown collation " + collationName, "FOCH0002");
        }
        AtomicComparer comp = new GenericAtomicComparer(collator, 40, context);
        if (getFunctionName().getLocalPart().Equals("lowest"))
            comp = new DescendingComparer(comp);

        FunctionItem fn = null;
        if (arguments.Length >= 3)
        {
            fn = (FunctionItem)arguments[2].head();
        }
        if (fn == null)
        {
            fn = SystemFunction.makeFunction("data", getRetainedStaticContext(), 1);
        }

        // One argument array is reused for every key call.
        Sequence[] keyArg = new Sequence[1];

        AtomicValue maximumKeyValue = null;
        IList<Item> result = new List<Item>();

        var iter = input.iterate();
        Item item;
        while ((item = iter.next()) != null)
        {
            keyArg[0] = item;
            var keyResult = dynamicCall(fn, context, keyArg);
            // Only the first item of each key result is used, and items whose key is empty are
            // skipped entirely.
            var keyItem = keyResult.head();
            if (keyItem == null)
                continue;
            if (!(keyItem is AtomicValue))
            {
                throw new XPathException(
                        "Result of function supplied as second argument to " + getFunctionName().getDisplayName()
                                + " must be an atomic value", "XPTY0004");
            }
            AtomicValue keyValue = (AtomicValue)keyResult.head();
            // Untyped keys are compared as doubles; text that does not parse as a number fails
            // with FORG0001.
            if (keyValue.isUntypedAtomic())
            {
                var xsDouble = context.getConfiguration().getConversionRules().getStringToDoubleConverter();
                try
                {
                    keyValue = new DoubleValue(xsDouble.stringToNumber(keyValue.getUnicodeStringValue()));
                }
                catch (NumberFormatException ex)
                {
                    throw new XPathException("Failed to convert key to xs:double: " + ex.Message, "FORG0001").withXPathContext(context);
                }
            }

            // NaN keys are dropped, so they can never win or tie.
            if (keyValue.isNaN())
            {
                continue;
            }

            // maximumKeyValue is the best key so far: a larger key discards the collected items
            // and an equal one appends. E.g. keys 3, 5, 5 for items x, y, z give y and z; for
            // lowest they give x.
            if (maximumKeyValue == null)
            {
                result.Add(item);
                maximumKeyValue = keyValue;
            }
            else
            {
                int cmp;
                try
                {
                    cmp = comp.compareAtomicValues(keyValue, maximumKeyValue);
                }
                catch (System.InvalidCastException)
                {
                    throw new XPathException(
                            "Keys computed for " + getFunctionName().getDisplayName()
                                    + " are not comparable", "FORG0006");
                }
                if (cmp > 0)
                {
                    result.Clear();
                    result.Add(item);
                    maximumKeyValue = keyValue;
                }
                else if (cmp == 0)
                {
                    result.Add(item);
                }
            }
        }
        return new SequenceExtent.Of<Item>(result);
    }

}
