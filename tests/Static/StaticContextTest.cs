using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Static
{
    public class StaticContextTest
    {
        private class Context : AbstractStaticContext
        {
            public Context(Configuration config) : base(config) { }

            public override NamespaceResolver getNamespaceResolver() => NamespaceMap.of("p", NamespaceUri.of("urn:p"));
        }

        [Fact]
        public void ExpressionsRetainTheStaticContextAndWarningsReachTheHandler()
        {
            Context env = new Context(new Configuration());
            env.setBaseURI("file:///base.xsl");
            env.setSchemaAware(true);
            List<string> warnings = new List<string>();
            env.setWarningHandler((message, code, loc) => warnings.Add(code + ":" + message));

            RetainedStaticContext rsc = ((StaticContext)env).makeRetainedStaticContext();
            env.setBaseURI("file:///later.xsl");
            Assert.Equal("file:///base.xsl", rsc.getStaticBaseUriString());
            Assert.Equal("urn:p", rsc.getURIForPrefix("p", false).ToString());
            Assert.True(rsc.getPackageData().isSchemaAware());
            Assert.Same(env.getConfiguration(), rsc.getConfiguration());

            // An expression without a context of its own uses its parent's.
            Literal child = Literal.makeLiteral(new StringValue("x"));
            UnaryWrapper parent = new UnaryWrapper(child);
            parent.setRetainedStaticContext(rsc);
            Assert.Same(rsc, child.getRetainedStaticContext());
            Assert.Same(rsc.getPackageData(), child.getPackageData());

            ExpressionVisitor visitor = ExpressionVisitor.make(env);
            visitor.issueWarning("first", "W1", null);
            visitor.setSuppressWarnings(true);
            visitor.issueWarning("second", "W2", null);
            Assert.Equal(new[] { "W1:first" }, warnings);
        }

        private class UnaryWrapper : UnaryExpression
        {
            public UnaryWrapper(Expression b) : base(b) { }

            protected override OperandRole getOperandRole() => OperandRole.SAME_FOCUS_ACTION;

            public override Expression copy(RebindingMap rebindings) => new UnaryWrapper(getBaseExpression().copy(rebindings));
        }
    }
}
