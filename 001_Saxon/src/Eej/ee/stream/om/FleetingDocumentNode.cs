using System.Collections.Generic;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava;
using Saxon.Ejava.lang;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.stream.om
{
	/// <summary>
	/// A node in the XML parse tree representing an XML document.<br /> This is essentially
	/// a dummy node; it is used only as a container for child elements, and to provide the
	/// document base URI
	/// </summary>
	public class FleetingDocumentNode : FleetingParentNode, TreeInfo
	{
		/// <summary>Construct a document node</summary>
		public FleetingDocumentNode(long docNr) : base()
		{
			// The document node is its own root, so nodes attached beneath it through setParent
			// take their root and node numbers from here.
			setNodeKind(Type.DOCUMENT);
			root = this;
			setSystemId("");
			documentNumber = docNr;
			setHasChildren(true);
		}

		public virtual NodeInfo getRootNode()
		{
			return this;
		}

		public override Saxon.Hej.om.TreeInfo getTreeInfo()
		{
			return this;
		}

		public virtual bool isFingerprinted()
		{
			return true;
		}

		protected internal int allocateNodeNumber()
		{
			// Numbers start at 1 and increase by one per call, so a node created later in the
			// stream always gets a larger number; compareOrder relies on this for document order.
			return lastNodeNumber++;
		}

		public virtual long getDocumentNumber()
		{
			return documentNumber;
		}

		public virtual Durability getDurability()
		{
			return Durability.FLEETING;
		}

		/// <summary>Say whether the document contains any nodes whose type is anything other than
		/// UNTYPED</summary>
		/// <returns>true if the document contains elements/ attributes whose type is something other
		/// than UNTYPED</returns>
		public virtual bool isTyped()
		{
			return false;
		}

		public virtual NodeInfo selectID(string id, bool getParent)
		{
			return null;
		}

		/// <summary>
		/// Always yields an untypedAtomic of the string value, which throws if no string value was
		/// set.
		/// </summary>
		public override AtomicSequence atomize()
		{
			// the implementation in FleetingParentNode marks the node as untyped
			return StringValue.makeUntypedAtomic(getUnicodeStringValue());
		}

		/// <summary>
		/// With no unparsed entities recorded, an empty enumeration is returned rather than null.
		/// </summary>
		public virtual IEnumerator<string> getUnparsedEntityNames()
		{
			if (unparsedEntities == null)
			{
				return new List<string>().GetEnumerator();
			}
			return MapUtils.KeySet(unparsedEntities).GetEnumerator();
		}

		public virtual string[] getUnparsedEntity(string name)
		{
			if (unparsedEntities == null)
			{
				return null;
			}
			// Each entry is a two-element array holding the system ID then the public ID, as
			// stored by setUnparsedEntity.
			return MapUtils.Get(unparsedEntities, name);
		}

		public override void setSystemId(string systemId)
		{
			this.systemId = systemId;
		}

		public override string getSystemId()
		{
			return systemId;
		}

		public virtual void setConfiguration(Configuration config)
		{
			this.config = config;
		}

		/// <summary>
		/// A later call with the same name replaces the earlier entry.
		/// </summary>
		public virtual void setUnparsedEntity(string name, string systemID, string publicID)
		{
			if (unparsedEntities == null)
			{
				unparsedEntities = new Dictionary<string, string[]>();
			}
			MapUtils.Put(unparsedEntities, name, new string[] { systemID, publicID });
		}

		public virtual void captureInitialCommentOrProcessingInstruction(NodeInfo node)
		{
			if (initialCommentsAndProcessingInstructions == null)
			{
				initialCommentsAndProcessingInstructions = new List<NodeInfo>(4);
			}
			initialCommentsAndProcessingInstructions.Add(node);
		}

		/// <summary>Output the initial comments and processing instructions found in the prolog to a receiver, until
		/// a node other than a comment or processing_instruction is found.</summary>
		/// <param name="out">the receiver to which they should be output</param>
		public virtual void copyInitialCommentsAndProcessingInstructions(Receiver @out
			)
		{
			if (initialCommentsAndProcessingInstructions != null)
			{
				foreach ( NodeInfo comOrPi in initialCommentsAndProcessingInstructions) {
					switch (comOrPi.getNodeKind())
					{
						case Type.PROCESSING_INSTRUCTION:
						{
							@out.processingInstruction(comOrPi.getLocalPart(), comOrPi.getUnicodeStringValue
								(), Loc.NONE, ReceiverOption.NONE);
							break;
						}

						case Type.COMMENT:
						{
							@out.comment(comOrPi.getUnicodeStringValue(), Loc.NONE, ReceiverOption.NONE);
							break;
						}

						// Only comments and processing instructions are expected in the captured
						// list; any other node kind raises IllegalStateException.
						default:
						{
							throw new IllegalStateException();
						}
					}
				}
			}
			initialCommentsAndProcessingInstructions = null;
		}

		public override Configuration getConfiguration()
		{
			return config;
		}

		/// <summary>
		/// Requires setConfiguration to have been called first; otherwise config is null here.
		/// </summary>
		public override NamePool getNamePool()
		{
			return config.getNamePool();
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public override void copy(Receiver @out, int copyOptions, Saxon.Hej.s9api.Location
			 locationId)
		{
			throw new UnsupportedOperationException("copy() is not supported in streaming mode for document nodes"
				);
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public override string getBaseURI()
		{
			return systemId;
		}

		public virtual void setMultiAccumulatorWatch(MultiAccumulatorWatch multiWatch)
		{
			multiAccumulatorWatch = multiWatch;
		}

		public virtual MultiAccumulatorWatch getMultiAccumulatorWatch()
		{
			return multiAccumulatorWatch;
		}

		public virtual void setSpaceStrippingRule(SpaceStrippingRule rule)
		{
			spaceStrippingRule = rule;
		}

		public virtual SpaceStrippingRule getSpaceStrippingRule()
		{
			return spaceStrippingRule;
		}

		/// <summary>
		/// Passing a null value removes the key instead of storing null, so getUserData returns
		/// null for both absent and removed keys.
		/// </summary>
		public virtual void setUserData(string key, object value)
		{
			if (userData == null)
			{
				userData = new Dictionary<string, object>(4);
			}
			if (value == null)
			{
				userData.Remove(key);
			}
			else
			{
				MapUtils.Put(userData, key, value);
			}
		}

		public virtual object getUserData(string key)
		{
			if (userData == null)
			{
				return null;
			}
			return MapUtils.Get(userData, key);
		}

		public override void notify(Receiver @out)
		{
			@out.startDocument(ReceiverOption.NONE);
		}

		public virtual bool isMutable()
		{
			return false;
		}

		private readonly long documentNumber;

		private Configuration config;

		private string systemId;

		private Dictionary<string, object> userData;

		private MultiAccumulatorWatch multiAccumulatorWatch;

		private IDictionary<string, string[]> unparsedEntities;

		private IList<NodeInfo> initialCommentsAndProcessingInstructions;

		private int lastNodeNumber = 1;

		/// <summary>
		/// Defaults to a rule that strips no whitespace until a different one is supplied.
		/// </summary>
		private SpaceStrippingRule spaceStrippingRule = NoElementsSpaceStrippingRule.INSTANCE;
	}
}
