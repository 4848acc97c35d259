namespace Saxon.Hej.ma.arrays
{
    using System.Collections.Generic;
    using System.Linq;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>An array whose members are single xs:string values, held as a list of strings; the list must not be changed once the array is made.</summary>
    public class StringArrayItem : AbstractArrayItem
    {
        public static readonly StringArrayItem EMPTY_ARRAY = new StringArrayItem(new List<UnicodeString>());

        private readonly IList<UnicodeString> strings;

        public StringArrayItem(IList<UnicodeString> strings)
        {
            this.strings = strings;
        }

        /// <summary>The member at the position (from zero); error FOAY0001 when out of range.</summary>
        public override GroundedValue get(int index) => new StringValue(strings[checkSubscript(index + 1L, strings.Count)]);

        public override int arrayLength() => strings.Count;

        public override IEnumerable<GroundedValue> members() => strings.Select(s => (GroundedValue)new StringValue(s));
    }
}
