using System.Collections.Generic;
using Saxon.Eej.functions.qt4;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;

namespace Tests.Functions
{
    public class DuplicateValuesTest
    {
        private const string CaseBlind = "http://saxon.sf.net/collation?lang=en;ignore-case=yes";
        private static readonly XPathContext Context = new Controller(new Configuration()).newXPathContext();

        private class TestSet : BuiltInFunctionSet
        {
            public TestSet()
            {
                register("duplicate-values", 1, e => e
                    .populate(() => new DuplicateValues(), BuiltInAtomicType.ANY_ATOMIC, STAR, 0)
                    .arg(0, BuiltInAtomicType.ANY_ATOMIC, STAR, EMPTY));
                register("duplicate-values", 2, e => e
                    .populate(() => new CollatingFunctionFree(), BuiltInAtomicType.ANY_ATOMIC, STAR, 0)
                    .arg(0, BuiltInAtomicType.ANY_ATOMIC, STAR, EMPTY)
                    .arg(1, BuiltInAtomicType.STRING, OPT, null));
                register("all-different", 1, e => e
                    .populate(() => new AllDifferent(), BuiltInAtomicType.BOOLEAN, ONE, 0)
                    .arg(0, BuiltInAtomicType.ANY_ATOMIC, STAR, EMPTY));
                register("all-different", 2, e => e
                    .populate(() => new CollatingFunctionFree(), BuiltInAtomicType.BOOLEAN, ONE, 0)
                    .arg(0, BuiltInAtomicType.ANY_ATOMIC, STAR, EMPTY)
                    .arg(1, BuiltInAtomicType.STRING, OPT, null));
            }
        }

        private static Sequence Seq(params object[] values)
        {
            List<Item> items = new List<Item>();
            foreach (object v in values)
            {
                items.Add(v is long l ? Int64Value.makeIntegerValue(l) : v is double d ? new DoubleValue(d) : new StringValue((string)v));
            }
            return SequenceExtent.makeSequenceExtent(items);
        }

        private static string Call(string name, params Sequence[] args)
        {
            SystemFunction f = new TestSet().makeFunction(name, args.Length);
            List<string> parts = new List<string>();
            SequenceIterator iter = f.call(Context, args).iterate();
            Item item;
            while ((item = iter.next()) != null)
            {
                parts.Add(item.getStringValue());
            }
            return string.Join(",", parts);
        }

        [Fact]
        public void DuplicatesAreReportedOnceInOrderOfSecondOccurrence()
        {
            Assert.Equal("2,1,NaN", Call("duplicate-values", Seq(1L, 2L, 2.0, "1", 2L, double.NaN, 1.0, double.NaN, 1L, double.NaN)));
            Assert.Equal("", Call("duplicate-values", Seq("a", "A", "b")));
            Assert.Equal("A,B", Call("duplicate-values", Seq("a", "A", "b", "B", "a"), Seq(CaseBlind)));
            Assert.Equal("", Call("duplicate-values", Seq("a", "A"), EmptySequence.getInstance()));

            Assert.Equal("true", Call("all-different", Seq("a", "A", 1L, "1")));
            Assert.Equal("false", Call("all-different", Seq(1L, 2L, 1.0)));
            Assert.Equal("false", Call("all-different", Seq("a", "A"), Seq(CaseBlind)));

            XPathException e = Assert.Throws<XPathException>(() => Call("all-different", Seq("a"), Seq("http://example.com/no-such-collation")));
            Assert.Equal("FOCH0002", e.getErrorCodeQName().getLocalPart());
        }
    }
}
