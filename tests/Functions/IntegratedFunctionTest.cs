using System.Linq;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Functions
{
    public class IntegratedFunctionTest
    {
        /// <summary>Q{urn:x}twice($s as xs:string) as xs:string: the string twice over.</summary>
        private sealed class Twice : ExtensionFunctionDefinition
        {
            public override StructuredQName getFunctionQName() => new StructuredQName("x", NamespaceUri.of("urn:x"), "twice");

            public override SequenceType[] getArgumentTypes() => new[] { SequenceType.SINGLE_STRING };

            public override SequenceType getResultType(SequenceType[] suppliedArgumentTypes) => SequenceType.SINGLE_STRING;

            public override ExtensionFunctionCall makeCallExpression() => new Call();

            private sealed class Call : ExtensionFunctionCall
            {
                /// <summary>
                /// SINGLE_STRING guarantees exactly one item, so head() never returns null here.
                /// </summary>
                public override Sequence call(XPathContext context, Sequence[] arguments) => new StringValue(arguments[0].head().getStringValue() + arguments[0].head().getStringValue());
            }
        }

        [Fact]
        public void RegisteredFunctionsAreCalledStaticallyAndAsFunctionItems()
        {
            Configuration config = new Configuration();
            // The function is registered only on this configuration. A fresh Configuration does
            // not know it and rejects the call statically.
            config.getIntegratedFunctionLibrary().registerFunction(new Twice());
            // The function is declared with one argument, so a lookup with arity 2 finds nothing.
            XPathExpression exp = new XPathEvaluator(config).createExpression("Q{urn:x}twice('ab'), Q{urn:x}twice#1('c'), exists(function-lookup(QName('urn:x', 'twice'), 2))");
            Assert.Equal("abab cc false", string.Join(" ", exp.evaluate(exp.createDynamicContext(null)).Select(i => i.getStringValue())));
            Assert.Throws<XPathException>(() => new XPathEvaluator(new Configuration()).createExpression("Q{urn:x}twice('ab')"));
        }
    }
}
