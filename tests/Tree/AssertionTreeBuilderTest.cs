using Saxon.Eej.ee.validate;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.type;
using Xunit;

namespace Saxon.Tests.Tree
{
    public class AssertionTreeBuilderTest
    {
        [Fact]
        public void BuffersIntoTinyTreeWithoutCommentsAndMarksAncestorsOfLastNode()
        {
            PipelineConfiguration pipe = new PipelineConfiguration(new Configuration());
            AssertionTreeBuilder atb = new AssertionTreeBuilder(new Sink(pipe), false);
            TinyBuilder builder = new TinyBuilder(pipe);
            builder.open();
            builder.startElement(new NoNamespaceName("a"), AnyType.INSTANCE, EmptyAttributeMap.INSTANCE, NamespaceMap.emptyMap(), Loc.NONE, 0);
            // Activated while "a" is open on the builder, so b and c become children of a.
            atb.activate(builder);
            foreach (string name in new[] { "b", "c" })
            {
                atb.startElement(new NoNamespaceName(name), Untyped.INSTANCE, EmptyAttributeMap.INSTANCE, NamespaceMap.emptyMap(), Loc.NONE, 0);
                if (name == "c")
                {
                    atb.characters(StringView.of("x"), Loc.NONE, 0);
                    // The comment is dropped, so x and y merge into one text node. That gives four
                    // nodes: a, b, c and "xy".
                    atb.comment(StringView.of("gone"), Loc.NONE, 0);
                    atb.characters(StringView.of("y"), Loc.NONE, 0);
                }
                atb.endElement();
            }
            // Only the ancestors of the last node, c and a, change to AnyType. b keeps Untyped.
            atb.markAncestorNodesUntyped();

            NodeInfo a = builder.getCurrentRoot();
            SequenceIterator kids = a.iterateChildAxis(null);
            NodeInfo b = (NodeInfo)kids.next(), c = (NodeInfo)kids.next();
            Assert.Equal("xy", c.getStringValue());
            Assert.Equal(4, builder.getTree().getNumberOfNodes());
            Assert.Same(AnyType.INSTANCE, c.getSchemaType());
            Assert.Same(AnyType.INSTANCE, a.getSchemaType());
            Assert.Same(Untyped.INSTANCE, b.getSchemaType());
        }
    }
}
