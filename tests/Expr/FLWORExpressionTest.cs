using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.flwor;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;
using static Saxon.Tests.Expr.LetExpressionTest;

namespace Saxon.Tests.Expr
{
    public class FLWORExpressionTest
    {
        /// <summary>
        /// Typed as any sequence, so binding checks never reject a value.
        /// </summary>
        private static LocalVariableBinding Var(string name) => new LocalVariableBinding(Name(name), SequenceType.ANY_SEQUENCE);

        private static LocalVariableReference Ref(LocalVariableBinding b) => new LocalVariableReference(b);

        private static Expression Seq(params Expression[] items) => new Block(items);

        /// <summary>
        /// FEQ and FNE become value comparisons; every other operator becomes arithmetic.
        /// </summary>
        private static Expression Op(Expression a, OperatorSymbol op, Expression b) =>
            op == OperatorSymbol.FEQ || op == OperatorSymbol.FNE ? new ValueComparison(a, op, b) : new ArithmeticExpression(a, op, b);

        /// <summary>
        /// Each run gets a fresh context whose frame has slots for this tree.
        /// </summary>
        private static string Run(Expression e) => Eval(e, ContextFor(e));

        [Fact]
        public void ForWhereOrderByDescendingKeepsEqualKeysInInputOrderAndCopies()
        {
            // for $x at $i in (3, 1, 4, 1, 5) where $x ne 5 order by $x descending return ($x, $i)
            LocalVariableBinding x = Var("x"), i = Var("i");
            SortKeyDefinition key = new SortKeyDefinition(Ref(x));
            key.setOrder(new StringLiteral("descending"));
            FLWORExpression f = new FLWORExpression(new List<Clause> {
                new ForClause(x, i, Ints(3, 1, 4, 1, 5)),
                new WhereClause(Op(Ref(x), OperatorSymbol.FNE, Ints(5))),
                new OrderByClause(new[] { key })
            }, Seq(Ref(x), Ref(i)));
            // $i is the position in the input, taken before the where: 5 at position 5 is dropped,
            // and the two 1s at positions 2 and 4 keep input order.
            Assert.Equal("4,3,3,1,1,2,1,4", Run(f));
            Assert.Equal(StaticProperty.ALLOWS_ZERO_OR_MORE, f.getCardinality());
            // The copy must rebind its references to its own clauses to give the same result.
            Assert.Equal("4,3,3,1,1,2,1,4", Run(f.copy(new RebindingMap())));

            XPathContextMajor c = ContextFor(f);
            SequenceCollector seq = new SequenceCollector(c.getController().makePipelineConfiguration());
            ComplexContentOutputter output = new ComplexContentOutputter(seq);
            output.open();
            // Pushing must yield the same eight items as pulling.
            f.process(output, c);
            output.close();
            Assert.Equal(8, seq.getSequence().getLength());

            // for $x allowing empty at $i in () let $y := 7 return ($x, $i, $y): one tuple, $i = 0
            LocalVariableBinding y = Var("y");
            ForClause empty = new ForClause(x, i, Literal.makeEmptySequence());
            empty.setAllowingEmpty(true);
            FLWORExpression g = new FLWORExpression(new List<Clause> { empty, new LetClause(y, Ints(7)) }, Seq(Ref(x), Ref(i), Ref(y)));
            // An empty input still makes one tuple: $x is empty and $i is 0, leaving "0,7".
            Assert.Equal("0,7", Run(g));
            // A let-only FLWOR makes exactly one tuple, so it has the cardinality of its return.
            Assert.Equal(StaticProperty.ALLOWS_ONE_OR_MORE, new FLWORExpression(new List<Clause> { new LetClause(Var("z"), Ints(1, 2)) }, Ints(1, 2)).getCardinality());
        }

        [Fact]
        public void OrderByPlacesEmptyAndNaNAtTheEndChosen()
        {
            // for $x in (4, 1, 3, 2) order by (if ($x eq 1) then () else if ($x eq 2) then NaN else $x) ... return $x
            string Sorted(bool emptyLeast, bool descending)
            {
                LocalVariableBinding x = Var("x");
                // Sort keys: 1 gives (), 2 gives NaN, 3 and 4 give themselves.
                SortKeyDefinition key = new SortKeyDefinition(new Choose(
                    new Expression[] { Op(Ref(x), OperatorSymbol.FEQ, Ints(1)), Op(Ref(x), OperatorSymbol.FEQ, Ints(2)), Literal.makeLiteral(BooleanValue.TRUE) },
                    new Expression[] { Literal.makeEmptySequence(), Literal.makeLiteral(DoubleValue.NaN), Ref(x) }));
                key.setEmptyLeast(emptyLeast);
                key.setOrder(new StringLiteral(descending ? "descending" : "ascending"));
                return Run(new FLWORExpression(new List<Clause> { new ForClause(x, null, Ints(4, 1, 3, 2)), new OrderByClause(new[] { key }) }, Ref(x)));
            }
            // Empty least: () first, then NaN, then the numbers.
            Assert.Equal("1,2,3,4", Sorted(true, false));
            // Empty greatest: the numbers, then NaN, then () last.
            Assert.Equal("3,4,2,1", Sorted(false, false));
            // Descending with empty least is the exact reverse of the first order.
            Assert.Equal("4,3,2,1", Sorted(true, true));
        }

        [Fact]
        public void GroupByBindsTheKeyAndConcatenatesTheOtherVariables()
        {
            // for $x in (1 to 6) let $k := KEY($x) group by $k return ($k, $x)
            string Grouping(System.Func<Expression, Expression> keyOf)
            {
                // Grouping rebinds $k as k2 and $x as x2, which holds every $x of the group.
                LocalVariableBinding x = Var("x"), k = Var("k"), k2 = Var("k"), x2 = Var("x");
                GroupByClause group = new GroupByClause();
                group.addGroupingVariable(k, k2, null);
                group.addRetainedVariable(x, x2);
                return Run(new FLWORExpression(new List<Clause> {
                    new ForClause(x, null, Ints(1, 2, 3, 4, 5, 6)), new LetClause(k, keyOf(Ref(x))), group
                }, Seq(Ref(k2), Ref(x2))));
            }
            // Groups come in order of first key, 1, 2 then 0: key 1 holds 1 and 4.
            Assert.Equal("1,1,4,2,2,5,0,3,6", Grouping(x => Op(x, OperatorSymbol.MOD, Ints(3))));
            // keys NaN, (), NaN, ()...: NaN groups with NaN, and empty with empty
            Assert.Equal("NaN,1,3,5,2,4,6", Grouping(x => new Choose(
                new Expression[] { Op(Op(x, OperatorSymbol.MOD, Ints(2)), OperatorSymbol.FEQ, Ints(1)), Literal.makeLiteral(BooleanValue.TRUE) },
                new Expression[] { Literal.makeLiteral(DoubleValue.NaN), Literal.makeEmptySequence() })));
            // A key of two items is not a single atomic value.
            XPathException e = Assert.Throws<XPathException>(() => Grouping(x => Seq(x, Ints(0))));
            Assert.Equal("XPTY0004", e.getErrorCodeQName().getLocalPart());
        }

        [Fact]
        public void TypeCheckHoldsTheBoundValuesToTheDeclaredTypes()
        {
            // for $x as xs:string in (1, 2) ...: static error; let $y as xs:integer := (1, 2) ...: dynamic error; the sort key's focus
            Configuration config = new Configuration();
            ExpressionVisitor visitor = new ExpressionVisitor(config);
            ContextItemStaticInfo info = config.makeContextItemStaticInfo(BuiltInAtomicType.STRING);
            // Type-checks a FLWOR holding just the given clause and returns the error code.
            string Code(Clause c) => Assert.Throws<XPathException>(() => new FLWORExpression(new List<Clause> { c }, Ints(0)).typeCheck(visitor, info))
                .getErrorCodeQName().getLocalPart();
            // Integers can never be xs:string, so this is caught statically.
            Assert.Equal("XPTY0004", Code(new ForClause(new LocalVariableBinding(Name("x"), SequenceType.SINGLE_STRING), null, Ints(1, 2))));
            LocalVariableBinding y = new LocalVariableBinding(Name("y"), SequenceType.SINGLE_INTEGER);
            // The count is only known at run time, so this passes typeCheck and fails in Run.
            Expression let = new FLWORExpression(new List<Clause> { new LetClause(y, Ints(1, 2)) }, Ref(y)).typeCheck(visitor, info);
            Assert.Equal("XPTY0004", Assert.Throws<XPathException>(() => Run(let)).getErrorCodeQName().getLocalPart());
            ContextItemExpression dot = new ContextItemExpression();
            new FLWORExpression(new List<Clause> { new LetClause(Var("z"), Ints(1)), new OrderByClause(new[] { new SortKeyDefinition(dot) }) }, Ints(0)).typeCheck(visitor, info);
            // The sort key's focus is the FLWOR's context item, typed string by info.
            Assert.Equal(BuiltInAtomicType.STRING, dot.getItemType());
        }

        [Fact]
        public void CountNumbersTheTuplesThatReachIt()
        {
            // for $x in (5, 6, 7) where $x ne 6 count $n return $n
            LocalVariableBinding x = Var("x"), n = Var("n");
            // Count numbers only the tuples that pass the where: 5 and 7 become 1 and 2.
            Assert.Equal("1,2", Run(new FLWORExpression(new List<Clause> {
                new ForClause(x, null, Ints(5, 6, 7)), new WhereClause(Op(Ref(x), OperatorSymbol.FNE, Ints(6))), new CountClause(n)
            }, Ref(n))));
        }

        [Fact]
        public void WindowsStartAndEndWhereTheConditionsSay()
        {
            // for tumbling|sliding window $w in SEQ start at $s when true() (only)? end at $e when $e - $s eq LEN return ($s, $e)
            string Windows(bool sliding, bool only, long len, params long[] items)
            {
                LocalVariableBinding w = Var("w"), s = Var("s"), e = Var("e");
                WindowClause clause = new WindowClause(sliding, w, Ints(items));
                clause.setStartCondition(new WindowClause.Condition(null, s, null, null), Literal.makeLiteral(BooleanValue.TRUE));
                // The window ends at $e once $e - $s reaches len; only drops a window that never
                // reaches such an end.
                clause.setEndCondition(new WindowClause.Condition(null, e, null, null), Op(Op(Ref(e), OperatorSymbol.MINUS, Ref(s)), OperatorSymbol.FEQ, Ints(len)), only);
                return Run(new FLWORExpression(new List<Clause> { clause }, Seq(Ref(s), Ref(e))));
            }
            // Tumbling, len 2: 1-3, 4-6, and 7, whose window runs out at the end of the input.
            Assert.Equal("1,3,4,6,7,7", Windows(false, false, 2, 1, 2, 3, 4, 5, 6, 7));
            // With only, the unfinished window at 7 is dropped.
            Assert.Equal("1,3,4,6", Windows(false, true, 2, 1, 2, 3, 4, 5, 6, 7));
            // Sliding starts a window at every item: 1-2, 2-3, 3-4, and 4 left open.
            Assert.Equal("1,2,2,3,3,4,4,4", Windows(true, false, 1, 1, 2, 3, 4));
            Assert.Equal("1,2,2,3,3,4", Windows(true, true, 1, 1, 2, 3, 4));

            // for tumbling window $w in (1 to 7) start $c previous $p when $c mod 3 eq 1 return ($p, $w, "|")
            LocalVariableBinding w2 = Var("w"), c = Var("c"), p = Var("p");
            WindowClause tumbling = new WindowClause(false, w2, Ints(1, 2, 3, 4, 5, 6, 7));
            tumbling.setStartCondition(new WindowClause.Condition(c, null, p, null), Op(Op(Ref(c), OperatorSymbol.MOD, Ints(3)), OperatorSymbol.FEQ, Ints(1)));
            // Starts at 1, 4 and 7; with no end condition each window stops before the next start.
            // $p is empty for the first window.
            Assert.Equal("1,2,3,|,3,4,5,6,|,6,7,|", Run(new FLWORExpression(new List<Clause> { tumbling }, Seq(Ref(p), Ref(w2), new StringLiteral("|")))));
        }
    }
}
