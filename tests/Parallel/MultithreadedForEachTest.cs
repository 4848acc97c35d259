using System.Linq;
using System.Threading;
using Saxon.Eej.ee.parallel;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Tests.Licence;
using Xunit;

namespace Saxon.Tests.Parallel
{
    public class MultithreadedForEachTest
    {
        [Fact]
        public void ItemsMappedInParallelKeepTheirOrderAndFocus()
        {
            XPathExpression exp = new XPathEvaluator(new Configuration()).createExpression("(10 to 14) ! (. * 10 + position() + last())");
            ForEach f = (ForEach)exp.getInternalExpression();
            MultithreadedForEach mt = new MultithreadedForEach(f.getSelect(), f.getAction(), false, new StringLiteral("3"));
            Assert.True(mt.isMultiThreaded(null));
            SequenceIterator iter = mt.iterate(exp.createDynamicContext().getXPathContextObject());
            string result = string.Join(" ", Enumerable.Range(0, 6).Select(_ => iter.next()?.getStringValue()));
            Assert.Equal("106 117 128 139 150 ", result);
        }

        private sealed class OddOnly : ItemMappingFunction
        {
            public Item mapItem(Item item) => ((IntegerValue)item).longValue() % 2 == 1 ? item : null;
        }

        [Fact]
        public void ItemsDroppedByAParallelMappingDoNotEndTheSequence()
        {
            XPathExpression exp = new XPathEvaluator(new Configuration()).createExpression("1 to 6");
            var iter = new Saxon.Impl.Parallel.MultithreadedItemMappingIterator(exp.iterate(exp.createDynamicContext()), new OddOnly(), null);
            Assert.Equal("1 3 5 ", string.Join(" ", Enumerable.Range(0, 4).Select(_ => iter.next()?.getStringValue())));
        }

        /// <summary>Q{urn:meet}meet($x): $x once another thread has called it too, or 'alone' after five seconds.</summary>
        private sealed class Meet : ExtensionFunctionDefinition
        {
            private readonly Barrier barrier = new Barrier(2);

            public override StructuredQName getFunctionQName() => new StructuredQName("", NamespaceUri.of("urn:meet"), "meet");

            public override SequenceType[] getArgumentTypes() => new[] { SequenceType.SINGLE_ITEM };

            public override SequenceType getResultType(SequenceType[] suppliedArgumentTypes) => SequenceType.SINGLE_ITEM;

            public override ExtensionFunctionCall makeCallExpression() => new Call(barrier);

            private sealed class Call(Barrier barrier) : ExtensionFunctionCall
            {
                public override Sequence call(XPathContext context, Sequence[] arguments) =>
                    barrier.SignalAndWait(5000) ? arguments[0].head() : new StringValue("alone");
            }
        }

        [Fact]
        public void ForEachWithThreadsWritingToTheResultUsesTheThreads()
        {
            Behind.Config.getIntegratedFunctionLibrary().registerFunction(new Meet());
            Assert.Equal("<i>1</i><i>2</i><i>3</i><i>4</i>", Behind.Run(Behind.Compile(
                "<xsl:template name='main'><xsl:for-each select='1 to 4' saxon:threads='2'><i><xsl:value-of select='Q{urn:meet}meet(.)'/></i></xsl:for-each></xsl:template>", 30)));
        }

        [Fact]
        public void ThreadsWaitForAGlobalVariableAnotherThreadIsEvaluating()
        {
            string i = string.Concat(Enumerable.Repeat("<i v=\"1688895\"/>", 8));
            Assert.Equal("<r>" + i + "</r>", Behind.Run(Behind.Compile("<xsl:variable name='g' select='string-length(string-join((1 to 300000) ! string(.)))'/>" +
                "<xsl:template name='main'><r><xsl:for-each select='1 to 8' saxon:threads='4'><i v='{$g}'/></xsl:for-each></r></xsl:template>", 30)));
            Assert.Equal("XTDE0640", Assert.Throws<XPathException>(() => Behind.Run(Behind.Compile("<xsl:variable name='c' select='$c'/><xsl:template name='main'><xsl:value-of select='$c'/></xsl:template>", 30))).getErrorCodeQName().getLocalPart());
        }
    }
}
