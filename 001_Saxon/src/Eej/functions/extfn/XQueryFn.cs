/*
 * Compiles a query string from its first argument and returns a function item wrapping the
 * compiled query. Each call of that function builds a fresh dynamic context, sets the context
 * value from its first argument when present, binds every entry of its map argument as an external
 * parameter, and returns the query's result lazily.
 */
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.ma.map;
using KeyValuePair = Saxon.Hej.ma.map.KeyValuePair;
using Saxon.Hej.om;
using Saxon.Hej.query;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    public class XQueryFn : SystemFunction
    {

        /// <summary>
        /// Make a call to the function (that is, execute the function)
        /// </summary>
        /// <param name="context">the XPath dynamic evaluation context</param>
        /// <param name="arguments">the actual arguments to be supplied</param>
        /// <returns>the result of the function call</returns>

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // Only the first item of the argument is read as the query text.
            string query = arguments[0].head().getStringValue();
            StaticQueryContext sqc = context.getConfiguration().newStaticQueryContext();
            // Compilation happens once here, so the returned function can be invoked many times
            // without recompiling.
            XQueryExpression exp = sqc.compileQuery(query);
            return new CallableFunction(new CallableDelegate.Lambda((cxt, args) =>
            {
                DynamicQueryContext dqc = new DynamicQueryContext(cxt.getConfiguration());
                GroundedValue contextItem = args[0].materialize();
                if (contextItem != null)
                {
                    dqc.setContextValue(contextItem);
                }
                // Keys are cast to QNameValue; the map type in functionType restricts keys to
                // xs:QName.
                MapItem bindings = (MapItem)args[1].head();
                foreach (KeyValuePair kv in bindings.keyValuePairs())
                {
                    QNameValue qname = (QNameValue)kv.key;
                    GroundedValue value = kv.value;
                    dqc.setParameter(qname.getStructuredQName(), value);
                }
                // Results are pulled from the query iterator only as the caller consumes them.
                return new LazySequence(exp.iterator(dqc));
            }), functionType).withDescription("saxon:xquery");
        }

        private static readonly MapType paramMap  = new MapType(BuiltInAtomicType.QNAME, SequenceType.ANY_SEQUENCE);
        /// <summary>
        /// Signature of the returned function: an optional context item, exactly one parameter map,
        /// and any sequence as result.
        /// </summary>
        public static readonly SpecificFunctionType functionType = new SpecificFunctionType(
            new SequenceType[]{SequenceType.OPTIONAL_ITEM, SequenceType.one(paramMap), SequenceType.ANY_SEQUENCE});
    }
}
