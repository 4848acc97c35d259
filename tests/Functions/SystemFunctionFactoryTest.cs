using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Functions
{
    public class SystemFunctionFactoryTest
    {
        [Fact]
        public void BuiltInFunctionsAreMadeByNameForARetainedStaticContext()
        {
            Configuration config = new Configuration();
            IndependentContext env = new IndependentContext(config);
            env.setBaseURI("http://example.com/");
            RetainedStaticContext rsc = ((StaticContext)env).makeRetainedStaticContext();
            Expression not = SystemFunction.makeCall("not", rsc, Literal.makeLiteral(BooleanValue.FALSE));
            // not(false()) returns the shared TRUE instance.
            Assert.Same(BooleanValue.TRUE, not.evaluateItem(new Controller(config).newXPathContext()));
            // An unknown name or arity gives null rather than throwing.
            Assert.Null(SystemFunction.makeFunction("no-such-function", rsc, 1));
            Assert.Null(config.makeSystemFunction("upper-case", 2));

            XPathContext context = new Controller(config).newXPathContext();
            // Lookup is by namespace URI, local name and arity. The prefix plays no part.
            FunctionItem upper = config.getSystemFunction(new StructuredQName("", NamespaceUri.FN, "upper-case"), 1);
            Assert.Equal("AB", upper.call(context, new Sequence[] { new StringValue("ab") }).head().getStringValue());
            Assert.Equal("2", config.getSystemFunction(new StructuredQName("", NamespaceUri.of(NamespaceConstant.MATH), "sqrt"), 1)
                .call(context, new Sequence[] { new DoubleValue(4) }).head().getStringValue());
            // xs constructor functions are reached the same way as fn and math functions.
            Assert.Equal("7", config.getSystemFunction(new StructuredQName("", NamespaceUri.SCHEMA, "integer"), 1)
                .call(context, new Sequence[] { new StringValue("7") }).head().getStringValue());
            Assert.Null(config.getSystemFunction(new StructuredQName("", NamespaceUri.FN, "upper-case"), 3));
            Assert.Equal("1.5|3", XPathFn.X("math:sqrt(2.25), xs:integer('3')"));
        }
    }
}
