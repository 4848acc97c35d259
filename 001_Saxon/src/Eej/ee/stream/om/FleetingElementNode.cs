/*
 * Represents a streamed element that keeps only its name, type annotation, in-scope namespace map
 * and attribute map. Attribute nodes are not stored; they are built on demand from the attribute
 * map. iterateAttributeAxis takes a direct fingerprint lookup for a single named attribute test
 * and otherwise filters an iterator over the whole map. The position helpers give FleetingNode
 * what it needs to order attribute and namespace nodes of one element and to build their ids. The
 * attribute methods dereference attributeMap, which starts as null, so setAttributes must have run
 * before any of them is called.
 */
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Ejava;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;

namespace Saxon.Eej.ee.stream.om
{
	public class FleetingElementNode : FleetingParentNode
	{
		public FleetingElementNode(NodeName name, SchemaType type) : base()
		{
			setNodeKind(Type.ELEMENT);
			setNodeName(name);
			setTypeAnnotation(type);
		}

		public virtual void setNamespaceMap(NamespaceMap namespaces)
		{
			inScopeNamespaces = namespaces;
		}

		public override NamespaceMap getAllNamespaces()
		{
			return inScopeNamespaces;
		}

		public virtual void setAttributes(AttributeMap attributes)
		{
			attributeMap = attributes;
		}

		public override void copy(Receiver @out, int copyOptions, Location locationId)
		{
			throw new UnsupportedOperationException("copy() is not supported for streamed " + Err.wrap(getDisplayName(), Err.ELEMENT) + " element node");
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public override SequenceIterator iterateAttributeAxis(NodePredicate predicate)
		{
			if (attributeMap.size() == 0)
			{
				return EmptyIterator.INSTANCE;
			}
			if (predicate is NamedXNodePredicate)
			{
				// deals with @*, @x, and @localname where the namePool is trusted
				int reqFingerprint = ((NamedXNodePredicate)predicate).getRequiredFingerprint();
				// A fingerprint of -1, or a predicate aimed at some other node kind, skips this
				// lookup and falls through to the general filter at the end.
				if (reqFingerprint != -1 && ((NamedXNodePredicate)predicate).getNodeKind() == Type.ATTRIBUTE)
				{
					AttributeInfo att = attributeMap.getByFingerprint(reqFingerprint, getConfiguration().getNamePool());
					if (att != null)
					{
						NodeInfo attNode = makeAttributeNode(att);
						// When the fingerprint alone decides the match, the predicate is not run;
						// otherwise the newly built node must also pass it.
						if (((NamedXNodePredicate)predicate).isFingerprintSufficient() || predicate.test(attNode))
						{
							return SingletonIterator.makeIterator(attNode);
						}
					}
					// A named attribute that is absent, or whose node fails the predicate, gives
					// an empty result without scanning the map.
					return EmptyIterator.INSTANCE;
				}
			}
			return Navigator.filter(new AttributeIterator(this, attributeMap), predicate);
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual FleetingNode makeAttributeNode(AttributeInfo attInfo)
		{
			Objects.requireNonNull(attInfo);
			// Each call makes a fresh node and, through setParent, takes a new node number from
			// the document. Two nodes for the same attribute still compare equal, because
			// attribute equality uses the parent and the name.
			FleetingNode attributeNode = new FleetingNode();
			attributeNode.setParent(this);
			attributeNode.setNodeKind(Type.ATTRIBUTE);
			attributeNode.setNodeName(attInfo.getNodeName());
			attributeNode.setTypeAnnotation(attInfo.getType());
			// The value is stored as the string value so that getUnicodeStringValue works for the
			// attribute node.
			attributeNode.setStringValue(StringView.tidy(attInfo.getValue()));
			return attributeNode;
		}

		public virtual AttributeMap getAttributes()
		{
			return attributeMap;
		}

		public override NamespaceMap getInScopeNamespaces()
		{
			return inScopeNamespaces;
		}

		public override string getAttributeValue(NamespaceUri uri, string local)
		{
			return attributeMap.getValue(uri, local);
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual int getAttributeIndex(NamespaceUri uri, string local)
		{
			// This is a zero-based position in the map's iteration order; generateId appends it
			// after 'a'.
			int index = 0;
			foreach (AttributeInfo att in attributeMap)
			{
				NodeName name = att.getNodeName();
				if (name.hasURI(uri) && name.getLocalPart().Equals(local))
				{
					return index;
				}
				index++;
			}
			// int.MaxValue stands for a name that is not on this element.
			return int.MaxValue;
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual int compareAttributeOrder(NodeName one, NodeName two)
		{
			if (one.Equals(two))
			{
				return 0;
			}
			// Whichever name appears first in map order decides the result. With attributes [x,
			// y], compareAttributeOrder(y, x) meets x first, which equals two, so it returns +1.
			foreach (AttributeInfo att in attributeMap)
			{
				NodeName name = att.getNodeName();
				if (name.Equals(one))
				{
					return -1;
				}
				if (name.Equals(two))
				{
					return +1;
				}
			}
			throw new IllegalStateException("Attribute not found in attribute list");
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public virtual int getNamespaceNodeIndex(string prefix)
		{
			// deliberately returns the first matching namespace if there are duplicates
			int index = 0;
			// The counter is increased before the test, so this index is one-based: the first
			// namespace gives 1, and an absent prefix gives -1.
			SequenceIterator iter = iterateNamespaceAxis(AnyGNode.TEST);
			NodeInfo node;
			while ((node = (NodeInfo)iter.next()) != null)
			{
				index++;
				if (node.getLocalPart().Equals(prefix))
				{
					return index;
				}
			}
			return -1;
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"></exception>
		public override void notify(Receiver @out)
		{
			// This node itself is passed as the location of the start-element event.
			@out.startElement(getNodeName(), getSchemaType(), getAttributes(), getAllNamespaces(), this, ReceiverOption.NONE);
		}

		private NamespaceMap inScopeNamespaces;

		private AttributeMap attributeMap;
	}
}
