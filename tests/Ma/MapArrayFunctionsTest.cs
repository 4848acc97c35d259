using Xunit;
using static Saxon.Tests.Functions.HigherOrderFunctionsTest;

namespace Saxon.Tests.Ma
{
    public class MapArrayFunctionsTest
    {
        [Fact]
        public void MapFunctionsBuildQueryAndMergeMaps()
        {
            // map:get of b gives two items, and the missing key c gives an empty sequence, so the
            // count is 0.
            Assert.Equal("2,2,3,true,false,0", Eval("let $m := map:merge((map{'a': 1}, map:entry('b', (2, 3)))) return "
                + "(map:size($m), map:get($m, 'b'), map:contains($m, 'a'), map:contains($m, 'c'), count(map:get($m, 'c')))"));
            // By default the first duplicate wins.
            Assert.Equal("1", Eval("map:merge((map{'a': 1}, map{'a': 9}))?a"));
            Assert.Equal("9", Eval("map:merge((map{'a': 1}, map{'a': 9}), map{'duplicates': 'use-last'})?a"));
            Assert.Equal("1,9", Eval("map:merge((map{'a': 1}, map{'a': 9}), map{'duplicates': 'combine'})?a"));
            Assert.Equal("FOJS0003", Code("map:merge((map{'a': 1}, map{'a': 9}), map{'duplicates': 'reject'})"));
            // An unknown duplicates value gives FOJS0005; a value that is not a string gives
            // XPTY0004.
            Assert.Equal("FOJS0005", Code("map:merge((map{'a': 1}, map{'a': 9}), map{'duplicates': 'first'})"));
            Assert.Equal("XPTY0004", Code("map:merge((map{'a': 1}, map{'a': 9}), map{'duplicates': 1})"));
            // 1 and 1.0e0 are the same key.
            Assert.Equal("1,y", Eval("let $m := map:put(map:put(map{}, 1, 'x'), 1.0e0, 'y') return (map:size($m), $m(1))"));
            Assert.Equal("b", Eval("map:keys(map:remove(map{'a': 1, 'b': 2}, ('a', 'zz')))"));
            Assert.Equal("a,1,2", Eval("map:for-each(map{'a': (1, 2)}, function($k, $v) { $k, $v })"));
            // map:find searches inside arrays and nested maps and returns an array of every value
            // found.
            Assert.Equal("[[map{a:2},5],2]", Eval("map:find((map{'a': [map{'a': 2}, 5]}, 3), 'a')"));
        }

        [Fact]
        public void ArrayFunctionsCheckPositionsAndKeepMembersWhole()
        {
            // $a has three members, and the middle one is the two-item sequence (b, c).
            string Arr(string call) => Eval("let $a := ['a', ('b', 'c'), 'd'] return " + call);
            Assert.Equal("3,b,c", Arr("(array:size($a), array:get($a, 2))"));
            Assert.Equal("[a,x,d]", Arr("array:put($a, 2, 'x')"));
            Assert.Equal("[a,(b,c),d,()]", Arr("array:append($a, ())"));
            Assert.Equal("[(b,c),d]", Arr("array:subarray($a, 2)"));
            // A start one past the end is allowed when the length is 0.
            Assert.Equal("[]", Arr("array:subarray($a, 4, 0)"));
            Assert.Equal("[d]", Arr("array:remove($a, (1, 2))"));
            // Inserting at size plus one appends.
            Assert.Equal("[a,(b,c),d,z]", Arr("array:insert-before($a, 4, 'z')"));
            Assert.Equal("a,[(b,c),d]", Arr("(array:head($a), array:tail($a))"));
            Assert.Equal("[d,(b,c),a]", Arr("array:reverse($a)"));
            Assert.Equal("[a,(b,c),d,a,(b,c),d]", Arr("array:join(($a, $a))"));
            Assert.Equal("a,b,c,d,e", Arr("array:flatten(($a, [['e']]))"));
            // Positions 0 and those past size, or past size plus one where that is allowed, give
            // FOAY0001, as do head and tail of an empty array.
            foreach (string bad in new[] { "array:get($a, 0)", "array:get($a, 4)", "array:put($a, 4, ())", "array:subarray($a, 5)",
                "array:subarray($a, 2, 3)", "array:remove($a, 4)", "array:insert-before($a, 5, ())", "array:head([])", "array:tail([])" })
            {
                Assert.Equal("FOAY0001", Code("let $a := ['a', ('b', 'c'), 'd'] return " + bad));
            }
            // A negative length is a different error from a bad position.
            Assert.Equal("FOAY0002", Code("array:subarray([1], 1, -1)"));
        }

        [Fact]
        public void ArrayHigherOrderFunctionsPassWholeMembers()
        {
            string Arr(string call) => Eval("let $a := ['a', ('b', 'c'), 'd'] return " + call);
            Assert.Equal("[1,2,1]", Arr("array:for-each($a, count#1)"));
            Assert.Equal("[(b,c)]", Arr("array:filter($a, function($m) { count($m) > 1 })"));
            Assert.Equal("[0,1,2,1]", Arr("array:fold-left($a, [0], function($acc, $m) { array:append($acc, count($m)) })"));
            // fold-right visits d, then (b, c), then a. Each count is inserted at position 2:
            // [0,1], then [0,2,1], then [0,1,2,1].
            Assert.Equal("[0,1,2,1]", Arr("array:fold-right($a, [0], function($m, $acc) { array:insert-before($acc, 2, count($m)) })"));
            Assert.Equal("[(a,1),(b,c,2)]", Arr("array:for-each-pair($a, [1, 2], function($m, $n) { $m, $n })"));
            Assert.Equal("[a,(b,c),d]", Eval("array:sort(['d', ('b', 'c'), 'a'])"));
            // The keys are the counts 2, 1 and 1. The stable sort keeps d before a, and (b, c)
            // comes last.
            Assert.Equal("[d,a,(b,c)]", Eval("array:sort([('b', 'c'), 'd', 'a'], (), count#1)"));
            // for-each passes one argument, so a function of arity two fails the type check.
            Assert.Equal("XPTY0004", Code("array:for-each([1], function($x, $y) { $x })"));
        }
    }
}
