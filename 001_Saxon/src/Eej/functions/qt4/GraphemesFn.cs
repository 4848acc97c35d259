/*
 * Splits a string into its grapheme clusters using an ICU character break iterator and returns
 * them lazily as a sequence of strings; an empty or absent string yields the empty sequence.
 */
using ICU4N.Text;
using Saxon.Ejava.io;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

public class GraphemesFn : SystemFunction {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        var s = (StringValue)arguments[0].head();
        if (s == null || s.isEmpty()) {
            return EmptySequence.INSTANCE;
        }

        var breakIterator = BreakIterator.GetCharacterInstance();
        var chars = s.getStringValue();
        breakIterator.SetText(chars);

        SequenceIterator iter = new GraphemeIterator(chars, breakIterator);
        return new LazySequence(iter);
    }


    /// <summary>
    /// Walks the break boundaries: start holds the previous boundary, and each next() takes the
    /// following boundary and returns the text between them, so "ab" yields "a" then "b"; reaching
    /// Done ends the sequence.
    /// </summary>
    private class GraphemeIterator: SequenceIterator , Closeable
    {
        private readonly BreakIterator breakIterator;
        private readonly string input;
        private int start;

        public GraphemeIterator(string input, BreakIterator breakIterator)
        {
            this.breakIterator = breakIterator;
            this.input = input;
            start = breakIterator.First();
        }

        public Item next()
        {
            int end = breakIterator.Next();
            if (end == BreakIterator.Done)
            {
                return null;
            }
            var result = new StringValue(input.Substring(start, end - start));
            start = end;

            return result;
        }

        public virtual void close()
        {
        }
    }
}
