using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.accum;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.pattern.qname;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Xunit;
using static Saxon.Tests.Xslt.XsltTestSupport;

namespace Saxon.Tests.Xslt
{
    public class XsltInstructionsTest
    {
        private class Env : AbstractStaticContext
        {
            public Env() : base(Config) { }

            public override NamespaceResolver getNamespaceResolver() => NamespaceMap.emptyMap();
        }

        private static readonly NodeInfo Data = Doc("<r><h c='x'/><p c='x'>1</p><h c='y'/><p c='x'>2</p><p c='y'>3</p></r>");

        private static NodeInfo R => (NodeInfo)Data.iterateChildAxis(null).next();

        private static Literal Int(long n) => Literal.makeLiteral(new Int64Value(n));

        [Fact]
        public void NodeConstructorsBuildCopiesElementsCommentsAndProcessingInstructions()
        {
            NodeInfo x = Doc("<x xmlns:n='urn:n' a='1'><y>t</y></x>");
            NodeInfo xe = (NodeInfo)x.iterateChildAxis(null).next();
            Expression body = new Block(new Expression[] {
                new Copy(null, false, true, new Block(new Expression[] { Text("c") })),
                new CopyOf(Children(), true, 0, null, false),
                new ComputedElement(new StringLiteral("p:e"), new StringLiteral("urn:e"), true, new Comment(new StringLiteral("a--b-"))),
                new ProcessingInstruction(new StringLiteral("pi"), new StringLiteral("  d?>"))
            });
            Assert.Equal("<x>c</x><y xmlns:n=\"urn:n\">t</y><p:e xmlns:p=\"urn:e\"><!--a- -b- --></p:e><?pi d? >?>", RunBody(body, xe));
            Assert.Equal("XTDE0890", Assert.Throws<XPathException>(() =>
                RunBody(new ProcessingInstruction(new StringLiteral("xml"), new StringLiteral("")), null)).getErrorCodeQName().getLocalPart());
            Assert.Equal("XTDE0820", Assert.Throws<XPathException>(() =>
                RunBody(new ComputedElement(new StringLiteral("1x"), null, true, Text("")), null)).getErrorCodeQName().getLocalPart());

            System.Collections.Generic.List<string> messages = new System.Collections.Generic.List<string>();
            XsltController mc = new XsltController(Config, new Executable(Config));
            mc.setMessageHandler(m => messages.Add(m.getStringValue() + (m.isTerminate() ? "!" : "")));
            Expression msg = new Block(new Expression[] { new MessageInstr(Text("hello"), null, null), Text("out"),
                new MessageInstr(Text("stop"), new StringLiteral("yes"), new StringLiteral("Q{urn:e}E1")) });
            Assert.Equal("E1", Assert.Throws<XPathException>(() => RunBody(msg, null, 0, mc)).getErrorCodeQName().getLocalPart());
            Assert.Equal(new[] { "hello", "stop!" }, messages);
            Assert.Equal(2, System.Linq.Enumerable.Sum(mc.getMessageCounters().Values));
        }

        [Fact]
        public void ForEachGroupFormsGroupsByKeyAndByStartingPattern()
        {
            Expression eachItem() => new ForEach(new CurrentGroupCall(), ValueOfDot());
            Expression byKey = new ForEachGroup(ChildElements(), Element("g", new ComputedAttribute(new StringLiteral("k"), null, new CurrentGroupingKeyCall()), eachItem()),
                ForEachGroup.GROUP_BY, Attr("c"), null, null);
            Assert.Equal("<g k=\"x\">12</g><g k=\"y\">3</g>", RunBody(byKey, R));
            ForEachGroup sorted = (ForEachGroup)byKey.copy(new RebindingMap());
            SortKeyDefinition descending = new SortKeyDefinition(new CurrentGroupingKeyCall());
            descending.setOrder(new StringLiteral("descending"));
            sorted.setSortKeyDefinitions(new SortKeyDefinitionList(new[] { descending }));
            Assert.Equal("<g k=\"y\">3</g><g k=\"x\">12</g>", RunBody(sorted, R));
            Expression starting = new ForEachGroup(ChildElements(), Element("g", eachItem()), ForEachGroup.GROUP_STARTING, Elem("h"), null, null);
            Assert.Equal("<g>1</g><g>23</g>", RunBody(starting, R));
            Expression adjacent = new ForEachGroup(ChildElements(), Element("g", eachItem()), ForEachGroup.GROUP_ADJACENT, Attr("c"), null, null);
            Assert.Equal("<g>1</g><g/><g>2</g><g>3</g>", RunBody(adjacent, R));
        }

        [Fact]
        public void MergeCombinesSourcesInKeyOrderAndGroupsEqualKeys()
        {
            Literal Ints(params long[] v) => Literal.makeLiteral(SequenceExtent.makeSequenceExtent(System.Array.ConvertAll(v, n => new Int64Value(n))));
            MergeInstr.MergeSource Source(string name, Literal rows) => new MergeInstr.MergeSource(name, null, null, rows,
                new SortKeyDefinitionList(new[] { new SortKeyDefinition(new ContextItemExpression()) }), null);
            MergeInstr merge = new MergeInstr(new[] { Source("a", Ints(1, 3, 5)), Source("b", Ints(2, 3)) },
                new Block(new Expression[] { ValueOfDot(), Text(";") }));
            Assert.Equal("1;2;3;5;", RunBody(merge, null));
            XPathContextMajor c = new XsltController(Config, new Executable(Config)).newXPathContext();
            Saxon.Hej.expr.sort.MergeGroupingIterator groups = merge.getGroupIterator(c);
            groups.next();
            groups.next();
            groups.next();
            Assert.Equal(2, groups.currentGroup().getLength());
            Assert.Equal(1, groups.currentGroup("b").getLength());
            Assert.Equal("XTDE2220", Assert.Throws<XPathException>(() =>
                RunBody(new MergeInstr(new[] { Source("a", Ints(2, 1)) }, ValueOfDot()), null)).getErrorCodeQName().getLocalPart());
        }

        [Fact]
        public void KeyFindsTheNodesWithTheValuesSought()
        {
            Env env = new Env();
            env.getPackageData().getKeyManager().addKeyDefinition(QN("k"),
                new KeyDefinition(new SymbolicName(StandardNames.XSL_KEY, QN("k")), Elem("p"), Attr("c"), null, null), false, Config);
            KeyFn key = new KeyFn();
            key.setRetainedStaticContext(((StaticContext)env).makeRetainedStaticContext());
            XPathContextMajor c = new XsltController(Config, new Executable(Config)).newXPathContext();
            c.setCurrentIterator(new Saxon.Hej.tree.iter.ManualIterator(R));
            Sequence found = key.call(c, new Sequence[] { new StringValue("k"), SequenceExtent.makeSequenceExtent(new[] { new StringValue("y"), new StringValue("x") }) });
            Assert.Equal("123", string.Concat(System.Linq.Enumerable.Select(found.materialize().asIterable(), i => i.getStringValue())));
            XPathException e = Assert.Throws<XPathException>(() => key.call(c, new Sequence[] { new StringValue("nokey"), new StringValue("x") }));
            Assert.Equal("XTDE1260", e.getErrorCodeQName().getLocalPart());
        }

        [Fact]
        public void IterateCarriesParametersToTheNextItemAndStopsAtBreak()
        {
            string Run(long limit)
            {
                LocalParam acc = new LocalParam();
                acc.setVariableQName(QN("acc"));
                acc.setSelectExpression(Int(0));
                acc.setSlotNumber(0);
                NextIteration next = new NextIteration();
                WithParam w = new WithParam(QN("acc"), new ArithmeticExpression(new LocalVariableReference(acc), OperatorSymbol.PLUS, new ContextItemExpression()), false);
                w.setSlotNumber(0);
                next.setParameters(new[] { w });
                Expression body = new Choose(new Expression[] { new CompareToIntegerConstant(new LocalVariableReference(acc), OperatorSymbol.FGT, limit), Literal.makeLiteral(BooleanValue.TRUE) },
                    new Expression[] { new BreakInstr(new ValueOf(new LocalVariableReference(acc), false, false)), next });
                IterateInstr iterate = new IterateInstr(new RangeExpression(Int(1), Int(5)), acc, body,
                    new Block(new Expression[] { Text("done:"), new ValueOf(new LocalVariableReference(acc), false, false) }));
                return RunBody(iterate, null, 1);
            }
            Assert.Equal("6", Run(5));
            Assert.Equal("done:15", Run(100));
        }

        [Fact]
        public void TryDiscardsTheOutputOfTheFailedTryAndCatchesMatchingErrorsOnly()
        {
            Expression failing() => new Block(new Expression[] { Text("partial"),
                new ValueOf(new ArithmeticExpression(Int(1), OperatorSymbol.IDIV, Int(0)), false, false) });
            TryCatch t = new TryCatch(failing());
            t.addCatchExpression(new LocalQNameTest("XTDE0000"), Text("wrong"));
            t.addCatchExpression(new LocalQNameTest("FOAR0001"), Text("caught"));
            Assert.Equal("caught", RunBody(t, null));
            TryCatch other = new TryCatch(failing());
            other.addCatchExpression(new LocalQNameTest("XTDE0000"), Text("wrong"));
            Assert.Equal("FOAR0001", Assert.Throws<XPathException>(() => RunBody(other, null)).getErrorCodeQName().getLocalPart());
            TryCatch fine = new TryCatch(Text("ok"));
            fine.addCatchExpression(AnyQNameTest.getInstance(), Text("caught"));
            Assert.Equal("ok", RunBody(fine, null));
        }

        [Fact]
        public void AccumulatorValuesAreComputedBeforeAndAfterEachNode()
        {
            Env env = new Env();
            Accumulator acc = new Accumulator();
            acc.setAccumulatorName(QN("count"));
            acc.setInitialValueExpression(Int(0));
            acc.getPreDescentRules().addRule(Elem("p"), new AccumulatorRule(
                new ArithmeticExpression(new SuppliedParameterReference(0), OperatorSymbol.PLUS, Int(1)), new SlotManager(1), false), 0, 0, 0, 0, 0);
            env.getPackageData().getAccumulatorRegistry().addAccumulator(acc);
            AccumulatorFn Fn(AccumulatorFn f)
            {
                f.setRetainedStaticContext(((StaticContext)env).makeRetainedStaticContext());
                return f;
            }
            XPathContextMajor c = new XsltController(Config, new Executable(Config)).newXPathContext();
            string At(AccumulatorFn f, NodeInfo node)
            {
                c.setCurrentIterator(new Saxon.Hej.tree.iter.ManualIterator(node));
                return f.call(c, new Sequence[] { new StringValue("count") }).head().getStringValue();
            }
            SequenceIterator children = R.iterateChildAxis(null);
            children.next();
            NodeInfo p1 = (NodeInfo)children.next();
            Assert.Equal("1", At(Fn(new AccumulatorFn.AccumulatorBefore()), p1));
            Assert.Equal("0", At(Fn(new AccumulatorFn.AccumulatorBefore()), R));
            Assert.Equal("3", At(Fn(new AccumulatorFn.AccumulatorAfter()), R));
            Assert.Equal("XTDE3340", Assert.Throws<XPathException>(() =>
                Fn(new AccumulatorFn.AccumulatorAfter()).call(c, new Sequence[] { new StringValue("none") })).getErrorCodeQName().getLocalPart());
        }

        [Fact]
        public void NumberComputesPlaceNumbersAndFormatsThem()
        {
            NodeInfo doc = Doc("<r><p/><p><q/><q/></p></r>");
            SequenceIterator ps = ((NodeInfo)doc.iterateChildAxis(null).next()).iterateChildAxis(null);
            ps.next();
            NodeInfo p2 = (NodeInfo)ps.next();
            SequenceIterator qs = p2.iterateChildAxis(null);
            qs.next();
            NodeInfo q2 = (NodeInfo)qs.next();
            string Num(Expression numbers, string format, NodeInfo node) =>
                RunBody(new ValueOf(new NumberSequenceFormatter(numbers, new StringLiteral(format), null, null, null, null), false, false), node);
            Assert.Equal("2", Num(new NumberInstruction(null, NumberInstruction.SINGLE, null, null, null), "1", p2));
            Assert.Equal("[B.2]", Num(new NumberInstruction(null, NumberInstruction.MULTI, new Saxon.Hej.pattern.UnionPattern(Elem("p"), Elem("q")), null, null), "[A.1]", q2));
            Assert.Equal("4", Num(new NumberInstruction(null, NumberInstruction.ANY, new Saxon.Hej.pattern.UnionPattern(Elem("p"), Elem("q")), null, null), "1", q2));
            Expression values = Literal.makeLiteral(SequenceExtent.makeSequenceExtent(new[] { new Int64Value(4), new Int64Value(1234) }));
            Assert.Equal("(iv|1,234)", RunBody(new ValueOf(new NumberSequenceFormatter(values, new StringLiteral("(i|1)"), Int(3), new StringLiteral(","), null, null), false, false), null));
            Assert.Equal("XTDE0980", Assert.Throws<XPathException>(() => Num(Int(-1), "1", null)).getErrorCodeQName().getLocalPart());
        }
    }
}
