using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Functions
{
    public class SpecificFunctionTypeTest
    {
        private static FunctionItem Fn(params SequenceType[] argsAndResult) =>
            new CallableFunction((c, a) => EmptySequence.INSTANCE, new SpecificFunctionType(argsAndResult));

        [Fact]
        public void MatchingIsContravariantInArgumentsAndCovariantInResult()
        {
            SpecificFunctionType required = new SpecificFunctionType(
                new[] { SequenceType.SINGLE_INTEGER }, SequenceType.OPTIONAL_ITEM);
            Assert.Equal("function(xs:integer) as item()?", required.ToString());

            // A function accepting any atomic value and returning one string may stand in for it.
            Assert.True(required.matches(Fn(SequenceType.SINGLE_ATOMIC, SequenceType.SINGLE_STRING)));
            // One that needs a string argument cannot accept the integer it will be given.
            Assert.False(required.matches(Fn(SequenceType.SINGLE_STRING, SequenceType.SINGLE_STRING)));
            // One that may return several items breaks the promised cardinality.
            Assert.False(required.matches(Fn(SequenceType.SINGLE_INTEGER, SequenceType.ANY_SEQUENCE)));
            // Arity must agree.
            Assert.False(required.matches(Fn(SequenceType.SINGLE_INTEGER, SequenceType.SINGLE_INTEGER, SequenceType.OPTIONAL_ITEM)));
            Assert.False(required.matches(BooleanValue.TRUE));
            Assert.True(AnyFunctionType.INSTANCE.matches(Fn(SequenceType.ANY_SEQUENCE)));
        }

        [Fact]
        public void FunctionNamesAreKeyedByArity()
        {
            StructuredQName name = new StructuredQName("fn", NamespaceUri.FN, "concat");
            Assert.Equal(new SymbolicName.F(name, 2), new SymbolicName.F(new StructuredQName("", NamespaceUri.FN, "concat"), 2));
            Assert.NotEqual(new SymbolicName.F(name, 2), new SymbolicName.F(name, 3));
            Assert.Equal("Q{" + NamespaceUri.FN + "}concat#3", new SymbolicName.F(name, 3).ToString());
        }
    }
}
