using Saxon.Hej.om;
using Saxon.Hej.pattern.nodetest;

namespace Saxon.Eej.ee.parallel {
	/// <summary>
	/// This subclass of <c>FocusTrackingIterator</c> provides additional synchronization to avoid problems
	/// when multiple threads use the same iterator. Although extremely unlikely in normal situations, such
	/// problems have been observed in-the-wild.
	/// </summary>
	public class MultithreadedFocusTrackingIterator : FocusTrackingIterator {

		public MultithreadedFocusTrackingIterator(SequenceIterator @base) : base(@base) {
		}


		/// <summary>
		/// Get the underlying SequenceIterator. Note this can only be called when the start() method
		/// has been called (since this is when the underlying iterator is set up). Note also that the
		/// underlying iterator will have been advanced to position 1. For this reason it should not
		/// normally be done until the focus iterator has been advanced to the first item.
		/// </summary>
		/// <returns>the underlying iterator, which is positioned at position()==1 and current()=the first item.</returns>

		public override SequenceIterator getUnderlyingIterator() {
			// Every stateful call locks the same iterator instance, so position, current item and
			// the underlying iterator always change together.
			lock (this) {
				return base.getUnderlyingIterator();
			}
		}

		public override Item next() {
			lock (this) {
				return base.next();
			}
		}


		public override Item current() {
			lock (this) {
				return base.current();
			}
		}

		public override int position() {
			lock (this) {
				return base.position();
			}
		}

		/// <summary>
		/// Always returns true, so getLength is always available.
		/// </summary>
		public override bool supportsGetLength() {
			return true;
		}

		public override int getLength() {
			lock (this) {
				return base.getLength();
			}
		}

		public override bool hasNext() {
			lock (this) {
				return base.hasNext();
			}
		}

		public override GroundedValue materialize() {
			lock (this) {
				// Builds the value from this synchronized iterator while holding the lock, so
				// other threads cannot advance it during the read.
				return SequenceTool.toGroundedValue(this);
			}
		}

		public override GroundedValue getResidue() {
			lock (this) {
				return base.getResidue();
			}
		}

		/**
		 * Close the iterator.
		 */

		public override void close() {
			lock (this) {
				base.close();
			}
		}

		public override int getSiblingPosition(NodeInfo node, NodeTest nodeTest, int max) {
			lock (this) {
				return base.getSiblingPosition(node, nodeTest, max);
			}
		}

	}
}
