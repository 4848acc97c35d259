using System.Xml.Linq;
using Saxon.Hej;
using Saxon.Hej.om;
using Saxon.Hej.type.gnode;
using Saxon.Impl.XDoc;
using Xunit;

namespace Saxon.Tests.Om
{
    public class AbsolutePathTest
    {
        [Fact]
        public void PathsCountSameNamedSiblingsAndPrintNamesOrUris()
        {
            // The children of a are: b, the text t, p:b, b carrying p:c, and the comment.
            XDocument x = XDocument.Parse("<a xmlns:p='u'><b/>t<p:b/><b p:c='1'/><!--k--></a>");
            NodeInfo doc = new XDocumentTree(x, null, new Configuration()).getRootNode();
            NodeInfo a = (NodeInfo)doc.iterateChildAxis(null).next();
            SequenceIterator kids = a.iterateChildAxis(null);
            kids.next();
            NodeInfo text = (NodeInfo)kids.next();
            kids.next();
            // p:b has a different name, so it is not counted and this element is b[2].
            NodeInfo b2 = (NodeInfo)kids.next();
            NodeInfo comment = (NodeInfo)kids.next();
            NodeInfo att = (NodeInfo)b2.iterateAttributeAxis(null).next();
            Assert.Equal("/", AbsolutePath.pathToNode(doc).ToString());
            Assert.Equal("/a[1]/text()[1]", AbsolutePath.pathToNode(text).ToString());
            Assert.Equal("/a[1]/comment()[1]", AbsolutePath.pathToNode(comment).ToString());
            AbsolutePath path = AbsolutePath.pathToNode(att);
            Assert.Equal("/a[1]/b[2]/@p:c", path.ToString());
            // getPathUsingUris prints the namespace URI in Q{} form instead of the prefix.
            Assert.Equal("/a[1]/b[2]/@Q{u}c", path.getPathUsingUris());
            // On a path that ends in an attribute, the existing attribute step is replaced, not
            // followed by a second one.
            path.appendAttributeName(new NoNamespaceName("d"));
            Assert.Equal("/a[1]/b[2]/@d", path.ToString());
            AbsolutePath elementPath = AbsolutePath.pathToNode(b2);
            // On an element path the attribute step is added at the end.
            elementPath.appendAttributeName(new NoNamespaceName("d"));
            Assert.Equal("/a[1]/b[2]/@d", elementPath.ToString());
        }
    }
}
