using System;
using System.Linq;
using Saxon.Api;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Api
{
    public class XdmValueTest
    {
        [Fact]
        public void WrapChoosesTheMostSpecificClass()
        {
            // Wrap maps null to null, and the empty sequence to the shared XdmEmptySequence
            // instance.
            Assert.Null(XdmValue.Wrap(null));
            Assert.Same(XdmEmptySequence.Instance, XdmValue.Wrap(EmptySequence.INSTANCE));
            Assert.IsType<XdmAtomicValue>(XdmValue.Wrap(new Int64Value(3)));

            XdmValue seq = new XdmValue(new XdmItem[] { new XdmAtomicValue(1L), new XdmAtomicValue("s") });
            Assert.Equal(2, seq.Count);
            Assert.True(new XdmAtomicValue("s").Equals(seq.ItemAt(1)));
            Assert.Equal(new[] { "1", "s" }, seq.Select(i => i.ToString()));
            // ItemAt is zero-based, so an index equal to Count throws.
            Assert.Throws<IndexOutOfRangeException>(() => seq.ItemAt(2));
            // Simplify gives the item itself for a single item, and the empty instance for none.
            Assert.IsType<XdmAtomicValue>(new XdmValue(new XdmItem[] { new XdmAtomicValue(2L) }).Simplify());
            Assert.Same(XdmEmptySequence.Instance, new XdmValue(new XdmItem[0]).Simplify());
        }
    }
}
