namespace Saxon.Hej.z
{
    /// <summary>A set of ints. Sets are equal when they hold the same members, whatever their implementation.</summary>
    public abstract class IntSet
    {
        public abstract int size();

        public abstract bool contains(int value);

        /// <summary>Adds a value; returns true if it was not already present.</summary>
        public abstract bool add(int value);

        public abstract IntIterator iterator();

        public virtual bool isEmpty()
        {
            return size() == 0;
        }

        /// <summary>Returns a mutable set with the same members, independent of this one.</summary>
        public virtual IntSet copy()
        {
            // Always an IntHashSet, so copies of immutable sets can be modified.
            IntHashSet result = new IntHashSet(size());
            result.addAll(this);
            return result;
        }

        public virtual IntSet union(IntSet other)
        {
            // Even the shortcuts return copies, so the result never shares storage with either
            // operand.
            if (other.isEmpty())
            {
                return copy();
            }
            if (isEmpty())
            {
                return other.copy();
            }
            // The capacity is an upper bound; members in both sets are stored once.
            IntHashSet result = new IntHashSet(size() + other.size());
            result.addAll(this);
            result.addAll(other);
            return result;
        }

        public virtual IntSet intersect(IntSet other)
        {
            // Probing the larger set from the smaller keeps the loop to the smaller size; on a tie
            // this set is iterated.
            IntSet small = size() <= other.size() ? this : other;
            IntSet large = small == this ? other : this;
            IntHashSet result = new IntHashSet(small.size());
            IntIterator it = small.iterator();
            while (it.hasNext())
            {
                int v = it.next();
                if (large.contains(v))
                {
                    result.add(v);
                }
            }
            return result;
        }

        public virtual bool intersects(IntSet other)
        {
            IntSet small = size() <= other.size() ? this : other;
            IntSet large = small == this ? other : this;
            IntIterator it = small.iterator();
            while (it.hasNext())
            {
                if (large.contains(it.next()))
                {
                    return true;
                }
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            // Equal sizes, plus every member of this found in other, mean the same members,
            // because neither set holds duplicates.
            if (!(obj is IntSet other) || other.size() != size())
            {
                return false;
            }
            IntIterator it = iterator();
            while (it.hasNext())
            {
                if (!other.contains(it.next()))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            // A sum of per-member terms, so the result does not depend on iteration order, and
            // sets equal under Equals but of different classes hash alike. The empty set hashes to
            // the seed.
            int h = 0x3c2e7a15;
            IntIterator it = iterator();
            while (it.hasNext())
            {
                h += it.next() * unchecked((int)0x9e3779b1);
            }
            return h;
        }

        /// <summary>
        /// Needs a mutable receiver; members already present are skipped by add.
        /// </summary>
        internal void addAll(IntSet other)
        {
            IntIterator it = other.iterator();
            while (it.hasNext())
            {
                add(it.next());
            }
        }

        /// <summary>
        /// Members in iterator order, comma-separated without spaces; the empty set gives "{}".
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder("{");
            IntIterator it = iterator();
            while (it.hasNext())
            {
                sb.Append(it.next());
                if (it.hasNext())
                {
                    sb.Append(',');
                }
            }
            return sb.Append('}').ToString();
        }
    }
}
