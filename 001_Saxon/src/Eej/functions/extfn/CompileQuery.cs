/*
 * Compiles the string value of the first argument as an XQuery query, using a new static query
 * context from the running configuration. It then wraps the compiled query in an object value so
 * it can travel as an item.
 */
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.query;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    /// <summary>
    /// Saxon extension function saxon:compile-query
    /// </summary>
    public class CompileQuery : SystemFunction
    {

        public override ObjectValue<XQueryExpression> call(XPathContext context, Sequence[] arguments) {
            string queryText = arguments[0].head().getStringValue();
            StaticQueryContext staticQueryContext = context.getConfiguration().newStaticQueryContext();
            // Static errors in the query text surface here, during the function call, not when the
            // calling query is compiled.
            XQueryExpression query = staticQueryContext.compileQuery(queryText);
            //return the query
            return new ObjectValue<XQueryExpression>(query, typeof(XQueryExpression));
        }
    }

}
