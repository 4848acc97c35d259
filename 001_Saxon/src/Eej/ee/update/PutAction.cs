using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.query;
using Saxon.Ejavax.xml.transform;

namespace Saxon.Eej.ee.update
{
	/// <summary>
	/// Serializes a node to a URI. It is applied last, after all tree changes.
	/// </summary>
	public class PutAction : PendingUpdateAction
	{
		private readonly NodeInfo node;

		private readonly string outputUri;

		/// <summary>
		/// Outside the 0 to 5 range that apply() loops over, so puts run only in the separate final
		/// step.
		/// </summary>
		public const int PHASE = 6;

		/// <summary>Create a put action</summary>
		/// <param name="node">The node to be saved</param>
		/// <param name="outputUri">The URI to which to write the resource</param>
		public PutAction(NodeInfo node, string outputUri)
		{
			this.node = node;
			this.outputUri = outputUri;
		}

		/// <exception cref="XPathException"/>
		public override void apply(XPathContext context, ISet<MutableNodeInfo> affectedRootSet)
		{
			// Writes with the executable's primary serialization properties. The affected root set
			// is not touched, because a put does not change any tree.
			Result rt = new Saxon.Ejavax.xml.transform.stream.StreamResult(outputUri);
			Saxon.Ejava.util.Properties props = context.getController().getExecutable().getPrimarySerializationProperties
				().getProperties();
			QueryResult.serialize(node, rt, props);
		}

		public override NodeInfo getTargetNode()
		{
			return node;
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
	}
}
