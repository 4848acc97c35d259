using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Ejava;

namespace Saxon.Eej.ee.stream.om
{
	/// <summary>FleetingParentNode - a common superclass for element and document nodes</summary>
	public abstract class FleetingParentNode : FleetingNode
	{
		public abstract void notify(Receiver @out);

		public override bool hasChildNodes()
		{
			return hasChildren;
		}

		public virtual void setHasChildren(bool has)
		{
			this.hasChildren = has;
		}

		/// <summary>
		/// Document and element nodes exist once per position in the stream, so reference identity
		/// is enough and the name-based equality in FleetingNode is bypassed.
		/// </summary>
		public override bool Equals(object other)
		{
			// Identity comparison is the fastest, and is all that the equals() method will finally use
			return this == other;
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public override int GetHashCode()
		{
			// Matches the identity-based Equals, so the name-based hash from the base class must
			// not be used.
			return Saxon.Ejava.lang.System.identityHashCode(this);
		}

		private bool hasChildren;
	}
}
