using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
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
            Assert.Same(BooleanValue.TRUE, not.evaluateItem(new Controller(config).newXPathContext()));
            SystemFunction baseUri = SystemFunction.makeFunction("static-base-uri", rsc, 0);
            Assert.Same(rsc, baseUri.getRetainedStaticContext());
            Assert.Equal("fn:concat#5", SystemFunction.makeFunction("concat", rsc, 5).getDescription());
            Assert.Null(SystemFunction.makeFunction("no-such-function", rsc, 1));
            Assert.Null(config.makeSystemFunction("upper-case", 2));
        }
    }
}
