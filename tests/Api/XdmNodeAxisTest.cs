using System.Collections.Generic;
using System.Linq;
using Saxon.Api;
using Xunit;

namespace Saxon.Tests.Api
{
    public class XdmNodeAxisTest
    {
        /// <summary>
        /// Gives local names for elements and the kind name for other nodes, comma-separated, in
        /// the order the enumerator yields them.
        /// </summary>
        private static string names(XdmNode node, XdmAxis axis)
        {
            List<string> seen = new List<string>();
            IEnumerator<XdmNode> e = node.EnumerateAxis(axis);
            while (e.MoveNext())
            {
                seen.Add(e.Current.NodeKind == XdmNodeKind.Element ? e.Current.NodeName.LocalName : e.Current.NodeKind.ToString());
            }
            return string.Join(",", seen);
        }

        [Fact]
        public void EnumeratesEachAxisInAxisOrder()
        {
            XdmNode doc = XdmNodeTest.build("<a><b><c/></b><d/><e/></a>");
            XdmNode a = doc.Children().First();
            XdmNode b = a.Children().First();
            XdmNode c = b.Children().First();
            Assert.Equal("b,d,e", names(a, XdmAxis.Child));
            Assert.Equal("b,c,d,e", names(a, XdmAxis.Descendant));
            // Ancestors run outward from the parent and end with the document node.
            Assert.Equal("b,a,Document", names(c, XdmAxis.Ancestor));
            Assert.Equal("d,e", names(b, XdmAxis.FollowingSibling));
            // EnumerateAxis refuses the namespace axis with ArgumentException.
            Assert.Throws<System.ArgumentException>(() => a.EnumerateAxis(XdmAxis.Namespace));
        }
    }
}
