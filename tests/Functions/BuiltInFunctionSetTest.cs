using System.Collections.Generic;
using Saxon.Eej.functions.qt4;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Functions
{
    public class BuiltInFunctionSetTest
    {
        private class TestSet : BuiltInFunctionSet
        {
            public TestSet()
            {
                // Argument 0 is any sequence, marked for inspection, with EMPTY as the result when
                // it is empty; argument 1 is exactly one function with no empty result.
                register("index-where", 2, e => e
                    .populate(() => new IndexWhere(), BuiltInAtomicType.INTEGER, STAR, 0)
                    .arg(0, AnyItemType.INSTANCE, STAR | INS, EMPTY)
                    .arg(1, AnyFunctionType.INSTANCE, ONE, null));
                // One registration covers arities 0 and 1; argument 0 is marked for transmission.
                register("void", 0, 1, e => e
                    .populate(() => new VoidFn(), AnyItemType.INSTANCE, CARD0, LATE)
                    .arg(0, AnyItemType.INSTANCE, STAR | TRA, null));
            }
        }

        private class OtherNamespaceSet : BuiltInFunctionSet
        {
            /// <summary>
            /// A set in another namespace, used to show that importing across namespaces is
            /// refused.
            /// </summary>
            public override NamespaceUri getNamespace() => NamespaceUri.SAXON;
        }

        private static Sequence Ints(params long[] values)
        {
            List<Item> items = new List<Item>();
            foreach (long v in values)
            {
                items.Add(Int64Value.makeIntegerValue(v));
            }
            return SequenceExtent.makeSequenceExtent(items);
        }

        [Fact]
        public void RegisteredFunctionIsCalledThroughSystemFunctionCall()
        {
            SystemFunction f = new TestSet().makeFunction("index-where", 2);
            Assert.Equal("fn:index-where#2", f.getDescription());
            // A function item taking one integer and returning a boolean.
            FunctionItem isEven = new CallableFunction(
                (c, args) => BooleanValue.get(((Int64Value)args[0].head()).longValue() % 2 == 0),
                new SpecificFunctionType(new[] { SequenceType.SINGLE_INTEGER, SequenceType.SINGLE_BOOLEAN }));
            Expression call = f.makeFunctionCall(Literal.makeLiteral(Ints(3, 4, 5, 6, 8).materialize()), Literal.makeLiteral(isEven));
            Assert.IsType<SystemFunctionCall>(call);
            Assert.True(call.isCallOn(typeof(SystemFunction)));
            Assert.False(call.isCallOn(typeof(VoidFn)));
            Assert.Same(BuiltInAtomicType.INTEGER, call.getItemType());
            Assert.Equal(StaticProperty.ALLOWS_ZERO_OR_MORE, call.getCardinality());

            XPathContext context = new Controller(new Configuration()).newXPathContext();
            // Positions start at 1: 4, 6 and 8 stand at positions 2, 4 and 5.
            Assert.Equal(new long[] { 2, 4, 5 }, Longs(call.iterate(context)));
            // Calling the function directly matches the compiled call.
            Assert.Equal(new long[] { 2, 4, 5 }, Longs(f.call(context, new[] { Ints(3, 4, 5, 6, 8), isEven }).iterate()));
        }

        private static long[] Longs(SequenceIterator iter)
        {
            List<long> result = new List<long>();
            for (Item i; (i = iter.next()) != null;)
            {
                result.Add(((Int64Value)i).longValue());
            }
            return result.ToArray();
        }

        [Fact]
        public void LookupIsByNameAndArityWithRangesAndImports()
        {
            TestSet set = new TestSet();
            // A range registers one entry per arity; the lower arity ignores the extra argument.
            Assert.Empty(set.getFunctionDetails("void", 0).argumentTypes);
            BuiltInFunctionSet.Entry void1 = set.getFunctionDetails("void", 1);
            Assert.Equal(OperandUsage.TRANSMISSION, void1.usage[0]);
            Assert.Equal(StaticProperty.ALLOWS_ZERO_OR_MORE, void1.argumentTypes[0].getCardinality());
            // Without a usage flag the usage follows from the type; flags are not part of the cardinality.
            BuiltInFunctionSet.Entry iw = set.getFunctionDetails("index-where", 2);
            Assert.Equal(OperandUsage.INSPECTION, iw.usage[0]);
            Assert.Equal(OperandUsage.INSPECTION, iw.usage[1]);
            Assert.Same(BuiltInFunctionSet.EMPTY, iw.resultIfEmpty[0]);
            // Argument 1 was registered with null, so it has no result for empty input.
            Assert.Null(iw.resultIfEmpty[1]);
            Assert.Equal(StaticProperty.EXACTLY_ONE, new TestSet().makeFunction("index-where", 2).getOperandRoles()[1].getRequiredType().getCardinality());

            // An unregistered arity gives null on lookup, while makeFunction for it raises
            // XPST0017.
            Assert.Null(set.getFunctionDetails("index-where", 1));
            XPathException e = Assert.Throws<XPathException>(() => set.makeFunction("index-where", 3));
            Assert.Equal("XPST0017", e.getErrorCodeQName().getLocalPart());
            Assert.Throws<XPathException>(() => set.makeFunction("unknown", 0));

            TestSet importer = new TestSet();
            // After importing, the other set's functions are found by name and arity.
            importer.importFunctionSet(set);
            Assert.IsType<VoidFn>(importer.makeFunction("void", 1));
            Assert.Throws<System.ArgumentException>(() => new OtherNamespaceSet().importFunctionSet(set));
        }

        [Fact]
        public void FunctionItemsHaveNoStringValueOrTypedValue()
        {
            SystemFunction f = new TestSet().makeFunction("void", 1);
            Assert.Equal(Genre.FUNCTION, f.getGenre());
            // Atomizing a function item is FOTY0013; its string value and effective boolean value
            // fail too, the first with an unchecked exception.
            Assert.Equal("FOTY0013", Assert.Throws<XPathException>(() => f.atomize()).getErrorCodeQName().getLocalPart());
            Assert.Throws<UncheckedXPathException>(() => ((Item)f).getStringValue());
            Assert.Throws<XPathException>(() => ((Item)f).effectiveBooleanValue());
        }
    }
}
