using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Number
{
    public class FormatNumberTest
    {
        [Fact]
        public void CallFormatsTheFirstArgumentAndRejectsUndeclaredDecimalFormats()
        {
            FormatNumber fn = new FormatNumber();
            StringValue picture = new StringValue("#,##0.0");
            // The first argument is formatted with the default decimal format when no third
            // argument is given.
            Assert.Equal("1,234.5", ((StringValue)fn.call(null, new Sequence[] { new DoubleValue(1234.5), picture })).getUnicodeStringValue().ToString());
            // An empty first argument gives NaN, and an empty third argument selects the default
            // format.
            Assert.Equal("NaN", ((StringValue)fn.call(null, new Sequence[] { EmptySequence.getInstance(), picture, EmptySequence.getInstance() })).getUnicodeStringValue().ToString());
            // Naming a decimal format that was never declared raises FODF1280.
            XPathException e = Assert.Throws<XPathException>(() => fn.call(null, new Sequence[] { new DoubleValue(1), picture, new StringValue("fmt") }));
            Assert.Equal("FODF1280", e.getErrorCodeQName().getLocalPart());
        }
    }
}
