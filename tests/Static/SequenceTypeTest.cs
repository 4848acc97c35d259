using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Static
{
    public class SequenceTypeTest
    {
        private static readonly TypeHierarchy Th = new TypeHierarchy(new Saxon.Hej.Configuration());

        [Fact]
        public void MatchingChecksEveryItemAndTheOccurrences()
        {
            Sequence none = EmptySequence.INSTANCE;
            Sequence one = new Int64Value(1);
            Sequence two = SequenceTool.fromItems(new Int64Value(1), new Int64Value(2));
            Sequence mixed = SequenceTool.fromItems(new Int64Value(1), new StringValue("x"));

            Assert.True(SequenceType.SINGLE_INTEGER.matches(one, Th));
            Assert.False(SequenceType.SINGLE_INTEGER.matches(none, Th));
            Assert.False(SequenceType.SINGLE_INTEGER.matches(two, Th));
            Assert.True(BuiltInAtomicType.INTEGER.oneOrMore().matches(two, Th));
            Assert.False(BuiltInAtomicType.INTEGER.oneOrMore().matches(none, Th));
            Assert.True(SequenceType.OPTIONAL_ITEM.matches(none, Th));
            Assert.True(SequenceType.ATOMIC_SEQUENCE.matches(mixed, Th));
            Assert.False(BuiltInAtomicType.INTEGER.zeroOrMore().matches(mixed, Th));
            SequenceType empty = SequenceType.makeSequenceType(AnyItemType.INSTANCE, StaticProperty.EMPTY);
            Assert.True(empty.matches(none, Th));
            Assert.False(empty.matches(one, Th));

            Assert.True(SequenceType.SINGLE_STRING.isSameType(BuiltInAtomicType.STRING.one(), Th));
            Assert.False(SequenceType.SINGLE_STRING.isSameType(SequenceType.OPTIONAL_STRING, Th));

            Assert.Equal("xs:string?", SequenceType.OPTIONAL_STRING.ToString());
            Assert.Equal("node()*", SequenceType.NODE_SEQUENCE.ToString());
            Assert.Equal("empty-sequence()", empty.ToString());
        }
    }
}
