using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;

namespace Saxon.Eej.ee.update
{
	/// <summary>
	/// Renames an element, attribute or processing instruction. Element and processing-instruction
	/// renames run in phase 0, while attribute renames are applied with the element's other
	/// attribute edits.
	/// </summary>
	public class RenameAction : PendingUpdateAction
	{
		private readonly NodeInfo node;

		private readonly NodeName newName;

		private readonly bool inherit;

		private const int PHASE = 0;

		internal RenameAction(NodeInfo node, NodeName newName, bool inherit)
		{
			this.node = node;
			this.newName = fixNodeName(newName);
			this.inherit = inherit;
		}

		/// <exception cref="XPathException"/>
		public override void apply(XPathContext context, ISet<MutableNodeInfo> affectedRootSet)
		{
			// The root is recorded before the rename so its indexes are cleared and it can be
			// revalidated.
			affectedRootSet.Add((MutableNodeInfo)node.getRoot());
			((MutableNodeInfo)node).rename(newName, inherit);
			int kind = node.getNodeKind();
			// Only elements and attributes carry type annotations that a new name would
			// invalidate.
			if (kind == Type.ELEMENT || kind == Type.ATTRIBUTE)
			{
				// invalidate the type annotation
				((MutableNodeInfo)node).removeTypeAnnotation();
			}
		}

		public override NodeInfo getTargetNode()
		{
			return node;
		}

		public NodeName getNewName()
		{
			return newName;
		}

		/// <summary>Get the phase in which this update should be carried out.</summary>
		/// <remarks>
		/// Get the phase in which this update should be carried out. The value must be one of
		/// the constants <c>REPLACE_CHILD</c>, etc.
		/// </remarks>
		public override int getApplyPhase()
		{
			return PHASE;
		}

		public bool isInheritNamespaces()
		{
			return inherit;
		}
	}
}
