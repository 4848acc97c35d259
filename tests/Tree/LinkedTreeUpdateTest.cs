using System.Collections.Generic;
using Saxon.Eej.ee.update;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.tree.linked;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.type;
using Xunit;

namespace Saxon.Tests.Tree
{
    public class LinkedTreeUpdateTest
    {
        private static readonly PipelineConfiguration Pipe = new PipelineConfiguration(new Configuration());

        /// <summary>
        /// Writes one complete element; a null text gives an empty element and any other string
        /// gives a single text child.
        /// </summary>
        private static void Element(Receiver b, string name, SchemaType type, AttributeMap atts, string text)
        {
            b.startElement(new NoNamespaceName(name), type, atts, NamespaceMap.emptyMap(), Loc.NONE, 0);
            if (text != null)
            {
                b.characters(StringView.of(text), Loc.NONE, 0);
            }
            b.endElement();
        }

        /// <summary>
        /// Text children are quoted so they can be told from element names, e.g. z, w, 't'.
        /// </summary>
        private static List<string> Names(NodeInfo parent)
        {
            List<string> names = new List<string>();
            SequenceIterator kids = parent.iterateChildAxis(null);
            for (Item i; (i = kids.next()) != null;)
            {
                NodeInfo n = (NodeInfo)i;
                names.Add(n.getNodeKind() == Saxon.Hej.type.Type.TEXT ? "'" + n.getStringValue() + "'" : n.getLocalPart());
            }
            return names;
        }

        [Fact]
        public void UpdatesKeepTreeAndDocumentOrderConsistent()
        {
            // <r a="1" (xs:string)><x/><!--c--><y>t</y></r>, with r typed
            LinkedTreeBuilder b = new LinkedTreeBuilder(Pipe, Durability.LASTING);
            b.open();
            b.startDocument(0);
            b.startElement(new NoNamespaceName("r"), BuiltInAtomicType.STRING, SmallAttributeMap.of(new List<AttributeInfo> {
                new AttributeInfo(new NoNamespaceName("a"), BuiltInAtomicType.STRING, "1", Loc.NONE, 0) }), NamespaceMap.emptyMap(), Loc.NONE, 0);
            Element(b, "x", Untyped.INSTANCE, EmptyAttributeMap.INSTANCE, null);
            b.comment(StringView.of("c"), Loc.NONE, 0);
            Element(b, "y", Untyped.INSTANCE, EmptyAttributeMap.INSTANCE, "t");
            b.endElement();
            b.endDocument();
            DocumentImpl doc = (DocumentImpl)b.getCurrentRoot();
            ElementImpl r = doc.getDocumentElement();
            NodeImpl x = r.getChildAt(0), comment = r.getChildAt(1);
            ElementImpl y = (ElementImpl)r.getChildAt(2);

            // content from another tree model is copied; a parentless node of this model is moved in
            TinyBuilder tb = new TinyBuilder(Pipe);
            tb.open();
            Element(tb, "z", Untyped.INSTANCE, EmptyAttributeMap.INSTANCE, "u");
            Builder nb = r.newBuilder();
            nb.open();
            Element(nb, "w", Untyped.INSTANCE, EmptyAttributeMap.INSTANCE, null);
            NodeInfo w = nb.getCurrentRoot();
            HashSet<MutableNodeInfo> roots = new HashSet<MutableNodeInfo>();
            // The tiny-tree z is copied in because it belongs to another tree model. The
            // parentless w, built by r's own builder, is moved in, so its parent becomes y.
            new InsertAction(new[] { tb.getCurrentRoot(), w }, y, InsertPosition.FIRST, true).apply(null, roots);
            // The affected document is the only root reported, however many nodes were inserted.
            Assert.Equal(new MutableNodeInfo[] { doc }, roots);
            Assert.Equal(new[] { "z", "w", "'t'" }, Names(y));
            Assert.Same(y, w.getParent());
            NodeInfo z = (NodeInfo)y.iterateChildAxis(null).next();
            // Inserted nodes take document-order positions after y and before y's old first child,
            // the text t.
            Assert.True(z.compareOrder(w) < 0 && y.compareOrder(z) < 0 && z.compareOrder(y.getChildAt(2)) < 0);

            // nodes already in a tree are copied
            new DeleteAction(x).apply(null, roots);
            Assert.True(x.isDeleted());
            // Changing the content of the typed r drops its annotation to xs:anyType.
            Assert.Same(AnyType.INSTANCE, r.getSchemaType());
            // w now has a parent, so the comment is replaced by a copy of it, not by w itself.
            comment.replace(new NodeInfo[] { w }, false);
            y.insertSiblings(new NodeInfo[] { z }, true, false);
            Assert.Equal(new[] { "w", "z", "y" }, Names(r));
            Assert.Equal(new[] { "z", "w", "'t'" }, Names(y));
            Assert.NotSame(w, r.getChildAt(0));
            Assert.True(r.getChildAt(1).compareOrder(y) < 0 && y.compareOrder(y.getChildAt(0)) < 0);

            // y's content becomes the single text "v". r then holds the copy of w (no text), the
            // copy of z ("u") and y ("v"), giving "uv".
            y.replaceStringValue(StringView.of("v"));
            Assert.Equal("uv", ((NodeInfo)r).getStringValue());

            MutableNodeInfo a = (MutableNodeInfo)r.iterateAttributeAxis(null).next();
            // Renaming into a prefixed namespace adds the p binding to r's in-scope namespaces.
            new RenameAction(a, new FingerprintedQName("p", NamespaceUri.of("urn:p"), "a"), true).apply(null, roots);
            Assert.Equal("urn:p", r.getURIForPrefix("p", false).ToString());
            a.replaceStringValue(StringView.of("2"));
            AttributeInfo att = r.attributes().get(NamespaceUri.of("urn:p"), "a");
            Assert.Equal("2", att.getValue());
            // The new value is annotated xs:untypedAtomic, not the attribute's earlier xs:string.
            Assert.Same(BuiltInAtomicType.UNTYPED_ATOMIC, att.getType());
            a.delete();
            Assert.Equal(0, r.attributes().size());
        }
    }
}
