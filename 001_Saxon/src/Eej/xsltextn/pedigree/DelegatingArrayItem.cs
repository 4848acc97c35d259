/*
 * Base for array items that wrap another array and forward each overridden operation to it, so
 * that subclasses can add behaviour around it. Operations that build a new array, such as put,
 * append or remove, return the wrapped array's result, which is not itself a wrapper, so whatever
 * a subclass attaches is not carried into the new array.
 */
using Saxon.Hej.ma.arrays;
using Saxon.Hej.om;
using Saxon.Hej.z;
using System.Collections.Generic;

namespace Saxon.Eej.xsltextn.pedigree
{
    public abstract class DelegatingArrayItem : AbstractArrayItem
    {
        private readonly ArrayItem _base;

        public DelegatingArrayItem(ArrayItem @base) => _base = @base;

        public override GroundedValue get(int index) => _base.get(index);

        public override GroundedValue getIfPresent(int index) => _base.getIfPresent(index);

        public override ArrayItem put(int index, GroundedValue newValue)
        {
            return _base.put(index, newValue);
        }

        public override int arrayLength() => _base.arrayLength();

        public override bool isEmpty() => _base.isEmpty();

        public override IEnumerable<GroundedValue> members() => _base.members();

        public override ArrayItem append(GroundedValue newMember)
        {
            return _base.append(newMember);
        }

        public override ArrayItem concat(ArrayItem other) => _base.concat(other);

        public override ArrayItem remove(int index) => _base.remove(index);

        public override ArrayItem removeSeveral(IntSet positions) => _base.removeSeveral(positions);

        public override ArrayItem subArray(int start, int end) => _base.subArray(start, end);

        public override ArrayItem insert(int position, GroundedValue member) => _base.insert(position, member);

        /// <summary>
        /// Virtual, so subclasses can change what is reported as the wrapped array.
        /// </summary>
        public virtual ArrayItem getBaseItem() => _base;
    }
}
