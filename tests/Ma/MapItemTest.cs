using System.Collections.Generic;
using System.Linq;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.value;
using Singulink.Numerics;
using Xunit;

namespace Saxon.Tests.Ma
{
    public class MapItemTest
    {
        /// <summary>
        /// Keys are read in the order keyValuePairs yields them, so the order assertions below test
        /// iteration order.
        /// </summary>
        private static List<string> keys(MapItem map) => map.keyValuePairs().Select(p => p.key.getStringValue()).ToList();

        [Fact]
        public void NumericKeysAreTheSameKeyAcrossTypesAndNaNFindsNaN()
        {
            // Integer 1, double 1.0 and decimal 1 must find the same entry, and a NaN key is found
            // by a float NaN even though NaN never equals itself numerically.
            MapItem map = new ExtensibleMap(40).put(new Int64Value(1), new StringValue("one")).put(DoubleValue.NaN, new StringValue("nan"));
            Assert.Equal("one", map.get(new DoubleValue(1.0)).getStringValue());
            Assert.Equal("one", map.get(new BigDecimalValue(new BigDecimal(1, 0))).getStringValue());
            Assert.Equal("nan", map.get(new FloatValue(float.NaN)).getStringValue());
            // Putting 1.0 replaces the entry stored under integer 1 instead of adding one, so the
            // size stays 2.
            Assert.Equal(2, map.put(new DoubleValue(1.0), new StringValue("uno")).size());
            // 0.1 as a double is not exactly the decimal 0.1, so from 4.0 on they are different keys.
            MapItem tenth = new ExtensibleMap(40).put(new BigDecimalValue(new BigDecimal(1, -1)), EmptySequence.INSTANCE);
            Assert.Null(tenth.get(new DoubleValue(0.1)));
            // SingleEntryMap follows the same rule, so integer 2 is found by double 2.0.
            Assert.NotNull(new SingleEntryMap(new Int64Value(2), EmptySequence.INSTANCE, 40).get(new DoubleValue(2.0)));
        }

        [Fact]
        public void UpdatesLeaveTheOriginalUnchangedAndKeepInsertionOrder()
        {
            // Each put returns a new map; the earlier maps are asserted unchanged below.
            MapItem single = EmptyMap.INSTANCE_40.put(new StringValue("a"), Int64Value.PLUS_ONE);
            MapItem two = single.put(new StringValue("b"), Int64Value.ZERO);
            // Replacing an existing key keeps its first position, so "a" still comes before "b".
            MapItem replaced = two.put(new StringValue("a"), Int64Value.MINUS_ONE);
            MapItem removed = replaced.remove(new StringValue("a"));
            Assert.Equal(new[] { "a" }, keys(single));
            Assert.Equal(new[] { "a", "b" }, keys(replaced));
            Assert.Equal("-1", replaced.get(new StringValue("a")).getStringValue());
            Assert.Equal("1", two.get(new StringValue("a")).getStringValue());
            Assert.Equal(new[] { "b" }, keys(removed));
            // Removing a key that is absent returns the very same instance.
            Assert.Same(removed, removed.remove(new StringValue("zz")));
            Assert.True(single.remove(new StringValue("a")).isEmpty());
        }

        [Fact]
        public void ShapedMapsKeepTheirShapeAndSparseOnesOmitNullSlots()
        {
            Shape shape = new Shape(new Twine8("x"), new Twine8("y"));
            // A null slot in a ShapedMap still counts as an entry, holding an empty value: size 2,
            // length 0.
            ShapedMap full = new ShapedMap(shape, new GroundedValue[] { Int64Value.PLUS_ONE, null });
            Assert.Equal(2, full.size());
            Assert.Equal(0, full.get(new StringValue("y")).getLength());
            // A SparseShapedMap treats a null slot as absent, so "y" is neither listed nor found.
            MapItem sparse = new SparseShapedMap(shape, new GroundedValue[] { Int64Value.PLUS_ONE, null });
            Assert.Equal(new[] { "x" }, keys(sparse));
            // Filling a slot that the shape already has keeps the sparse shaped type; the source
            // map stays without "y".
            MapItem filled = sparse.put(new StringValue("y"), Int64Value.ZERO);
            Assert.IsType<SparseShapedMap>(filled);
            Assert.Equal(new[] { "x", "y" }, keys(filled));
            Assert.Null(sparse.get(new StringValue("y")));
            // A key outside the shape is still accepted and comes after the shape's keys.
            MapItem grown = full.put(new StringValue("z"), Int64Value.ZERO);
            Assert.Equal(new[] { "x", "y", "z" }, keys(grown));
        }

        [Fact]
        public void StringMapBuilderCombinesRepeatedKeys()
        {
            StringMapBuilder builder = new StringMapBuilder(40);
            builder.put(new Twine8("k"), new StringValue("a"));
            builder.put(new Twine8("k"), new StringValue("b"));
            Assert.Equal("b", builder.getCompletedMap().get(new StringValue("k")).getStringValue());
            builder.setCombiner((existing, addition, context) => existing.concatenate(addition));
            builder.put(new Twine8("k"), new StringValue("c"));
            Assert.Equal(2, builder.getCompletedMap().get(new StringValue("k")).getLength());
        }

        [Fact]
        public void RecordTypeNeedsMandatoryFieldsAndRejectsOtherKeysUnlessExtensible()
        {
            RecordType closed = RecordType.nonExtensible(new RecordType.Field("a", SequenceType.SINGLE_INTEGER, false),
                new RecordType.Field("b", SequenceType.SINGLE_STRING, true));
            RecordType open = new RecordType(new[] { "a" }, new[] { SequenceType.SINGLE_INTEGER }, new string[0], true);
            MapItem a = new SingleEntryMap(new StringValue("a"), Int64Value.PLUS_ONE, 40);
            Assert.True(closed.matches(a));
            Assert.False(closed.matches(a.put(new StringValue("b"), Int64Value.ZERO)));
            Assert.False(closed.matches(a.put(new StringValue("c"), Int64Value.ZERO)));
            Assert.True(open.matches(a.put(new StringValue("c"), Int64Value.ZERO)));
            Assert.False(open.matches(EmptyMap.INSTANCE_40));
        }
    }
}
