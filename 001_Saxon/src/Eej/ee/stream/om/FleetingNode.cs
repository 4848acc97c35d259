/*
 * Base for every node of a streamed tree. Each node holds its kind, name, type annotation, an
 * optional string value, a parent pointer and a node number that setParent takes from the shared
 * document counter. Only local and upward navigation works: the ancestor, parent, self and
 * namespace axes iterate normally. The downward and sideways axes return empty when the axis is
 * always empty for the node kind, and otherwise throw SXST0061. Document order comes from node
 * numbers, and attribute and namespace nodes are ordered against their parent element through
 * FleetingElementNode helpers. The node also acts as a one-item sequence for the sequence methods.
 */
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.ma.map;
using Saxon.Hej.ma.zeno;
using Saxon.Hej.om;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.jiter;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava;
using Saxon.Ejava.lang;
using Saxon.Ejavax.xml.transform;

namespace Saxon.Eej.ee.stream.om
{
	/// <summary>A Node in the fleeting document (stored parent pointers)</summary>
	public class FleetingNode : NodeInfo, GNode
	{
		/// <summary>
		/// Fields keep their defaults until the setters run. setParent is what supplies the root
		/// and the node number.
		/// </summary>
		public FleetingNode()
		{
		}

		// Most methods are unsupported because they are not available in a streamable
		// tree; so default implementations are supplied in NodeInfo that throw UnsupportedOperationException.
		// This class implements those methods that are supported and meaningful for a streamable node.
		public virtual Item head()
		{
			return this;
		}

		/// <summary>
		/// root comes from setParent, or from the document constructor for the document node.
		/// </summary>
		public virtual TreeInfo getTreeInfo()
		{
			// This is used only when this is the context node of navigation
			return root;
		}

		/// <summary>
		/// Depth is counted by walking parent pointers: the document is 0, its child element 1, and
		/// an attribute of that element 2.
		/// </summary>
		public virtual int getDepth()
		{
			if (parent != null)
			{
				return parent.getDepth() + 1;
			}
			else
			{
				return 0;
			}
		}

		public virtual int getNodeNumber()
		{
			return nodeNumber;
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual void setParent(FleetingNode parent)
		{
			// The parent's root must already be set, because it is copied here. A null parent
			// throws when parent.root is read.
			this.parent = parent;
			root = parent.root;
			// Numbers rise in creation order, and compareOrder relies on that as document order.
			// The document node never calls this, so it keeps number 0, below every allocated
			// number, which starts at 1. Calling setParent again takes a fresh number.
			nodeNumber = root.allocateNodeNumber();
		}

		public virtual void setNodeName(NodeName name)
		{
			nodeName = name;
		}

		public virtual void setNodeKind(int nodeKind)
		{
			this.nodeKind = nodeKind;
		}

		public virtual void setStringValue(UnicodeString stringValue)
		{
			this.stringValue = stringValue;
		}

		public virtual void setTypeAnnotation(SchemaType typeAnnotation)
		{
			this.typeAnnotation = typeAnnotation;
		}

		public virtual int getNodeKind()
		{
			return nodeKind;
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public override bool Equals(object other)
		{
			if (this == other)
			{
				return true;
			}
			if (other is FleetingNode)
			{
				FleetingNode f2 = (FleetingNode)other;
				// Only attribute and namespace nodes, which may be rebuilt as separate objects,
				// can be equal without being the same object. All other kinds are equal only to
				// themselves.
				switch (getNodeKind())
				{
					case Type.ATTRIBUTE:
					{
						// The parents are compared by reference, and the names by value.
						return getNodeKind() == f2.getNodeKind() && getParent() == f2.getParent() && getNodeName().Equals(f2.getNodeName());
					}

					case Type.NAMESPACE:
					{
						// Namespace nodes match on parent and prefix, and the local part holds the
						// prefix.
						return getNodeKind() == f2.getNodeKind() && getParent() == f2.getParent() && getLocalPart().Equals(f2.getLocalPart());
					}

					default:
					{
						return false;
					}
				}
			}
			else
			{
				return false;
			}
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public override int GetHashCode()
		{
			int nodeKind = getNodeKind();
			// Attribute and namespace hashes use the parent and local part, so rebuilt nodes that
			// compare equal also hash alike.
			if (nodeKind == Type.ATTRIBUTE || nodeKind == Type.NAMESPACE)
			{
				return getParent().GetHashCode() ^ getLocalPart().GetHashCode();
			}
			else
			{
				return base.GetHashCode();
			}
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual string getSystemId()
		{
			return root.getSystemId();
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual string getBaseURI()
		{
			return Navigator.getBaseURI(this);
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual Location saveLocation()
		{
			return this;
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual int compareOrder(GNode other)
		{
			if (Equals(other))
			{
				return 0;
			}
			switch (getNodeKind())
			{
				// A document node comes before every other node; the identical node was already
				// handled above.
				case Type.DOCUMENT:
				{
					return -1;
				}

				// An element comes before its own attributes and namespaces. For those of other
				// elements it defers to their parent, so an element E and an attribute on E gives
				// -1.
				case Type.ELEMENT:
				{
					// use a tie-break rule if the other node is a descendant
					if (other.getNodeKind() == Type.ATTRIBUTE || other.getNodeKind() == Type.NAMESPACE)
					{
						if (Equals(other.getParent()))
						{
							return -1;
						}
						else
						{
							return compareOrder(other.getParent());
						}
					}
					// Otherwise the node numbers give the order. The cast requires the other node
					// to be a FleetingNode.
					return getNodeNumber().CompareTo(((FleetingNode)other).getNodeNumber());
				}

				case Type.TEXT:
				case Type.COMMENT:
				case Type.PROCESSING_INSTRUCTION:
				{
					// use a tie-break rule if the other node is a descendant
					if (other.getNodeKind() == Type.ATTRIBUTE || other.getNodeKind() == Type.NAMESPACE)
					{
						// These kinds are never a parent, so the other node's parent is compared
						// directly.
						return compareOrder(other.getParent());
					}
					return getNodeNumber().CompareTo(((FleetingNode)other).getNodeNumber());
				}

				case Type.ATTRIBUTE:
				{
					// Two attributes of the same element follow attribute map order; attributes of
					// different elements follow their parents' order.
					if (other.getNodeKind() == Type.ATTRIBUTE)
					{
						if (((NodeInfo)getParent()).Equals(other.getParent()))
						{
							return ((FleetingElementNode)getParent()).compareAttributeOrder(NameOfNode.makeName(this), NameOfNode.makeName((NodeInfo)other));
						}
						else
						{
							return ((NodeInfo)getParent()).compareOrder(other.getParent());
						}
					}
					else
					{
						if (other.getNodeKind() == Type.NAMESPACE)
						{
							if (((NodeInfo)getParent()).Equals(other.getParent()))
							{
								// An attribute comes after the namespace nodes of its own element.
								return +1;
							}
							else
							{
								return ((NodeInfo)getParent()).compareOrder(other.getParent());
							}
						}
					}
					// An attribute comes after its own element. For any other node the element's
					// position stands in for the attribute.
					if (other.Equals(getParent()))
					{
						return +1;
					}
					return ((NodeInfo)getParent()).compareOrder(other);
				}

				case Type.NAMESPACE:
				{
					if (other.getNodeKind() == Type.NAMESPACE)
					{
						// two namespace nodes on the same element.
						if (((NodeInfo)getParent()).Equals(other.getParent()))
						{
							// Namespace nodes of one element are ordered by their one-based
							// position on the namespace axis.
							int th = ((FleetingElementNode)getParent()).getNamespaceNodeIndex(getLocalPart());
							int ot = ((FleetingElementNode)getParent()).getNamespaceNodeIndex(((NodeInfo)other).getLocalPart());
							if (th >= ot)
							{
								return +1;
							}
							else
							{
								return -1;
							}
						}
						else
						{
							return ((NodeInfo)getParent()).compareOrder(other.getParent());
						}
					}
					else
					{
						if (other.getNodeKind() == Type.ATTRIBUTE)
						{
							if (((NodeInfo)getParent()).Equals(other.getParent()))
							{
								// A namespace node comes before the attributes of its own element.
								return -1;
							}
							else
							{
								return ((NodeInfo)getParent()).compareOrder(other.getParent());
							}
						}
					}
					if (other.Equals(getParent()))
					{
						return +1;
					}
					return ((NodeInfo)getParent()).compareOrder(other);
				}

				default:
				{
					// Any other kind, including a node whose kind was never set, is rejected.
					throw new IllegalStateException();
				}
			}
		}

		public virtual UnicodeString getUnicodeStringValue()
		{
			// Only nodes given a value through setStringValue, such as attribute nodes, have one.
			// Reading it on any other node throws.
			if (stringValue == null)
			{
				// generally speaking, string value is not available for streamed document or element nodes.
				throw new UnsupportedOperationException("The string value of a streamed node is not available");
			}
			return stringValue;
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual bool hasFingerprint()
		{
			return true;
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual int getFingerprint()
		{
			if (nodeName == null)
			{
				// Unnamed nodes, such as documents and text, report fingerprint -1.
				return -1;
			}
			// The fingerprint is resolved through the name pool reached by way of root.
			return nodeName.obtainFingerprint(getNamePool());
		}

		public virtual NodeName getNodeName()
		{
			return nodeName;
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual string getLocalPart()
		{
			if (nodeName != null)
			{
				return nodeName.getLocalPart();
			}
			return "";
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual NamespaceUri getNamespaceUri()
		{
			if (nodeName != null)
			{
				return nodeName.getNamespaceUri();
			}
			return NamespaceUri.NULL;
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual string getDisplayName()
		{
			if (nodeName != null)
			{
				return nodeName.getDisplayName();
			}
			return "";
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual string getPrefix()
		{
			if (nodeName != null)
			{
				return nodeName.getPrefix();
			}
			return "";
		}

		public virtual Configuration getConfiguration()
		{
			return root.getConfiguration();
		}

		public virtual NamePool getNamePool()
		{
			return root.getNamePool();
		}

		public virtual SchemaType getSchemaType()
		{
			return typeAnnotation;
		}

		public virtual AtomicSequence atomize()
		{
			// Atomization is delegated to the type annotation, so a node without one cannot be
			// atomized.
			return typeAnnotation.atomize(this);
		}

		public virtual GNode getParent()
		{
			return parent;
		}

		private SequenceIterator notStreamable(int axis)
		{
			// An axis that is always empty for this kind, such as child from an attribute, yields
			// empty. Any other request throws, wrapping an XPathException with code SXST0061.
			if (AxisInfo.isAlwaysEmpty(axis, nodeKind))
			{
				return EmptyIterator.INSTANCE;
			}
			throw new UnsupportedOperationException(new XPathException("Navigation using " + AxisInfo.axisName[axis] + " axis is not supported from a streamed input node", "SXST0061"));
		}

		public virtual SequenceIterator iterateAncestorAxis(NodePredicate predicate)
		{
			if (AxisInfo.isAlwaysEmpty(AxisInfo.ANCESTOR, nodeKind))
			{
				return EmptyIterator.INSTANCE;
			}
			// The iterator steps through the chain of parent pointers by calling getParent.
			SequenceIterator iter = new IncrementalIterator(this, n => n.getParent());
			if (predicate != null)
			{
				// A null predicate means the iterator is returned unfiltered.
				return Navigator.filter(iter, predicate);
			}
			else
			{
				return iter;
			}
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual SequenceIterator iterateAncestorOrSelfAxis(NodePredicate predicate)
		{
			// Uses the ancestor-or-self emptiness test, so a node with no possible ancestors
			// still yields itself.
			if (AxisInfo.isAlwaysEmpty(AxisInfo.ANCESTOR_OR_SELF, nodeKind))
			{
				return EmptyIterator.INSTANCE;
			}
			SequenceIterator ancestors = iterateAncestorAxis(predicate);
			// This node is combined with its filtered ancestors to form the or-self result.
			return Navigator.orSelf(this, ancestors, predicate);
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual SequenceIterator iterateChildAxis(NodePredicate predicate)
		{
			return notStreamable(AxisInfo.CHILD);
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual SequenceIterator iterateDescendantAxis(NodePredicate predicate)
		{
			return notStreamable(AxisInfo.DESCENDANT);
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual SequenceIterator iterateDescendantOrSelfAxis(NodePredicate predicate)
		{
			return notStreamable(AxisInfo.DESCENDANT_OR_SELF);
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual SequenceIterator iterateFollowingAxis(NodePredicate predicate)
		{
			return notStreamable(AxisInfo.FOLLOWING);
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual SequenceIterator iterateFollowingOrSelfAxis(NodePredicate predicate)
		{
			return notStreamable(AxisInfo.FOLLOWING_OR_SELF);
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual SequenceIterator iterateFollowingSiblingAxis(NodePredicate predicate)
		{
			return notStreamable(AxisInfo.FOLLOWING_SIBLING);
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual SequenceIterator iterateFollowingSiblingOrSelfAxis(NodePredicate predicate)
		{
			return notStreamable(AxisInfo.FOLLOWING_SIBLING_OR_SELF);
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual SequenceIterator iteratePrecedingAxis(NodePredicate predicate)
		{
			return notStreamable(AxisInfo.PRECEDING);
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual SequenceIterator iteratePrecedingOrSelfAxis(NodePredicate predicate)
		{
			return notStreamable(AxisInfo.PRECEDING_OR_SELF);
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual SequenceIterator iteratePrecedingSiblingAxis(NodePredicate predicate)
		{
			return notStreamable(AxisInfo.PRECEDING_SIBLING);
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual SequenceIterator iteratePrecedingSiblingOrSelfAxis(NodePredicate predicate)
		{
			return notStreamable(AxisInfo.PRECEDING_SIBLING_OR_SELF);
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual string getAttributeValue(NamespaceUri uri, string local)
		{
			return null;
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual NodeInfo getRoot()
		{
			return root;
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual bool hasChildNodes()
		{
			return false;
		}

		/// <summary>
		/// Ids take these forms: a document gives "s" plus its document number, and other nodes
		/// append "f" and their node number. Attributes and namespaces add a suffix to the parent's
		/// id. For document 5, element number 3 gives "s5f3", its second attribute "s5f3a1", and
		/// its first namespace "s5f3n1".
		/// </summary>
		public virtual void generateId(StringBuilder buffer)
		{
			// Generate an id such that node ids for different files are always distinct if
			// the same node is copied, e.g. with two calls to the doc() or document() functions
			switch (getNodeKind())
			{
				case Type.ATTRIBUTE:
				{
					// Avoid clash between attributes, elements, and the owner document if all have
					// node number 1.
					((NodeInfo)getParent()).generateId(buffer);
					buffer.append('a').append(((FleetingElementNode)getParent()).getAttributeIndex(getNamespaceUri
						(), getLocalPart()));
					return;
				}

				case Type.NAMESPACE:
				{
					((NodeInfo)getParent()).generateId(buffer);
					buffer.append('n').append(((FleetingElementNode)getParent()).getNamespaceNodeIndex(getLocalPart()));
					return;
				}

				case Type.DOCUMENT:
				{
					buffer.append("s").append(System.Math.Abs(getTreeInfo().getDocumentNumber()));
					return;
				}

				default:
				{
					buffer.append("s").append(System.Math.Abs(getTreeInfo().getDocumentNumber())).append("f").append(nodeNumber);
					return;
				}
			}
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual NamespaceMap getInScopeNamespaces()
		{
			return null;
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual bool isStreamed()
		{
			return true;
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual void setSystemId(string systemId)
		{
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		/// <exception cref="Saxon.Ejava.lang.UnsupportedOperationException">
		/// Retrieving namespace declarations is not supported on streamed nodes.
		/// </exception>
		public virtual NamespaceBinding[] getDeclaredNamespaces(NamespaceBinding[] buffer
			)
		{
			throw new UnsupportedOperationException();
		}

		/// <exception cref="Saxon.Hej.trans.UncheckedXPathException"></exception>
		public virtual NamespaceMap getAllNamespaces()
		{
			return null;
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual bool effectiveBooleanValue()
		{
			// The effective boolean value is computed over the singleton iterator of this node.
			return ExpressionTool.effectiveBooleanValue(iterate());
		}

		/// <exception cref="Saxon.Hej.trans.UncheckedXPathException"></exception>
		public virtual GroundedValue reduce()
		{
			return this;
		}

		public virtual GroundedValue materialize()
		{
			try
			{
				return SequenceTool.toGroundedValue(iterate());
			}
			catch (UncheckedXPathException e)
			{
				// An unchecked wrapper is unwrapped so that callers see the checked
				// XPathException.
				throw e.getXPathException();
			}
		}

		public virtual string toShortString()
		{
			return ToString();
		}

		public virtual IEnumerable<Item> asIterable()
		{
			return new GroundedValueAsIterable(this);
		}

		/// <exception cref="Saxon.Hej.trans.UncheckedXPathException"></exception>
		public virtual bool containsNode(NodeInfo sought)
		{
			return SingletonIntersectExpression.containsNode(iterate(), sought);
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual GroundedValue concatenate(params GroundedValue[] others)
		{
			// The chain starts with this node, followed by the items of each argument in order.
			ZenoChain<Item> result = new ZenoChain<Item>();
			result = result.addAll(asIterable());
			foreach (GroundedValue other in others)
			{
				result = result.addAll(other.asIterable());
			}
			return new ZenoSequence(result);
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual bool isSameNodeInfo(NodeInfo other)
		{
			return Equals(other);
		}

		public virtual string getPublicId()
		{
			return null;
		}

		// Not supported on this class: used for diagnostics
		public virtual int getLineNumber()
		{
			return -1;
		}

		public virtual int getColumnNumber()
		{
			return -1;
		}

		public virtual StructuredQName getQName()
		{
			return new StructuredQName(getPrefix(), getNamespaceUri(), getLocalPart());
		}

		public virtual string getURI()
		{
			return getNamespaceUri().ToString();
		}

		public virtual IEnumerable<NodeInfo> children()
		{
			// This goes through iterateChildAxis, which in this class yields empty or throws
			// SXST0061.
			return new IterableSequenceIterator<NodeInfo>(iterateChildAxis(null));
		}

		public virtual IEnumerable<NodeInfo> children(NodePredicate filter)
		{
			return new Navigator.ChildrenAsIterable(this, filter);
		}

		public virtual AttributeMap attributes()
		{
			// Non-element nodes give the empty map. For elements the map is rebuilt from the
			// attribute axis, and each attribute's type is cast to SimpleType.
			AttributeMap attributes = EmptyAttributeMap.INSTANCE;
			if (getNodeKind() == Type.ELEMENT)
			{
				SequenceIterator read = iterateAttributeAxis(AnyGNode.TEST);
				NodeInfo attr;
				while ((attr = (NodeInfo)read.next()) != null)
				{
					attributes = attributes.put(new AttributeInfo(NameOfNode.makeName(attr), (SimpleType)attr.getSchemaType(), attr.getStringValue(), Loc.NONE, ReceiverOption.NONE));
				}
			}
			return attributes;
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual void copy(Receiver @out, int copyOptions, Location locationId)
		{
			Navigator.copy(this, @out, copyOptions, locationId);
		}

		public virtual ActiveSource asActiveSource()
		{
			return new NodeSource(this);
		}

		public virtual bool isId()
		{
			return false;
		}

		public virtual bool isIdref()
		{
			return false;
		}

		public virtual bool isNilled()
		{
			return false;
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual Genre getGenre()
		{
			return Genre.XNODE;
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual SequenceIterator iterateAttributeAxis(NodePredicate predicate)
		{
			return EmptyIterator.INSTANCE;
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual SequenceIterator iterateNamespaceAxis(NodePredicate predicate)
		{
			if (getNodeKind() == Type.ELEMENT)
			{
				return NamespaceNode.makeIterator(this, predicate);
			}
			else
			{
				return EmptyIterator.INSTANCE;
			}
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual SequenceIterator iterateParentAxis(NodePredicate predicate)
		{
			return Navigator.filteredSingleton(getParent(), predicate);
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual SequenceIterator iterateSelfAxis(NodePredicate predicate)
		{
			return Navigator.filteredSingleton(this, predicate);
		}

		public virtual string getStringValue()
		{
			return getUnicodeStringValue().ToString();
		}

		public virtual Item itemAt(int n)
		{
			// Position 0 is the node itself; every other position gives null.
			if (n == 0)
			{
				return head();
			}
			else
			{
				return null;
			}
		}

		public virtual GroundedValue subsequence(int start, int length)
		{
			// This node is returned only when the requested range covers position 0. For example,
			// (0, 1) gives this node, (-2, 3) gives it because -2 + 3 = 1 is greater than 0, and
			// (1, 5) gives empty.
			if (start <= 0 && start + length > 0)
			{
				return this;
			}
			else
			{
				return EmptySequence.INSTANCE;
			}
		}

		public virtual int getLength()
		{
			return 1;
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual SequenceIterator iterate()
		{
			return SingletonIterator.makeIterator(this);
		}

		public virtual MapItem getLabel()
		{
			return null;
		}

		public virtual Saxon.Hej.om.Sequence makeRepeatable()
		{
			return this;
		}

		/// <summary>
		/// The document node is shared by every node of the tree and supplies the configuration,
		/// the name pool and the node-number counter.
		/// </summary>
		protected internal FleetingDocumentNode root;

		private FleetingNode parent;

		private int nodeKind;

		private NodeName nodeName;

		private SchemaType typeAnnotation;

		private UnicodeString stringValue;

		/// <summary>
		/// This stays 0 until setParent assigns a number.
		/// </summary>
		private int nodeNumber;
	}
}
