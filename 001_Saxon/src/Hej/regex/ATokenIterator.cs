namespace Saxon.Hej.regex
{
    using System.Text.RegularExpressions;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>
    /// The substrings of an input between the matches of a .NET regex, as xs:string values: none for a
    /// zero-length input, and zero-length tokens where a match starts or ends the input or two matches meet.
    /// </summary>
    public class ATokenIterator : AtomicIterator
    {
        private readonly string input;
        private Match match;
        private int position;
        private bool done;

        public ATokenIterator(Regex regex, string input)
        {
            this.input = input;
            done = input.Length == 0;
            if (!done)
            {
                match = regex.Match(input);
            }
        }

        public AtomicValue next()
        {
            if (done)
            {
                return null;
            }
            string token;
            if (match.Success)
            {
                token = input.Substring(position, match.Index - position);
                position = match.Index + match.Length;
                match = match.NextMatch();
            }
            else
            {
                token = input.Substring(position);
                done = true;
            }
            return new StringValue(StringView.tidy(token));
        }
    }
}
