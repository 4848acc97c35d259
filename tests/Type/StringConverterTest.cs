using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Type
{
    public class StringConverterTest
    {
        /// <summary>
        /// Failures come back as a ValidationFailure result rather than being thrown.
        /// </summary>
        private static ConversionResult Convert(BuiltInAtomicType type, string s) =>
            type.getStringConverter(ConversionRules.DEFAULT).convertString(StringView.of(s));

        [Fact]
        public void StringsCastToNumericTypesByTheirLexicalRules()
        {
            // Surrounding whitespace is trimmed and leading zeros are dropped: " -012\n" becomes
            // -12.
            Assert.Equal("-12", ((AtomicValue)Convert(BuiltInAtomicType.INTEGER, " -012\n")).getStringValue());
            // A value beyond the 64-bit range becomes a BigIntegerValue.
            Assert.IsType<BigIntegerValue>(Convert(BuiltInAtomicType.INTEGER, "123456789012345678901234567890"));
            Assert.Equal(1.5e3, ((DoubleValue)Convert(BuiltInAtomicType.DOUBLE, "1.5E3")).getDoubleValue());
            // The converter accepts "+INF", while StringToDouble on its own throws for it.
            Assert.Equal(double.PositiveInfinity, ((DoubleValue)Convert(BuiltInAtomicType.DOUBLE, "+INF")).getDoubleValue());
            Assert.Equal(0.5f, ((FloatValue)Convert(BuiltInAtomicType.FLOAT, ".5")).getFloatValue());
            // The canonical form drops a trailing point: "2." gives "2".
            Assert.Equal("2", ((AtomicValue)Convert(BuiltInAtomicType.DECIMAL, "2.")).getStringValue());
            // An integer may not have a fraction, an exponent, a lone sign or hex notation.
            foreach (string bad in new[] { "", "1.5", "1e2", "+", "0x10" })
            {
                Assert.IsType<ValidationFailure>(Convert(BuiltInAtomicType.INTEGER, bad));
            }
            // A double rejects a bare point, a missing exponent, "Infinity", lowercase "inf", a
            // comma decimal and a space after the sign.
            foreach (string bad in new[] { ".", "1e", "Infinity", "inf", "1,5", "- 1" })
            {
                Assert.IsType<ValidationFailure>(Convert(BuiltInAtomicType.DOUBLE, bad));
            }
            // xs:decimal does not accept an exponent.
            Assert.IsType<ValidationFailure>(Convert(BuiltInAtomicType.DECIMAL, "1E3"));
            // A failure throws only once asAtomic is called, with code FORG0001.
            ValidationException e = Assert.Throws<ValidationException>(() => Convert(BuiltInAtomicType.DECIMAL, "abc").asAtomic());
            Assert.Equal("FORG0001", e.getErrorCodeQName().getLocalPart());
            Assert.Throws<Saxon.Ejava.lang.NumberFormatException>(() => StringToDouble.getInstance().stringToNumber(StringView.of("+INF")));
        }

        [Fact]
        public void IntegerSubtypesCheckTheirRange()
        {
            Assert.Equal(BuiltInAtomicType.BYTE, ((AtomicValue)Convert(BuiltInAtomicType.BYTE, "-128")).getItemType());
            Assert.IsType<ValidationFailure>(Convert(BuiltInAtomicType.BYTE, "128"));
            Assert.IsType<ValidationFailure>(Convert(BuiltInAtomicType.POSITIVE_INTEGER, "0"));
            Assert.IsType<ValidationFailure>(Convert(BuiltInAtomicType.NEGATIVE_INTEGER, "0"));
            // 4294967295 fits in a long, so an Int64Value is returned.
            Assert.IsType<Int64Value>(Convert(BuiltInAtomicType.UNSIGNED_INT, "4294967295"));
            // The unsignedLong maximum is 2^64 - 1 = 18446744073709551615, and one more fails.
            Assert.True(IntegerValue.checkBigRange(System.Numerics.BigInteger.Parse("18446744073709551615"), BuiltInAtomicType.UNSIGNED_LONG));
            Assert.False(IntegerValue.checkBigRange(System.Numerics.BigInteger.Parse("18446744073709551616"), BuiltInAtomicType.UNSIGNED_LONG));
            // long.MinValue lies outside xs:int but inside the unbounded xs:integer.
            Assert.False(IntegerValue.checkRange(long.MinValue, BuiltInAtomicType.INT));
            Assert.True(IntegerValue.checkRange(long.MinValue, BuiltInAtomicType.INTEGER));
        }

        [Fact]
        public void StringSubtypesNormalizeWhitespaceThenCheckSyntax()
        {
            // xs:token collapses runs of whitespace and trims both ends.
            Assert.Equal("a b", ((AtomicValue)Convert(BuiltInAtomicType.TOKEN, "  a \t b ")).getStringValue());
            // xs:normalizedString turns each tab, newline and CR into one space without
            // collapsing: "a\t\nb\r" gives "a  b ".
            Assert.Equal("a  b ", ((AtomicValue)Convert(BuiltInAtomicType.NORMALIZED_STRING, "a\t\nb\r")).getStringValue());
            // A colon is allowed in Name but not in NCName. A leading digit is allowed in NMTOKEN
            // but not in Name.
            Assert.IsType<ValidationFailure>(Convert(BuiltInAtomicType.NCNAME, "a:b"));
            Assert.IsType<StringValue>(Convert(BuiltInAtomicType.NAME, "a:b"));
            Assert.IsType<ValidationFailure>(Convert(BuiltInAtomicType.NAME, "1a"));
            Assert.IsType<StringValue>(Convert(BuiltInAtomicType.NMTOKEN, "1a"));
            Assert.IsType<StringValue>(Convert(BuiltInAtomicType.LANGUAGE, " en-GB "));
            // A subtag longer than eight characters is rejected.
            Assert.IsType<ValidationFailure>(Convert(BuiltInAtomicType.LANGUAGE, "en-toolongsubtag"));
        }

        [Fact]
        public void QNamesResolveTheirPrefixAndCompareByExpandedName()
        {
            NamespaceUri ns = NamespaceUri.of("http://example.com/ns");
            StringConverter converter = BuiltInAtomicType.QNAME.getStringConverter(ConversionRules.DEFAULT);
            QNameValue q = (QNameValue)converter.setNamespaceResolver(NamespaceMap.of("p", ns)).convertString(StringView.of(" p:local "));
            Assert.Equal("p:local", q.getStringValue());
            // QName equality compares namespace and local name and ignores the prefix.
            Assert.True(q.Equals(new QNameValue("other", ns, "local")));
            ValidationFailure undeclared = (ValidationFailure)converter.setNamespaceResolver(NamespaceMap.emptyMap()).convertString(StringView.of("q:local"));
            // An undeclared prefix fails with FONS0004.
            Assert.Equal("FONS0004", undeclared.getErrorCode());
            Assert.IsType<ValidationFailure>(converter.convertString(StringView.of("p:a:b")));
        }

        [Fact]
        public void CastsBetweenPrimitiveTypesFollowTheCastingTable()
        {
            ConversionRules rules = ConversionRules.DEFAULT;
            // Double to integer truncates toward zero: -3.9 gives -3.
            Assert.Equal("-3", Converter.convert(new DoubleValue(-3.9), BuiltInAtomicType.INTEGER, rules).getStringValue());
            XPathExceptionCode("FOCA0002", () => Converter.convert(DoubleValue.NaN, BuiltInAtomicType.INTEGER, rules));
            XPathExceptionCode("XPTY0004", () => Converter.convert(BooleanValue.TRUE, BuiltInAtomicType.HEX_BINARY, rules));
            Assert.Equal("1", Converter.convert(BooleanValue.TRUE, BuiltInAtomicType.DOUBLE, rules).getStringValue());
            // NaN casts to false.
            Assert.Same(BooleanValue.FALSE, Converter.convert(DoubleValue.NaN, BuiltInAtomicType.BOOLEAN, rules));
            // The two bytes 01 02 encode as "AQI=".
            Assert.Equal("AQI=", Converter.convert(new HexBinaryValue(StringView.of("0102")), BuiltInAtomicType.BASE64_BINARY, rules).getStringValue());
            AtomicValue b = Converter.convert(new StringValue("100"), BuiltInAtomicType.UNSIGNED_BYTE, rules);
            Assert.Equal(BuiltInAtomicType.UNSIGNED_BYTE, b.getItemType());
            // Casting between integer subtypes gives the target type.
            Assert.Equal(BuiltInAtomicType.SHORT, Converter.convert(b, BuiltInAtomicType.SHORT, rules).getItemType());
            // 300 is out of range for unsignedByte, so the cast fails with FORG0001.
            XPathExceptionCode("FORG0001", () => Converter.convert(new Int64Value(300), BuiltInAtomicType.UNSIGNED_BYTE, rules));
            // 0.1 gives "0.1" rather than the longer exact binary expansion; the float case below
            // gives the same.
            Assert.Equal("0.1", Converter.convert(new DoubleValue(0.1), BuiltInAtomicType.DECIMAL, rules).getStringValue());
            Assert.Equal("0.1", Converter.convert(new FloatValue(0.1f), BuiltInAtomicType.DECIMAL, rules).getStringValue());
            // An infinity cannot become a decimal, so the cast fails with FOCA0002.
            XPathExceptionCode("FOCA0002", () => Converter.convert(new FloatValue(float.NegativeInfinity), BuiltInAtomicType.DECIMAL, rules));
        }

        /// <summary>
        /// Asserts that the action throws an XPathException with the given local error code.
        /// </summary>
        private static void XPathExceptionCode(string code, System.Action action)
        {
            Saxon.Hej.trans.XPathException e = Assert.ThrowsAny<Saxon.Hej.trans.XPathException>(action);
            Assert.Equal(code, e.getErrorCodeQName().getLocalPart());
        }
    }
}
