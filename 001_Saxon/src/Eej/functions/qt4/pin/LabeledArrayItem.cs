/*
 * Wraps an array so that every member read from it comes back labeled, through
 * LabeledMapItem.adaptValue, which receives this array and the member's 1-based position.
 * Accessors convert the 0-based index to that position. remove, removeSeveral and subArray rebuild
 * a plain SimpleArrayItem from adapted members, so their results hold labeled members but are not
 * themselves LabeledArrayItems.
 */
using System.Collections.Generic;
using Saxon.Eej.xsltextn.pedigree;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Saxon.Hej.z;

namespace Saxon.Eej.functions.qt4.pin
{
    /// <summary>An array item representing an array that has been pinned to the XPath node tree, and which
    ///     therefore delivers labeled members</summary>
    public class LabeledArrayItem : DelegatingArrayItem, LabeledItem
    {
        /// <summary>
        /// Map describing this array's own label, returned by getLabel.
        /// </summary>
        internal MapItem label;

        /// <summary>Create a labeled array item</summary>
        /// <param name="base">the base array</param>
        /// <param name="label">the label</param>
        public LabeledArrayItem(ArrayItem @base, MapItem label) : base(@base)
        {
            this.label = label;
        }

        public Item getSubject()
        {
            return getBaseItem();
        }

        public static LabeledArrayItem makePinnedArrayItem(ArrayItem @base)
        {
            return new LabeledArrayItem(@base, LabelTool.PIN_LABEL);
        }

        public override GroundedValue @get(int index)
        {
            GroundedValue value = base.@get(index);
            // Indexes are 0-based but positions passed to the label are 1-based, so get(0) labels
            // the member with 1.
            return adaptValue(index + 1, value);
        }

        public override GroundedValue getIfPresent(int index)
        {
            GroundedValue value = base.getIfPresent(index);
            return adaptValue(index + 1, value);
        }

        public override IEnumerable<GroundedValue> members()
        {
            IList<GroundedValue> members = new List<GroundedValue>();
            int count = 0;
            // Members are adapted eagerly into a new list, counting from 1.
            foreach (GroundedValue member in getBaseItem().members())
            {
                members.Add(LabeledMapItem.adaptValue(this, Int64Value.makeIntegerValue(++count), member));
            }

            return members;
        }

        private GroundedValue adaptValue(int index, GroundedValue value)
        {
            return LabeledMapItem.adaptValue(this, Int64Value.makeIntegerValue(index), value);
        }

        public override ArrayItem remove(int index)
        {
            IList<GroundedValue> list = new List<GroundedValue>(arrayLength() - 1);
            int i = 0;
            foreach (GroundedValue member in getBaseItem().members())
            {
                // Members keep their original position numbers: removing index 1 from [a, b, c]
                // gives a labeled 1 and c labeled 3.
                if (i != index)
                {
                    list.Add(adaptValue(i + 1, member));
                }

                i++;
            }

            return new SimpleArrayItem(list);
        }

        public override ArrayItem removeSeveral(IntSet positions)
        {
            IList<GroundedValue> list = new List<GroundedValue>(arrayLength() - 1);
            int i = 0;
            foreach (GroundedValue member in getBaseItem().members())
            {
                // positions holds 0-based indexes, compared against i before the 1-based label is
                // made.
                if (!(positions.contains(i)))
                {
                    list.Add(adaptValue(i + 1, member));
                }

                i++;
            }

            return new SimpleArrayItem(list);
        }

        public override ArrayItem subArray(int start, int end)
        {
            IList<GroundedValue> list = new List<GroundedValue>(end - start);
            // Labels start at start + 1 so they match positions in the full array; subArray(2, 4)
            // labels its first member 3 and the next 4.
            int index = start + 1;
            foreach (GroundedValue member in base.subArray(start, end).members())
            {
                GroundedValue value = adaptValue(index, member);
                list.Add(value);
                index++;
            }

            return new SimpleArrayItem(list);
        }

        public override MapItem getLabel()
        {
            return label;
        }

        public override ArrayItem getBaseItem()
        {
            return base.getBaseItem();
        }

        public override string ToString()
        {
            // The ¶ prefix marks the text as coming from the labeled wrapper.
            return "¶" + getBaseItem().ToString();
        }
    }
}
