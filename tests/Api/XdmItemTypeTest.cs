using System;
using System.Linq;
using Saxon.Api;
using Xunit;

namespace Saxon.Tests.Api
{
    public class XdmItemTypeTest
    {
        [Fact]
        public void ItemTypesMatchAndSubsumeByKind()
        {
            XdmNode node = XdmNodeTest.build("<a/>").Children().Single();
            XdmAtomicValue atom = new XdmAtomicValue(1L);
            Assert.True(XdmAnyItemType.Instance.Matches(atom));
            // Subsumes holds when every item of the argument type also matches this type. So the
            // any-item type covers nodes, but not the reverse.
            Assert.True(XdmAnyItemType.Instance.Subsumes(XdmAnyNodeType.Instance));
            Assert.True(XdmAnyNodeType.Instance.Matches(node));
            Assert.False(XdmAnyNodeType.Instance.Matches(atom));
            Assert.True(XdmAnyNodeType.Instance.Subsumes(XdmAnyNodeType.Instance));
            Assert.False(XdmAnyNodeType.Instance.Subsumes(XdmAnyItemType.Instance));
            // The function type matches no node and subsumes only function types.
            Assert.False(XdmAnyFunctionType.Instance.Matches(node));
            Assert.False(XdmAnyFunctionType.Instance.Subsumes(XdmAnyNodeType.Instance));
            Assert.True(XdmAnyFunctionType.Instance.Subsumes(XdmAnyFunctionType.Instance));
            // '!' is not an occurrence indicator and is rejected.
            Assert.Throws<ArgumentException>(() => new XdmSequenceType(XdmAnyItemType.Instance, '!'));
        }
    }
}
