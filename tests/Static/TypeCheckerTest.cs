using Saxon.Ejava.util.function;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Static
{
    public class TypeCheckerTest
    {
        private static readonly Configuration Config = new Configuration();
        private static readonly ExpressionVisitor Visitor = new ExpressionVisitor(Config);
        private static readonly Supplier<RoleDiagnostic> Arg = () => new RoleDiagnostic(RoleDiagnostic.FUNCTION, "fn:f", 1);
        private static readonly Supplier<RoleDiagnostic> Var = () => new RoleDiagnostic(RoleDiagnostic.VARIABLE, "v", 0, "XTTE0570");

        private static Expression Check(Expression e, SequenceType t, Supplier<RoleDiagnostic> role) =>
            new TypeChecker().staticTypeCheck(e, t, role, Visitor);

        [Fact]
        public void StaticVerdicts()
        {
            Literal one = Literal.makeLiteral(new Int64Value(1));
            Assert.Same(one, Check(one, SequenceType.SINGLE_ATOMIC, Arg));
            Assert.Same(one, Check(one, BuiltInAtomicType.DECIMAL.oneOrMore(), Arg));

            XPathException e1 = Assert.Throws<XPathException>(() => Check(Literal.makeEmptySequence(), SequenceType.SINGLE_INTEGER, Arg));
            Assert.Equal("XPTY0004", e1.getErrorCodeQName().getLocalPart());
            Assert.True(e1.isStaticError() && e1.isTypeError());
            Assert.Equal("An empty sequence is not allowed as the second argument of fn:f()", e1.Message);

            XPathException e2 = Assert.Throws<XPathException>(() => Check(one, SequenceType.SINGLE_STRING, Var));
            Assert.Equal("XTTE0570", e2.getErrorCodeQName().getLocalPart());
            Assert.Contains("value of variable $v is xs:string", e2.Message);
        }

        [Fact]
        public void RunTimeChecks()
        {
            XPathContext context = new Controller(Config).newXPathContext();
            Expression two = Literal.makeLiteral(SequenceTool.fromItems(new Int64Value(1), new Int64Value(2)));
            Expression c = Check(two, BuiltInAtomicType.INTEGER.zeroOrMore(), Arg);
            Assert.Same(two, c);
            c = Check(two, SequenceType.OPTIONAL_ITEM, Arg);
            Assert.IsType<CardinalityChecker>(c);
            XPathException e1 = Assert.Throws<XPathException>(() => SequenceTool.toGroundedValue(c.iterate(context)));
            Assert.Equal("A sequence of more than one item is not allowed as the second argument of fn:f()", e1.Message);
            Assert.Throws<XPathException>(() => c.evaluateItem(context));

            Expression mixed = Literal.makeLiteral(SequenceTool.fromItems(new Int64Value(1), new StringValue("x")));
            c = Check(mixed, BuiltInAtomicType.INTEGER.oneOrMore(), Arg);
            SequenceIterator iter = c.iterate(context);
            Assert.Equal(1L, ((Int64Value)iter.next()).longValue());
            XPathException e2 = Assert.Throws<XPathException>(() => iter.next());
            Assert.True(e2.isTypeError());
            Assert.Contains("is xs:integer; supplied value has item type xs:string", e2.Message);
        }
    }
}
