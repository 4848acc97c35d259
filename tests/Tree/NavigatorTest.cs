using System.Collections.Generic;
using System.Xml.Linq;
using Saxon.Hej;
using Saxon.Hej.om;
using Saxon.Hej.tree.util;
using Saxon.Hej.type.gnode;
using Saxon.Impl.XDoc;
using Xunit;

namespace Saxon.Tests.Tree
{
    public class NavigatorTest
    {
        [Fact]
        public void PrecedingOrAncestorElementsNearestFirst()
        {
            XDocument x = XDocument.Parse("<a><b><c/></b><d><e/><f x='1'/></d></a>");
            NodeInfo doc = new XDocumentTree(x, null, new Configuration()).getRootNode();
            SequenceIterator all = doc.iterateDescendantAxis(NodeKindType.ELEMENT);
            NodeInfo f = null;
            // The loop leaves f as the last element in document order.
            for (Item i; (i = all.next()) != null;)
            {
                f = (NodeInfo)i;
            }
            NodeInfo att = (NodeInfo)f.iterateAttributeAxis(null).next();
            List<string> names = new List<string>();
            // Starting at an attribute, the axis begins with the owning element f and runs in
            // reverse document order.
            SequenceIterator iter = Navigator.iteratePrecedingOrAncestorAxis(att, NodeKindType.ELEMENT);
            for (Item i; (i = iter.next()) != null;)
            {
                names.Add(((NodeInfo)i).getLocalPart());
            }
            Assert.Equal("f,e,d,c,b,a", string.Join(",", names));
            // Each step gets a positional predicate, even for an only child.
            Assert.Equal("/a[1]/d[1]/f[1]/@x", Navigator.getPath(att));
        }
    }
}
