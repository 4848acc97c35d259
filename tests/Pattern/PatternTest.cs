using System.Collections.Generic;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using Xunit;
using static Saxon.Tests.Expr.PathTestTree;

namespace Saxon.Tests.Patterns
{
    using Type = Saxon.Hej.type.Type;

    public class PatternTest
    {
        /// <summary>
        /// A no-namespace element name test.
        /// </summary>
        private static Pattern Name(string name) => new NodeTestPattern(NamedXNodeType.make(Type.ELEMENT, NamespaceUri.NULL, name, Config));

        // The elements of <r><a><b>1</b><b>2</b></a><c>3</c><a><b>4</b><x><b>5</b></x></a></r> that match.
        private static string Matching(Pattern p, XPathContext c)
        {
            List<string> s = new List<string>();
            SequenceIterator iter = ((NodeInfo)c.getContextItem()).iterateDescendantAxis(NodeKindType.ELEMENT);
            for (Item item; (item = iter.next()) != null;)
            {
                if (p.matchesItem(item, c))
                {
                    s.Add(((NodeInfo)item).getLocalPart() + item.getStringValue());
                }
            }
            return string.Join(" ", s);
        }

        [Fact]
        public void HandBuiltPatternsMatchTheRightNodes()
        {
            XPathContext c = Context(Root());
            Pattern b = Name("b"), a = Name("a");
            Assert.Equal("b1 b2 b4 b5", Matching(b, c));
            Assert.False(b.matchesItem(new Int64Value(1), c));
            // a[x]: the predicate is evaluated with the node as focus; a number tests position 1
            Assert.Equal("a45", Matching(new BasePatternWithPredicate(a, Step(AxisInfo.CHILD, "x")), c));
            Assert.Equal("a12 a45", Matching(new BasePatternWithPredicate(a, Literal.makeLiteral(new Int64Value(1))), c));
            // The position in that one-node focus is always 1, so a predicate of 2 matches
            // nothing.
            Assert.Equal("", Matching(new BasePatternWithPredicate(a, Literal.makeLiteral(new Int64Value(2))), c));
            Assert.Equal("a12 c3 a45", Matching(new UnionPattern(a, Name("c")), c));
            NodeTest bTest = NamedXNodeType.make(Type.ELEMENT, NamespaceUri.NULL, "b", Config);
            // Position counts only siblings that are b. b1 and b2 are the first and second b under
            // the first a. b4 is first under the second a, and b5 is alone under x.
            Assert.Equal("b2", Matching(new SimplePositionalPattern(bTest, 2), c));
            Assert.Equal("b1 b4 b5", Matching(new SimplePositionalPattern(bTest, 1), c));
            // b5 is the only b whose parent is x, so excluding it leaves b1, b2 and b4.
            Assert.Equal("b1 b2 b4", Matching(new ExceptPattern(b, new AncestorQualifiedPattern(b, Name("x"), AxisInfo.PARENT)), c));
            // Only the second a has an x child, so only b4 and b5 have an ancestor matching a[x].
            Assert.Equal("b4 b5", Matching(new IntersectPattern(b, new AncestorQualifiedPattern(b, new BasePatternWithPredicate(a, Step(AxisInfo.CHILD, "x")), AxisInfo.ANCESTOR)), c));
            Assert.Equal("b1 b2 b4", Matching(new AncestorQualifiedPattern(b, a, AxisInfo.PARENT), c));
            // the anchor is the context item: children of r
            Assert.Equal("a12 c3 a45", Matching(new AncestorQualifiedPattern(new ItemTypePattern(NodeKindType.ELEMENT), AnchorPattern.getInstance(), AxisInfo.PARENT), c));

            // a[current()/x], current() being bound to the item matched, in the slot allocated for it
            LocalVariableBinding cur = new LocalVariableBinding(new StructuredQName("", NamespaceUri.NULL, "current"), SequenceType.SINGLE_ITEM);
            Pattern pc = new PatternThatSetsCurrent(new BasePatternWithPredicate(a, new SlashExpression(new LocalVariableReference(cur), Step(AxisInfo.CHILD, "x"))), cur);
            XPathContextMajor framed = (XPathContextMajor)Context(c.getContextItem());
            // Slots must be allocated and a frame opened before matching, or the reference to
            // current has no slot to read.
            framed.openStackFrame(ExpressionTool.allocateSlots(pc, 0, null));
            Assert.Equal("a45", Matching(pc, framed));

            Assert.Equal(0.0, b.getDefaultPriority());
            // A named element pattern scores 0 and an element kind pattern -0.5. Adding a parent
            // step raises the pattern to 0.5.
            Assert.Equal(-0.5, new ItemTypePattern(NodeKindType.ELEMENT).getDefaultPriority());
            Assert.Equal(0.5, new AncestorQualifiedPattern(b, a, AxisInfo.PARENT).getDefaultPriority());
            // The union of text() and b scores 0, the same as its b member; its UType covers both
            // kinds.
            Assert.Equal(0.0, new UnionPattern(new NodeTestPattern(NodeKindType.TEXT), b).getDefaultPriority());
            Assert.Equal(UType.ELEMENT.union(UType.TEXT), new UnionPattern(new NodeTestPattern(NodeKindType.TEXT), b).getUType());

            // P//Q rules share a characteristic when P is structurally equal
            Assert.True(Name("b").isEqual(b));
            Assert.Equal(new AncestorCharacteristic(new UnionPattern(a, b), false), new AncestorCharacteristic(new UnionPattern(Name("a"), Name("b")), false));
            // The flag is part of equality, so the two rules do not share a characteristic.
            Assert.NotEqual(new AncestorCharacteristic(a, false), new AncestorCharacteristic(a, true));
            // evaluated on the first a: its parent r is no a, nor is any ancestor; b1's parent is
            XPathContext onA = Context(((NodeInfo)c.getContextItem()).iterateChildAxis(NodeKindType.ELEMENT).next());
            Assert.False(new AncestorCharacteristic(a, false).evaluate(onA).getBooleanValue());
            Assert.True(new AncestorCharacteristic(Name("r"), true).evaluate(onA).getBooleanValue());
            XPathContext onB1 = Context(((NodeInfo)onA.getContextItem()).iterateChildAxis(NodeKindType.ELEMENT).next());
            Assert.True(new AncestorCharacteristic(Name("r"), false).evaluate(onB1).getBooleanValue());
            // With the flag set only the parent counts, so b1, whose parent is a, fails; without
            // it any ancestor counts.
            Assert.False(new AncestorCharacteristic(Name("r"), true).evaluate(onB1).getBooleanValue());
        }
    }
}
