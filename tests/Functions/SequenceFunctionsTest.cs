using System.Collections.Generic;
using Saxon.Eej.functions.qt4;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Xunit;

namespace Tests.Functions
{
    public class SequenceFunctionsTest
    {
        private static readonly XPathContext Context = new Controller(new Configuration()).newXPathContext();

        private static Sequence Seq(params object[] values)
        {
            List<Item> items = new List<Item>();
            foreach (object v in values)
            {
                // long becomes xs:integer and double becomes xs:double. Anything else is cast to
                // string and throws if it is not one.
                items.Add(v is long l ? Int64Value.makeIntegerValue(l) : v is double d ? new DoubleValue(d) : new StringValue((string)v));
            }
            return SequenceExtent.makeSequenceExtent(items);
        }

        private static string Call(SystemFunction f, params Sequence[] args)
        {
            // The arity is set from the argument count before each call.
            f.setArity(args.Length);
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
        public void SequenceFunctionsFollowXPathRules()
        {
            Sequence abc = Seq("a", "b", "c", "d", "e");
            // Positions p with round(1.5)=2 ≤ p < 2+round(2.5)=5 give b,c,d.
            Assert.Equal("b,c,d", Call(new Subsequence_3(), abc, new DoubleValue(1.5), new DoubleValue(2.5)));
            // Start 0 with length 3 covers positions 0..2, so only a and b.
            Assert.Equal("a,b", Call(new Subsequence_3(), abc, Seq(0L), Seq(3L)));
            // -INF + INF is NaN, so no position qualifies.
            Assert.Equal("", Call(new Subsequence_3(), abc, new DoubleValue(double.NegativeInfinity), new DoubleValue(double.PositiveInfinity)));
            Assert.Equal("", Call(new Subsequence_2(), abc, DoubleValue.NaN));
            Assert.Equal("d,e", Call(new Subsequence_2(), abc, Seq(4L)));
            Assert.Equal("c,d", Call(new ItemsAt(), abc, new IntegerRange(3, 1, 4)));

            // A position ≤ 0 inserts at the front. A position past the end appends.
            Assert.Equal("x,a,b", Call(new InsertBefore(), Seq("a", "b"), Seq(0L), Seq("x")));
            Assert.Equal("a,x,y,b", Call(new InsertBefore(), Seq("a", "b"), Seq(2L), Seq("x", "y")));
            Assert.Equal("a,b,x", Call(new InsertBefore(), Seq("a", "b"), Seq(9L), Seq("x")));

            // Out-of-range positions such as 9 are ignored.
            Assert.Equal("a,c,e", Call(new Remove(), abc, Seq(2L, 4L, 9L)));
            Assert.Equal("e,d,c,b,a", Call(new Reverse(), abc));

            Sequence mixed = Seq("1", 1L, 1.0, double.NaN, 2L, 1L);
            // The string "1" is not equal to 1, but 1.0 is, giving positions 2, 3 and 6.
            Assert.Equal("2,3,6", Call(new IndexOf(), mixed, Seq(1L)));
            // NaN never equals NaN here.
            Assert.Equal("", Call(new IndexOf(), mixed, new DoubleValue(double.NaN)));
            // Here NaN counts as equal to itself and is kept once. 1.0 is dropped as a duplicate
            // of 1, while the string "1" stays separate.
            Assert.Equal("1,1,NaN,2", Call(new DistinctValues(), Seq("1", 1L, 1.0, double.NaN, double.NaN, 2L, "1")));

            Assert.Equal("5", Call(new Count(), abc));
            Assert.Equal("true", Call(new Empty(), EmptySequence.getInstance()));
            Assert.Equal("false", Call(new Exists(), EmptySequence.getInstance()));
        }
    }
}
