namespace Saxon.Hej.ma.arrays
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.z;

    /// <summary>
    /// Base for arrays that only need to supply get, arrayLength and members: every update copies
    /// the members into a new SimpleArrayItem.
    /// </summary>
    public abstract class AbstractArrayItem : ArrayItem
    {
        /// <summary>
        /// Every update below copies the members first, so the receiver is never changed and the
        /// new SimpleArrayItem owns its own list.
        /// </summary>
        private List<GroundedValue> copyMembers() => new List<GroundedValue>(members());

        /// <summary>
        /// index counts from zero, while checkSubscript is given the position from one: index 0 is
        /// passed as 1.
        /// </summary>
        public override ArrayItem put(int index, GroundedValue newValue)
        {
            List<GroundedValue> list = copyMembers();
            list[checkSubscript(index + 1L, list.Count)] = newValue;
            return new SimpleArrayItem(list);
        }

        public override ArrayItem append(GroundedValue newMember)
        {
            List<GroundedValue> list = copyMembers();
            list.Add(newMember);
            return new SimpleArrayItem(list);
        }

        public override ArrayItem concat(ArrayItem other)
        {
            List<GroundedValue> list = copyMembers();
            list.AddRange(other.members());
            return new SimpleArrayItem(list);
        }

        public override ArrayItem remove(int index)
        {
            List<GroundedValue> list = copyMembers();
            list.RemoveAt(checkSubscript(index + 1L, list.Count));
            return new SimpleArrayItem(list);
        }

        /// <summary>
        /// positions holds indices from zero; an index outside the array matches no member and is
        /// ignored, and a repeated index removes only once. For example, removing {0, 2, 9} from
        /// [a, b, c] leaves [b].
        /// </summary>
        public override ArrayItem removeSeveral(IntSet positions)
        {
            List<GroundedValue> list = new List<GroundedValue>();
            int i = 0;
            foreach (GroundedValue member in members())
            {
                if (!positions.contains(i++))
                {
                    list.Add(member);
                }
            }
            return new SimpleArrayItem(list);
        }

        /// <summary>
        /// start is inclusive and end exclusive, both from zero: subArray(1, 3) on [a, b, c, d]
        /// gives [b, c].
        /// </summary>
        public override ArrayItem subArray(int start, int end) =>
            new SimpleArrayItem(copyMembers().GetRange(start, end - start));

        /// <summary>
        /// position counts from zero and may equal the length, which appends; List.Insert throws
        /// for anything outside 0 to the length.
        /// </summary>
        public override ArrayItem insert(int position, GroundedValue member)
        {
            List<GroundedValue> list = copyMembers();
            list.Insert(position, member);
            return new SimpleArrayItem(list);
        }
    }
}
