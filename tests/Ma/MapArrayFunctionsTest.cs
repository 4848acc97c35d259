using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Xunit;
using static Saxon.Tests.Functions.HigherOrderFunctionsTest;

namespace Saxon.Tests.Ma
{
    public class MapArrayFunctionsTest
    {
        private static Sequence M(string name, params Sequence[] args) => Call(MapFunctionSet.getInstance(31), name, args);

        private static Sequence A(string name, params Sequence[] args) => Call(ArrayFunctionSet.getInstance(31), name, args);

        private static ArrayItem Arr(params object[] members)
        {
            GroundedValue[] m = new GroundedValue[members.Length];
            for (int i = 0; i < members.Length; i++)
            {
                m[i] = members[i] as GroundedValue ?? Seq(members[i]).materialize();
            }
            return SimpleArrayItem.of(m);
        }

        [Fact]
        public void MapFunctionsBuildQueryAndMergeMaps()
        {
            Sequence ab = M("merge", Seq(M("entry", Seq("a"), Seq(1L)), M("entry", Seq("b"), Seq(2L, 3L))));
            Sequence a9 = M("entry", Seq("a"), Seq(9L));
            Assert.Equal("2", Text(M("size", ab)));
            Assert.Equal("2,3", Text(M("get", ab, Seq("b"))));
            Assert.Equal("true,false", Text(M("contains", ab, Seq("a"))) + "," + Text(M("contains", ab, Seq("c"))));
            Assert.Equal("1", Text(M("get", M("merge", Seq(ab, a9)), Seq("a"))));
            Assert.Equal("9", Text(M("get", M("merge", Seq(ab, a9), M("entry", Seq("duplicates"), Seq("use-last"))), Seq("a"))));
            Assert.Equal("1,9", Text(M("get", M("merge", Seq(ab, a9), M("entry", Seq("duplicates"), Seq("combine"))), Seq("a"))));
            Assert.Equal("FOJS0003", Code(() => M("merge", Seq(ab, a9), M("entry", Seq("duplicates"), Seq("reject")))));
            Assert.Equal("FOJS0005", Code(() => M("merge", Seq(ab, a9), M("entry", Seq("duplicates"), Seq("first")))));
            Assert.Equal("XPTY0004", Code(() => M("merge", Seq(ab, a9), M("entry", Seq("duplicates"), Seq(1L)))));
            // Keys are the same under op:same-key: 1 and 1.0e0 are one key.
            Sequence put = M("put", M("put", ab, Seq(1L), Seq("x")), Seq(1.0), Seq("y"));
            Assert.Equal("3,y", Text(M("size", put)) + "," + Text(M("get", put, Seq(1L))));
            Assert.Equal("b", Text(M("keys", M("remove", ab, Seq("a", "zz")))));
            Assert.Equal("a=1;b=2 3;", Text(M("for-each", ab, Fn(2, a => Seq(Text(a[0]) + "=" + Text(a[1]).Replace(',', ' ') + ";")))).Replace(",", ""));
            Sequence nested = Seq(M("entry", Seq("a"), Arr(M("entry", Seq("a"), Seq(2L)), 5L)), Seq(3L));
            Assert.Equal("[[map{a:2},5],2]", Text(M("find", nested, Seq("a"))));
        }

        [Fact]
        public void ArrayFunctionsCheckPositionsAndKeepMembersWhole()
        {
            ArrayItem arr = Arr("a", Seq("b", "c"), "d");
            Assert.Equal("3", Text(A("size", arr)));
            Assert.Equal("b,c", Text(A("get", arr, Seq(2L))));
            Assert.Equal("[a,x,d]", Text(A("put", arr, Seq(2L), Seq("x"))));
            Assert.Equal("[a,(b,c),d,()]", Text(A("append", arr, Seq())));
            Assert.Equal("[(b,c),d]", Text(A("subarray", arr, Seq(2L))));
            Assert.Equal("[]", Text(A("subarray", arr, Seq(4L), Seq(0L))));
            Assert.Equal("[d]", Text(A("remove", arr, Seq(1L, 2L))));
            Assert.Equal("[a,(b,c),d,z]", Text(A("insert-before", arr, Seq(4L), Seq("z"))));
            Assert.Equal("a", Text(A("head", arr)));
            Assert.Equal("[d,(b,c),a]", Text(A("reverse", arr)));
            Assert.Equal("[a,(b,c),d,a,(b,c),d]", Text(A("join", Seq(arr, arr))));
            Assert.Equal("a,b,c,d,e", Text(A("flatten", Seq(arr, Arr(Arr("e"))))));
            foreach (System.Action bad in new System.Action[] {
                () => A("get", arr, Seq(0L)), () => A("get", arr, Seq(4L)), () => A("put", arr, Seq(4L), Seq()),
                () => A("subarray", arr, Seq(5L)), () => A("subarray", arr, Seq(2L), Seq(3L)), () => A("remove", arr, Seq(4L)),
                () => A("insert-before", arr, Seq(5L), Seq()), () => A("head", SimpleArrayItem.EMPTY_ARRAY), () => A("tail", SimpleArrayItem.EMPTY_ARRAY) })
            {
                Assert.Equal("FOAY0001", Code(bad));
            }
            Assert.Equal("FOAY0002", Code(() => A("subarray", arr, Seq(1L), Seq(-1L))));
        }

        [Fact]
        public void ArrayHigherOrderFunctionsPassWholeMembers()
        {
            ArrayItem arr = Arr("a", Seq("b", "c"), "d");
            Assert.Equal("[1,2,1]", Text(A("for-each", arr, Fn(1, a => Seq((long)a[0].materialize().getLength())))));
            Assert.Equal("[(b,c)]", Text(A("filter", arr, Fn(1, a => BooleanValue.get(a[0].materialize().getLength() > 1)))));
            Assert.Equal("z|a|b c|d", Text(A("fold-left", arr, Seq("z"), Fn(2, a => Seq(Text(a[0]) + "|" + Text(a[1]).Replace(',', ' '))))));
            Assert.Equal("a|b c|d|z", Text(A("fold-right", arr, Seq("z"), Fn(2, a => Seq(Text(a[0]).Replace(',', ' ') + "|" + Text(a[1]))))));
            Assert.Equal("[a1,b c2]", Text(A("for-each-pair", arr, Arr(1L, 2L), Fn(2, a => Seq(Text(a[0]).Replace(',', ' ') + Text(a[1]))))));
            Assert.Equal("[a,(b,c),d]", Text(A("sort", Arr("d", Seq("b", "c"), "a"))));
            Assert.Equal("[d,a,(b,c)]", Text(A("sort", Arr(Seq("b", "c"), "d", "a"), Seq(), Fn(1, a => Seq((long)a[0].materialize().getLength())))));
            Assert.Equal("XPTY0004", Code(() => A("for-each", arr, Fn(2, a => a[0]))));
        }
    }
}
