using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Xunit;
using static Saxon.Tests.Expr.LetExpressionTest;

namespace Saxon.Tests.Sort
{
    public class SortExpressionTest
    {
        private static readonly XPathContext Context = new Controller(new Configuration()).newXPathContext();

        private static SortKeyDefinition Key(Expression key, string order = null, string dataType = null)
        {
            SortKeyDefinition k = new SortKeyDefinition(key);
            if (order != null)
            {
                k.setOrder(new StringLiteral(order));
            }
            if (dataType != null)
            {
                k.setDataTypeExpression(new StringLiteral(dataType));
            }
            return k;
        }

        private static string Sort(Expression select, params SortKeyDefinition[] keys) =>
            Eval(new SortExpression(select, new SortKeyDefinitionList(keys)), Context);

        [Fact]
        public void SortsByMajorThenMinorKeyEvaluatedOnEachItem()
        {
            // (1 to 6) sorted by . mod 2, then by . descending
            Expression mod2 = new ArithmeticExpression(new ContextItemExpression(), OperatorSymbol.MOD, Ints(2));
            Assert.Equal("6,4,2,5,3,1", Sort(Ints(1, 2, 3, 4, 5, 6), Key(mod2), Key(new ContextItemExpression(), "descending")));
        }

        [Fact]
        public void DataTypeChoosesTextOrNumberComparisonAndBadValuesAreErrors()
        {
            Literal Strings() => Literal.makeLiteral(SequenceTool.fromItems(new Item[] { new StringValue("10"), new StringValue("x"), new StringValue("9") }));
            Assert.Equal("x,9,10", Sort(Strings(), Key(new ContextItemExpression(), null, "number")));
            Assert.Equal("10,9", Sort(Ints(9, 10), Key(new ContextItemExpression(), null, "text")));
            Assert.Equal("XTDE0030", Assert.Throws<XPathException>(() => Sort(Ints(1, 2), Key(new ContextItemExpression(), "up"))).getErrorCodeQName().getLocalPart());
            Assert.Equal("XPTY0004", Assert.Throws<XPathException>(() => Sort(new Block(new Expression[] { Strings(), Ints(1) }), Key(new ContextItemExpression()))).getErrorCodeQName().getLocalPart());
        }
    }
}
