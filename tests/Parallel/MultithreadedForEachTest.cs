using System.Linq;
using Saxon.Eej.ee.parallel;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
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
    }
}
