using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.trans.rules;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using Xunit;
using static Saxon.Tests.Xslt.XsltTestSupport;

namespace Saxon.Tests.Xslt
{
    public class XsltRuntimeTest
    {
        private static Component.M ModeComponent(Mode mode) =>
            (Component.M)Component.makeComponent(mode, Visibility.PUBLIC, VisibilityProvenance.DEFAULTED, null, null);

        private static void AddRule(SimpleMode mode, Pattern p, int precedence, double priority, int sequence, Expression body)
        {
            TemplateRule t = new TemplateRule();
            t.setMatchPattern(p);
            t.setBody(body);
            mode.addRule(p, t, precedence, 0, priority, sequence, 0);
        }

        [Fact]
        public void ApplyTemplatesChoosesRulesByPrecedencePriorityAndPositionAndFallsBackOnBuiltInRules()
        {
            SimpleMode main = new SimpleMode(Mode.UNNAMED_MODE_NAME), m = new SimpleMode(QN("m"));
            m.setBuiltInRuleSet(ShallowCopyRuleSet.getInstance());
            AddRule(main, Elem("a"), 1, 0, 0, Element("A", new NextMatch()));
            AddRule(main, Elem("a"), 0, 5, 1, Text("low"));
            AddRule(main, Elem("b"), 1, 0.5, 2, Element("B",
                new ComputedAttribute(new StringLiteral("n"), null, new ContextItemExpression()),
                new ApplyTemplates(Children(), false, false, ModeComponent(m))));
            AddRule(main, Elem("b"), 1, 0, 3, Text("b0"));
            AddRule(main, Elem("c"), 1, 0, 4, Text("c4"));
            AddRule(main, Elem("c"), 1, 0, 5, Text("c5"));
            AddRule(m, new NodeTestPattern(NodeKindType.TEXT), 0, 0, 0, Text("t"));
            NodeInfo doc = Doc("<r><a>1</a><b>2<i>x</i></b><c>3</c></r>");
            Assert.Equal("<A>low</A><B n=\"2x\">t<i>t</i></B>c5", Transform((c, r) =>
            {
                c.setInitialMode(ModeComponent(main));
                c.applyTemplates(doc, r);
            }));

            SimpleMode failing = new SimpleMode(QN("f"));
            failing.setBuiltInRuleSet(FailRuleSet.getInstance());
            XPathException e = Assert.Throws<XPathException>(() => Transform((c, r) =>
            {
                c.setInitialMode(ModeComponent(failing));
                c.applyTemplates(doc, r);
            }));
            Assert.Equal("XTDE0555", e.getErrorCodeQName().getLocalPart());
        }

        [Fact]
        public void CallTemplatePassesParametersAndTunnelParametersAndRecursesInTailPosition()
        {
            NamedTemplate t = new NamedTemplate(QN("countdown"));
            LocalParam n = new LocalParam(), sep = new LocalParam();
            n.setVariableQName(QN("n"));
            n.setRequiredParam(true);
            n.setSlotNumber(0);
            sep.setVariableQName(QN("sep"));
            sep.setTunnel(true);
            sep.setSelectExpression(new StringLiteral("?"));
            sep.setSlotNumber(1);
            CallTemplate recurse = new CallTemplate(t, true);
            recurse.setActualParameters(new[] { new WithParam(QN("n"),
                new ArithmeticExpression(new LocalVariableReference(n), OperatorSymbol.MINUS, Literal.makeLiteral(new Int64Value(1))), false) },
                WithParam.EMPTY_ARRAY);
            t.setBody(new Block(new Expression[] { n, sep, new Choose(
                new Expression[] { new CompareToIntegerConstant(new LocalVariableReference(n), OperatorSymbol.FGT, 0) },
                new Expression[] { new Block(new Expression[] {
                    new ValueOf(new LocalVariableReference(n), false, false), new ValueOf(new LocalVariableReference(sep), false, false), recurse }) }) }));
            t.setStackFrameMap(new SlotManager(2));

            string Run(long start, bool tunnel)
            {
                return Transform((c, r) =>
                {
                    ParameterSet ps = new ParameterSet(), ts = new ParameterSet();
                    ps.put(QN("n"), new Int64Value(start), false);
                    ts.put(QN("sep"), new StringValue(","), false);
                    c.setInitialTemplateParameters(ps, false);
                    c.setInitialTemplateParameters(tunnel ? ts : null, true);
                    c.callTemplate(t, r);
                });
            }
            Assert.Equal("3,2,1,", Run(3, true));
            Assert.Equal("2?1?", Run(2, false));
            Assert.EndsWith("3,2,1,", Run(100000, true));
            XPathException e = Assert.Throws<XPathException>(() => Transform((c, r) => c.callTemplate(t, r)));
            Assert.Equal("XTDE0700", e.getErrorCodeQName().getLocalPart());
        }
    }
}
