/*
 * Freezes the state of a regex iterator at one moment, namely whether the current item matched and
 * the text of every captured group, so it can be read back later through the RegexIterator
 * interface while ManualIterator supplies the item itself.
 */
using Saxon.Ejava.lang;
using Saxon.Hej.regex;
using Saxon.Hej.str;
using Saxon.Hej.tree.iter;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream
{
    public class ManualRegexIterator : ManualIterator, RegexIterator
    {
        private readonly bool currentItemMatches;
        private readonly UnicodeString[] groups;

        public ManualRegexIterator(RegexIterator @base)
        {
            currentItemMatches = @base.isMatching();
            // The extra slot holds group 0, the whole match; a base with 2 groups has indices 0, 1
            // and 2 copied.
            groups = new UnicodeString[@base.getNumberOfGroups() + 1];
            for (int i = 0; i < groups.Length; i++)
            {
                groups[i] = @base.getRegexGroup(i);
            }
        }

        public override StringValue next()
        {
            return (StringValue)base.next();
        }

        public int getNumberOfGroups()
        {
            return groups.Length;
        }

        public bool isMatching()
        {
            return currentItemMatches;
        }

        public UnicodeString getRegexGroup(int number)
        {
            // Any index outside the copied range, negative ones included, yields the empty string
            // rather than an exception.
            if (number >= 0 && number < groups.Length)
            {
                return groups[number];
            }
            return EmptyUnicodeString.getInstance();
        }

        public void processMatchingSubstring(RegexMatchHandler action)
        {
            throw new UnsupportedOperationException();
        }
    }
}
