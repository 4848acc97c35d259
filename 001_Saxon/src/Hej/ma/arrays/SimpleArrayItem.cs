namespace Saxon.Hej.ma.arrays
{
    using System.Collections.Generic;
    using Saxon.Hej.om;

    /// <summary>An array held as a list of members; the list must not be changed once the array is made.</summary>
    public class SimpleArrayItem : AbstractArrayItem
    {
        public static readonly SimpleArrayItem EMPTY_ARRAY = new SimpleArrayItem(new List<GroundedValue>());

        private readonly IList<GroundedValue> memberList;

        public SimpleArrayItem(IList<GroundedValue> members)
        {
            memberList = members;
        }

        public static SimpleArrayItem of(GroundedValue[] members) => new SimpleArrayItem(members);

        /// <summary>An array with one member for each item the iterator delivers.</summary>
        public static SimpleArrayItem makeSimpleArrayItem(SequenceIterator input)
        {
            List<GroundedValue> list = new List<GroundedValue>();
            for (Item item; (item = input.next()) != null;)
            {
                list.Add(item);
            }
            return new SimpleArrayItem(list);
        }

        /// <summary>The member at the position (from zero); error FOAY0001 when out of range.</summary>
        public override GroundedValue get(int index) => memberList[checkSubscript(index + 1L, memberList.Count)];

        public override int arrayLength() => memberList.Count;

        public override IEnumerable<GroundedValue> members() => memberList;
    }
}
