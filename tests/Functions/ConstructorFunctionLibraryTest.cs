using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Functions
{
    public class ConstructorFunctionLibraryTest
    {
        private class Env : AbstractStaticContext
        {
            public Env(Configuration config) : base(config) { }

            public override NamespaceResolver getNamespaceResolver() => NamespaceMap.of("p", NamespaceUri.of("urn:p"));
        }

        private static readonly Configuration Config = new Configuration();
        private static readonly Env StaticEnv = new Env(Config);
        private static readonly XPathContext Context = new Controller(Config).newXPathContext();

        private static SymbolicName.F Xs(string local, int arity = 1) => new SymbolicName.F(new StructuredQName("xs", NamespaceUri.SCHEMA, local), arity);

        private static Item Construct(string type, Item arg) =>
            Config.makeStandardFunctionLibrary(31).bind(Xs(type), new Expression[] { Literal.makeLiteral((AtomicValue)arg) }, null, StaticEnv, null).evaluateItem(Context);

        [Fact]
        public void ConstructorFunctionsCastTheirArgument()
        {
            Item i = Construct("integer", new StringValue(" 12 "));
            Assert.Equal("12", i.getStringValue());
            Assert.IsType<Int64Value>(i);
            Assert.Equal("urn:p", ((QNameValue)Construct("QName", new StringValue("p:x"))).getNamespaceURI().ToString());
            Assert.Equal("2", Construct("unsignedByte", new DoubleValue(2)).getStringValue());
            XPathException bad = Assert.ThrowsAny<XPathException>(() => Construct("date", new StringValue("2020-01-32")));
            Assert.Equal("FORG0001", bad.getErrorCodeQName().getLocalPart());
            Assert.Equal("XPTY0004", Assert.ThrowsAny<XPathException>(() => Construct("date", BooleanValue.TRUE)).getErrorCodeQName().getLocalPart());

            FunctionItem boolean = Config.makeStandardFunctionLibrary(31).getFunctionItem(Xs("boolean"), StaticEnv);
            Assert.Equal("xs:boolean", boolean.getFunctionName().getDisplayName());
            Assert.Same(BooleanValue.TRUE, boolean.call(Context, new Sequence[] { new StringValue("1") }).head());
            Assert.Null(boolean.call(Context, new Sequence[] { EmptySequence.getInstance() }).head());

            List<string> reasons = new List<string>();
            ConstructorFunctionLibrary lib = new ConstructorFunctionLibrary(Config);
            Assert.Null(lib.bind(Xs("anyAtomicType"), new Expression[] { new StringLiteral("a") }, null, StaticEnv, reasons));
            Assert.Null(lib.bind(Xs("NOTATION"), new Expression[] { new StringLiteral("a") }, null, StaticEnv, reasons));
            Assert.Null(lib.getFunctionItem(Xs("string", 2), StaticEnv));
            Assert.Null(lib.getFunctionItem(new SymbolicName.F(new StructuredQName("", NamespaceUri.FN, "string"), 1), StaticEnv));
            Assert.Equal(2, reasons.Count);
        }

        [Fact]
        public void StandardLibraryAndSystemFunctionFactories()
        {
            FunctionItem upper = Config.makeStandardFunctionLibrary(31).getFunctionItem(new SymbolicName.F(new StructuredQName("fn", NamespaceUri.FN, "upper-case"), 1), StaticEnv);
            Assert.Equal("AB", upper.call(Context, new Sequence[] { new StringValue("ab") }).head().getStringValue());
            RetainedStaticContext rsc = ((StaticContext)StaticEnv).makeRetainedStaticContext();
            Expression not = SystemFunction.makeCall("not", rsc, Literal.makeLiteral(BooleanValue.FALSE));
            Assert.Same(BooleanValue.TRUE, not.evaluateItem(Context));
            Assert.Same(rsc, SystemFunction.makeFunction("concat", rsc, 5).getRetainedStaticContext());
            Assert.Null(SystemFunction.makeFunction("no-such-function", rsc, 1));
            Assert.Null(Config.makeSystemFunction("upper-case", 2));
        }
    }
}
