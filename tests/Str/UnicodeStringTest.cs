using System;
using Saxon.Hej.str;
using Saxon.Hej.z;
using Xunit;

namespace Saxon.Tests.Str
{
    public class UnicodeStringTest
    {
        private const string Smiley = "\U0001F600";

        [Fact]
        public void CountsAndAddressesCodePointsAboveFFFFAsOne()
        {
            UnicodeString s = StringView.of("a" + Smiley + "b");
            Assert.Equal(3, s.length());
            Assert.Equal(0x1F600, s.codePointAt(1));
            Assert.Equal(Smiley, s.substring(1, 2).ToString());
            Assert.Equal(2, s.indexOf('b', 0));
            Assert.Equal(-1, s.indexOf('a', 1));
            UnicodeString tidy = s.tidy();
            Assert.IsType<Twine24>(tidy);
            Assert.Equal("a" + Smiley + "b", tidy.ToString());
            IntIterator it = StringTool.codePoints("\uD800x");
            Assert.Equal(0xD800, it.next());
            Assert.Equal('x', it.next());
            Assert.False(it.hasNext());
        }

        [Fact]
        public void EqualStringsAreEqualAndHashAlikeWhateverTheirForm()
        {
            UnicodeString[] forms =
            {
                StringView.of("abc"), new Twine8("abc"), Latin1.of("abc"), BMPString.of("abc"),
                new Twine8("xabcx").substring(1, 4), StringView.of("\u0101abc").substring(1).economize().substring(0),
                new UnicodeBuilder().append('a').append("b").append(new UnicodeChar('c')).toUnicodeString()
            };
            foreach (UnicodeString s in forms)
            {
                Assert.Equal(forms[0], s);
                Assert.Equal(forms[0].GetHashCode(), s.GetHashCode());
                Assert.Equal("abc", s.ToString());
            }
            Assert.IsType<Slice8>(forms[4]);
            Assert.Equal<UnicodeString>(EmptyUnicodeString.getInstance(), StringView.of(""));
            Assert.Equal<UnicodeString>(new UnicodeChar(0x1F600), StringView.of(Smiley));
            Assert.NotEqual<UnicodeString>(StringView.of("ab"), StringView.of("abc"));
            // Code point order puts U+1F600 after U+FFFF, where UTF-16 order would not.
            Assert.True(StringView.of(Smiley).compareTo(StringView.of("\uFFFF")) > 0);
            Assert.True(StringView.of("ab").compareTo(new Twine8("abc")) < 0);
            Assert.Equal(0, BMPString.of("abc").compareTo(new Twine8("abc")));
        }

        [Fact]
        public void BuildersChooseTheNarrowestFormAndSnapshotTheirContent()
        {
            UnicodeBuilder b = new UnicodeBuilder(1);
            Assert.True(b.isEmpty());
            b.append("x\u00E9");
            UnicodeString latin = b.toUnicodeString();
            b.append('\u0100');
            UnicodeString bmp = b.toUnicodeString();
            b.write(Smiley);
            Assert.IsType<Twine8>(latin);
            Assert.IsType<Twine16>(bmp);
            Assert.IsType<Twine24>(b.toUnicodeString());
            Assert.Equal("x\u00E9", latin.ToString());
            Assert.Equal("x\u00E9\u0100" + Smiley, b.ToString());
            b.clear();
            Assert.True(b.isEmpty());
            Assert.Same(EmptyUnicodeString.getInstance(), b.toUnicodeString());
            UnicodeString twine = TwineBuilder.make(2).append('_').append(0x1F600).append("_x").toUnicodeString();
            Assert.Equal(StringView.of("_" + Smiley + "_x"), twine);
        }

        [Fact]
        public void RejectsOutOfRangeAccessAndUnfitContent()
        {
            UnicodeString s = new Twine8("abc");
            Assert.Throws<ArgumentOutOfRangeException>(() => s.substring(2, 4));
            Assert.Throws<ArgumentOutOfRangeException>(() => s.substring(2, 1));
            Assert.Throws<IndexOutOfRangeException>(() => s.substring(1).codePointAt(2));
            Assert.Throws<ArgumentException>(() => new Twine8("\u0100"));
            Assert.Throws<ArgumentException>(() => BMPString.of(Smiley));
        }
    }
}
