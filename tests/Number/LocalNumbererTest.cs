using Saxon.Hej.expr.number;
using Saxon.Hej.lib;
using Saxon.Hej.str;
using Saxon.Impl.Overrides;
using System.Linq;
using Xunit;

namespace Saxon.Tests.Number
{
    public class LocalNumbererTest
    {
        private static string Format(Numberer n, long value, string picture, int groupSize = 0, string sep = null, string letterValue = null, string ordinal = null) =>
            n.format(value, StringView.of(picture), groupSize, sep, letterValue, ordinal);

        [Fact]
        public void FormatsDigitFamiliesWithPaddingGroupingAndOrdinalSuffixes()
        {
            Numberer n = new LocalNumberer("en", "US");
            // The seven-digit picture pads 1234 to 0001234, then grouping in threes gives
            // 0,001,234.
            Assert.Equal("0,001,234", Format(n, 1234, "0000001", 3, ","));
            // The output digit family follows the picture's digit, here Arabic-Indic one.
            Assert.Equal("\u0661\u0662\u0663", Format(n, 123, "\u0661"));
            Assert.Equal("7", Format(n, 7, "#"));
            // 11, 12 and 13 take "th" whatever their last digit; 21 and 102 follow their last
            // digit.
            Assert.Equal("1st 2nd 3rd 11th 12th 13th 21st 102nd", string.Join(" ",
                new long[] { 1, 2, 3, 11, 12, 13, 21, 102 }.Select(v => Format(n, v, "1", ordinal: "yes"))));
            // A negative value has no roman form and falls back to decimal with a minus sign.
            Assert.Equal("-5", Format(n, -5, "i"));
        }

        [Fact]
        public void FormatsRomanAndAlphabeticSequences()
        {
            Numberer n = new LocalNumberer("en", null);
            Assert.Equal("mcmxcix", Format(n, 1999, "i"));
            // 4444 uses four Ms, while 5000 is out of roman range and falls back to decimal.
            Assert.Equal("MMMMCDXLIV", Format(n, 4444, "I"));
            Assert.Equal("5000", Format(n, 5000, "I"));
            // Letters count in base 26 with no zero: 26 is z, 27 is aa, 52 is AZ, 702 is zz, 703
            // is aaa.
            Assert.Equal("z aa AZ zz aaa", string.Join(" ", Format(n, 26, "a"), Format(n, 27, "a"), Format(n, 52, "A"), Format(n, 702, "a"), Format(n, 703, "a")));
            // With letterValue "alphabetic", "i" is read as a letter sequence, so 3 gives c.
            Assert.Equal("c", Format(n, 3, "i", letterValue: "alphabetic"));
            // 0 has no alphabetic form and falls back to decimal.
            Assert.Equal("0", Format(n, 0, "a"));
        }

        [Fact]
        public void WritesWordsAndOrdinalWordsThroughIcuWithTheRequestedCase()
        {
            LocalNumberer n = new LocalNumberer("en", null);
            // defaultedLocale is null when the requested language is served, and non-null when a
            // fallback was used.
            Assert.Null(n.defaultedLocale());
            Assert.Equal("forty-two", Format(n, 42, "w"));
            Assert.Equal("ONE HUNDRED TWENTY-THREE", Format(n, 123, "W"));
            Assert.Equal("Twenty-First", Format(n, 21, "Ww", ordinal: "yes"));
            Assert.Equal("zweite", new LocalNumberer("de", null).toOrdinalWords("-e", 2, AbstractNumberer.LOWER_CASE));
            Assert.NotNull(new LocalNumberer("no-such-language-xx", null).defaultedLocale());
        }

        [Fact]
        public void LocalizerFactoryFallsBackToTheConfiguredLanguage()
        {
            Saxon.Hej.Configuration config = new Saxon.Hej.Configuration();
            config.setConfigurationProperty(Saxon.Api.FeatureKeys.DEFAULT_LANGUAGE, "fr");
            LocalizerFactory factory = new DotNetLocalizerFactory(config);
            // A null language takes the configured default language, fr.
            Assert.Equal("vingt-et-un", Format(factory.getNumberer(null, null), 21, "w"));
            Assert.Equal("twenty-one", Format(factory.getNumberer("en", "GB"), 21, "w"));
        }

        [Fact]
        public void EnglishNumbererWritesWordsWithItsOwnRules()
        {
            Numberer_en en = new Numberer_en();
            // Numberer_en puts "and" after hundreds and leaves tens and units unhyphenated until a
            // separator is set.
            Assert.Equal("one thousand and five", en.toWords("", 1005));
            Assert.Equal("two million three hundred and forty five thousand six hundred and seventy eight", en.toWords("", 2345678));
            en.setTensUnitsSeparatorCardinal("-");
            Assert.Equal("Ninety-Nine", en.toWords("", 99, AbstractNumberer.TITLE_CASE));
            Assert.Equal("twelfth twentieth one hundred and first", string.Join(" ",
                en.toOrdinalWords("", 12, AbstractNumberer.LOWER_CASE), en.toOrdinalWords("", 20, AbstractNumberer.LOWER_CASE), en.toOrdinalWords("", 101, AbstractNumberer.LOWER_CASE)));
            // The abbreviated month comes back padded with spaces to five characters.
            Assert.Equal("Sep  |Wednesday", en.monthName(9, 5, 3) + "|" + en.dayName(3, 1, 20));
        }
    }
}
