namespace Saxon.Hej.om
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.pattern.nodetest;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.value;

    /// <summary>
    /// Wraps an iterator to keep track of the current item and its position, and to give the
    /// length of the sequence (reading the rest of it into memory if the underlying iterator
    /// cannot tell).
    /// </summary>
    public class FocusTrackingIterator : FocusIterator, LookaheadIterator, GroundedIterator
    {
        private SequenceIterator @base;
        private Item curr;
        private int pos;
        private int last = -1;
        private int bufferedAfter = -1;
        private NodeInfo siblingNode;
        private NodeTest siblingTest;
        private int siblingPosition;

        public FocusTrackingIterator(SequenceIterator @base)
        {
            this.@base = @base;
        }

        public virtual SequenceIterator getUnderlyingIterator()
        {
            return @base;
        }

        public virtual Item next()
        {
            curr = @base.next();
            if (curr == null)
            {
                if (last == -1 && pos >= 0)
                {
                    last = pos;
                }
                pos = -1;
            }
            else
            {
                pos++;
            }
            return curr;
        }

        /// <summary>
        /// The position, counting from 1, of the node among itself and those of its preceding siblings
        /// that pass the test; counting stops at max. The last uncapped answer is remembered, so that
        /// asking for each node of a run of siblings in turn costs one step per node.
        /// </summary>
        public virtual int getSiblingPosition(NodeInfo node, NodeTest nodeTest, int max)
        {
            int count = 1;
            SequenceIterator preceding = node.iteratePrecedingSiblingAxis(nodeTest);
            for (Item p; count < max && (p = preceding.next()) != null; count++)
            {
                if (nodeTest == siblingTest && siblingNode != null && siblingNode.isSameNodeInfo((NodeInfo)p))
                {
                    count += siblingPosition;
                    break;
                }
            }
            if (count < max)
            {
                siblingNode = node;
                siblingTest = nodeTest;
                siblingPosition = count;
            }
            return global::System.Math.Min(count, max);
        }

        public virtual Item current()
        {
            return curr;
        }

        public virtual int position()
        {
            return pos;
        }

        public virtual bool supportsGetLength()
        {
            return true;
        }

        /// <summary>The length of the whole sequence; if the underlying iterator cannot tell, the rest is read into memory.</summary>
        public virtual int getLength()
        {
            if (last == -1)
            {
                if (bufferedAfter == -1 && SequenceTool.supportsGetLength(@base))
                {
                    last = SequenceTool.getLength(@base);
                }
                else
                {
                    bufferRest();
                    last = bufferedAfter + ((LastPositionFinder)@base).getLength();
                }
            }
            return last;
        }

        public virtual bool supportsHasNext()
        {
            return true;
        }

        /// <summary>True if there is a next item; if the underlying iterator cannot tell, the rest is read into memory.</summary>
        public virtual bool hasNext()
        {
            if (pos < 0)
            {
                return false;
            }
            if (!(@base is LookaheadIterator la && la.supportsHasNext()))
            {
                bufferRest();
            }
            return ((LookaheadIterator)@base).hasNext();
        }

        public virtual bool isActuallyGrounded()
        {
            return @base is GroundedIterator g && g.isActuallyGrounded();
        }

        /// <summary>The whole sequence if the underlying iterator is grounded, otherwise the items not yet read.</summary>
        public virtual GroundedValue materialize()
        {
            return isActuallyGrounded() ? ((GroundedIterator)@base).materialize() : getResidue();
        }

        public virtual GroundedValue getResidue()
        {
            return isActuallyGrounded() ? ((GroundedIterator)@base).getResidue() : SequenceExtent.from(@base).reduce();
        }

        public virtual void close()
        {
            @base.close();
        }

        public virtual void discharge()
        {
            @base.discharge();
        }

        private void bufferRest()
        {
            if (bufferedAfter != -1)
            {
                return;
            }
            bufferedAfter = pos;
            List<Item> rest = new List<Item>();
            Item item;
            while ((item = @base.next()) != null)
            {
                rest.Add(item);
            }
            @base = new ListIterator.Of<Item>(rest);
        }
    }
}
