using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;

namespace Saxon.Tests.Expr
{
    using Type = Saxon.Hej.type.Type;

    /// <summary>The tree &lt;r&gt;&lt;a&gt;&lt;b&gt;1&lt;/b&gt;&lt;b&gt;2&lt;/b&gt;&lt;/a&gt;&lt;c&gt;3&lt;/c&gt;&lt;a&gt;&lt;b&gt;4&lt;/b&gt;&lt;x&gt;&lt;b&gt;5&lt;/b&gt;&lt;/x&gt;&lt;/a&gt;&lt;/r&gt; and helpers for the path tests.</summary>
    internal static class PathTestTree
    {
        internal static readonly Configuration Config = new Configuration();

        internal static NodeInfo Build()
        {
            TinyBuilder b = new TinyBuilder(new PipelineConfiguration(Config));
            b.open();
            b.startDocument(0);
            // Elements are untyped, in no namespace, with no attributes and no namespace bindings.
            void start(string name) => b.startElement(new NoNamespaceName(name), Untyped.INSTANCE, EmptyAttributeMap.INSTANCE, NamespaceMap.emptyMap(), Loc.NONE, 0);
            void leaf(string name, string text)
            {
                start(name);
                b.characters(StringView.of(text), Loc.NONE, 0);
                b.endElement();
            }
            start("r");
            // Every start needs a matching endElement; these must balance for the tree to have the
            // shape in the summary.
            start("a"); leaf("b", "1"); leaf("b", "2"); b.endElement();
            leaf("c", "3");
            start("a"); leaf("b", "4"); start("x"); leaf("b", "5"); b.endElement(); b.endElement();
            b.endElement();
            b.endDocument();
            b.close();
            return b.getCurrentRoot();
        }

        /// <summary>
        /// Tests start from the r element rather than the document node, so child::a reaches the
        /// two a elements directly.
        /// </summary>
        internal static NodeInfo Root() => (NodeInfo)Build().iterateChildAxis(NodeKindType.ELEMENT).next();

        /// <summary>
        /// Matches elements with this local name in no namespace only.
        /// </summary>
        internal static AxisExpression Step(int axis, string name) =>
            new AxisExpression(axis, NamedXNodeType.make(Type.ELEMENT, NamespaceUri.NULL, name, Config));

        internal static XPathContext Context(Item item)
        {
            XPathContextMajor c = new Controller(Config).newXPathContext();
            // With a null item the context has no focus, and anything needing the context item
            // fails with XPDY0002.
            if (item != null)
            {
                c.setCurrentIterator(new ManualIterator(item));
            }
            return c;
        }

        /// <summary>Each item as its name followed by its string value (b1, a12, ...), or its string value if not a node.</summary>
        internal static string Show(SequenceIterator iter)
        {
            List<string> s = new List<string>();
            for (Item item; (item = iter.next()) != null;)
            {
                // An element's string value joins its descendant text, so a12 is the first a
                // holding b1 and b2.
                s.Add(item is NodeInfo n ? n.getLocalPart() + n.getStringValue() : item.getStringValue());
            }
            return string.Join(" ", s);
        }
    }
}
