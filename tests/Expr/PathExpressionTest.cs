using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using Xunit;
using static Saxon.Tests.Expr.PathTestTree;

namespace Saxon.Tests.Expr
{
    public class PathExpressionTest
    {
        [Fact]
        public void StepPredicateAppliesPerStartNode()
        {
            // child::a/descendant::b[1]
            Expression path = new SlashExpression(Step(AxisInfo.CHILD, "a"),
                new FilterExpression(Step(AxisInfo.DESCENDANT, "b"), Literal.makeLiteral(new Int64Value(1))));
            // The positional predicate belongs to the descendant step, so each a contributes its
            // own first b: b1 from the first a, b4 from the second.
            Assert.Equal("b1 b4", Show(path.iterate(Context(Root()))));
        }

        [Fact]
        public void NodeResultsComeInDocumentOrderWithoutDuplicates()
        {
            // descendant::b/parent::node(): a1 twice, a2, x; then ancestor::* from each b, a reverse axis
            NodeInfo r = Root();
            Expression parents = new SlashExpression(Step(AxisInfo.DESCENDANT, "b"), new AxisExpression(AxisInfo.PARENT, null));
            // b1 and b2 share the first a as parent, yet it appears once, and the result is in
            // document order.
            Assert.Equal("a12 a45 x5", Show(parents.iterate(Context(r))));
            Expression ancestors = new SlashExpression(Step(AxisInfo.DESCENDANT, "b"), new AxisExpression(AxisInfo.ANCESTOR, NodeKindType.ELEMENT));
            // r is an ancestor of every b but is listed once, and first, although the ancestor
            // axis reaches it last.
            Assert.Equal("r12345 a12 a45 x5", Show(ancestors.iterate(Context(r))));
            // a single start node with an axis step needs no sort
            SimpleStepExpression simple = new SimpleStepExpression(new ContextItemExpression(), Step(AxisInfo.CHILD, "a"));
            Assert.Equal("a12 a45", Show(simple.iterate(Context(r))));
            NodeInfo b1 = (NodeInfo)Step(AxisInfo.DESCENDANT, "b").iterate(Context(r)).next();
            SimpleStepExpression up = new SimpleStepExpression(new ContextItemExpression(), new AxisExpression(AxisInfo.ANCESTOR, NodeKindType.ELEMENT));
            Assert.Equal("r12345 a12", Show(up.iterate(Context(b1))));
            // a sorter applied only under a condition
            Expression reversed = new AxisExpression(AxisInfo.ANCESTOR_OR_SELF, NodeKindType.ELEMENT);
            DocumentSorter sorter = new DocumentSorter(reversed);
            Assert.Equal("r12345", Show(sorter.iterate(Context(r))));
            NodeInfo a1 = (NodeInfo)Step(AxisInfo.CHILD, "a").iterate(Context(r)).next();
            Assert.Equal("r12345 a12", Show(new ConditionalSorter(Literal.makeLiteral(BooleanValue.TRUE), sorter).iterate(Context(a1))));
            // With a false condition the sorter is skipped and the reverse axis order, a12 before
            // r12345, is kept.
            Assert.Equal("a12 r12345", Show(new ConditionalSorter(Literal.makeLiteral(BooleanValue.FALSE), sorter).iterate(Context(a1))));
        }

        [Fact]
        public void MixedStepResultsAndNonNodeStartsAreErrors()
        {
            NodeInfo r = Root();
            Expression mixed = new SlashExpression(Step(AxisInfo.CHILD, "c"),
                Literal.makeLiteral(SequenceExtent.makeSequenceExtent(new System.Collections.Generic.List<Item> { r, new StringValue("s") })));
            // Only one c exists, so the last step yields the node r and the string s together,
            // which is XPTY0018.
            Assert.Equal("XPTY0018", Assert.Throws<XPathException>(() => Show(mixed.iterate(Context(r)))).getErrorCodeQName().getLocalPart());
            Expression atomics = new SlashExpression(Step(AxisInfo.CHILD, "a"), Literal.makeLiteral(new StringValue("s")));
            // Atomic results of the last step are allowed and are not deduplicated: one s per a.
            Assert.Equal("s s", Show(atomics.iterate(Context(r))));
            Expression badStart = new SlashExpression(Literal.makeLiteral(new StringValue("s")), Step(AxisInfo.CHILD, "a"));
            // A string as the start of a path step raises XPTY0019.
            Assert.Equal("XPTY0019", Assert.Throws<XPathException>(() => Show(badStart.iterate(Context(r)))).getErrorCodeQName().getLocalPart());
        }

        [Fact]
        public void RootExpressionFindsTheDocumentNode()
        {
            NodeInfo r = Root();
            Expression rootThenA = new SlashExpression(new RootExpression(), new SlashExpression(Step(AxisInfo.CHILD, "r"), Step(AxisInfo.CHILD, "a")));
            // The context is the first descendant of r, an a element; the root expression climbs
            // to the document node so that child::r can match.
            Assert.Equal("a12 a45", Show(rootThenA.iterate(Context(r.iterateDescendantAxis(null).next()))));
            // A string context item has no tree to find a root in, hence XPTY0020.
            Assert.Equal("XPTY0020", Assert.Throws<XPathException>(() => new RootExpression().evaluateItem(Context(new StringValue("s"))))
                .getErrorCodeQName().getLocalPart());
        }
    }
}
