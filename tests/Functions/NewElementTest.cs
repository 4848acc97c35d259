using System.Linq;
using Saxon.Api;
using Saxon.Eej.functions.extfn;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Functions
{
    public class NewElementTest
    {
        private class Context : AbstractStaticContext
        {
            public Context(Configuration config) : base(config) { }

            public override NamespaceResolver getNamespaceResolver() => NamespaceMap.of("p", NamespaceUri.of("urn:p"));
        }

        [Fact]
        public void BuildsAParentlessElementFromNameAndContent()
        {
            Configuration config = new Configuration();
            Context env = new Context(config);
            env.setBaseURI("file:///base.xsl");
            NewElement f = new NewElement();
            f.setRetainedStaticContext(((StaticContext)env).makeRetainedStaticContext());
            XPathContext context = new Controller(config).newXPathContext();
            Sequence content = SequenceExtent.makeSequenceExtent(new Item[] { new StringValue("a"), Int64Value.makeIntegerValue(1) });
            NodeInfo e = f.call(context, new Sequence[] { new StringValue("p:e"), content });
            Assert.Equal(Saxon.Hej.type.Type.ELEMENT, e.getNodeKind());
            Assert.Null(e.getParent());
            Assert.Equal("urn:p", e.getNamespaceUri().ToString());
            Assert.Equal("e", e.getLocalPart());
            Assert.Equal("a 1", e.getStringValue());

            XPathException unbound = Assert.Throws<XPathException>(() => f.call(context, new Sequence[] { new StringValue("q:e"), EmptySequence.getInstance() }));
            Assert.Equal("FONS0004", unbound.getErrorCodeQName().getLocalPart());
        }
    }
}
