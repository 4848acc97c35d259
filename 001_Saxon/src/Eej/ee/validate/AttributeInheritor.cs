using System;
using Saxon.Hej.@event;
using System.Collections.Generic;

using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.tree.util;

namespace Saxon.Eej.ee.validate
{
    /* <summary>
     * The AttributeInheritor class implements the inheritance of attributes. It maintains a stack with
     * one entry per open element, holding the inheritable attributes notified for that element, and can
     * construct a skeleton copy of the current element carrying its own attributes plus any inherited
     * attributes that it does not itself have.
     * </summary>
     */

    public class AttributeInheritor : Hej.@event.ProxyReceiver
    {

        /// <summary>
        /// Attributes of the most recent start tag. The skeleton node is built from these.
        /// </summary>
        private AttributeMap bufferedAttributes;


        /// <summary>
        /// Cached skeleton node. Reset on every start tag so it always reflects the current
        /// element.
        /// </summary>
        private NodeInfo elementNode;

        // stack of inherited attribute maps, one entry per open element

        private readonly IndexedStack<AttributeMap> inheritedAttributeStack = new IndexedStack<AttributeMap>();
        private readonly System.Collections.Generic.Stack<NodeName> elementNameStack = new System.Collections.Generic.Stack<NodeName>();
        private readonly System.Collections.Generic.Stack<NamespaceMap> namespaceMapStack = new System.Collections.Generic.Stack<NamespaceMap>();
        /// <summary>
        /// Becomes true after the first inheritable attribute is notified and is never reset. It
        /// only lets callers skip the gather when nothing was notified.
        /// </summary>
        private bool empty = true;

        public AttributeInheritor(Hej.@event.Receiver next) : base(next)
        {

        }

        /**
         * Notification of start tag.
         * This operation buffers any attributes supplied in the event stream.
         * @param elemName the element name
         * @param type the element type
         * @param attributes the element attributes
         * @param namespaces the element namespace bindings
         * @param location the element location
         * @param properties any additional properties of the element
         */
        /*@Override*/
        public override void startElement(/*@NotNull*/ NodeName elemName, /*@NotNull*/ SchemaType type, /*@NotNull*/ AttributeMap attributes,
               /*@NotNull*/ NamespaceMap namespaces, Hej.s9api.Location location, int properties)
        {
            bufferedAttributes = attributes;
            // Each element starts with no inheritable attributes of its own.
            // notifyInheritableAttribute adds them to this top entry.
            inheritedAttributeStack.push(EmptyAttributeMap.INSTANCE);
            elementNameStack.Push(elemName);
            namespaceMapStack.Push(namespaces);
            elementNode = null;
            // Don't do any real work yet.
            base.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        /*@Override*/
        public override void endElement()
        {
            inheritedAttributeStack.pop();
            elementNameStack.Pop();
            namespaceMapStack.Pop();
            base.endElement();
        }

        /// <summary>
        /// Must be called after the element's startElement, so the attribute goes into the current
        /// element's entry. Storing a name again replaces its value, through put.
        /// </summary>
        public void notifyInheritableAttribute(/*@NotNull*/ NodeName nameCode, /*@NotNull*/ String value,
            Hej.s9api.Location location, int properties)
        {
            // Pop then push replaces the top entry, because a map put returns a new map.
            AttributeMap map = inheritedAttributeStack.pop();
            map = map.put(new AttributeInfo(nameCode, BuiltInAtomicType.UNTYPED_ATOMIC, value, location, properties));
            inheritedAttributeStack.push(map);
            empty = false;
        }

        /**
         * Gather inherited attributes.
         * If there are no inherited attributes, the method returns the <code>initialAtts</code> AttributeMap unchanged.
         * Otherwise a new AttributeMap is returned containing all the initial attributes plus any additional inherited attributes that
         * are not already present.
         * @param initialAtts the initial attributes from the local element.
         * @return the gathered attributes.
         */
        /*@NotNull*/
        public AttributeMap gatherInheritedAttributes(/*@NotNull*/ AttributeMap initialAtts)
        {
            // Walks from the innermost element outward, so the nearest ancestor's value wins. A
            // name already present locally is never overridden.
            for (int d = inheritedAttributeStack.size() - 1; d >= 0; d--)
            {
                foreach (AttributeInfo a in inheritedAttributeStack.@get(d))
                {
                    NodeName nc = a.getNodeName();
                    if (initialAtts.get(nc) == null)
                    {
                        // The attribute is stored again as untypedAtomic, keeping its value,
                        // location and properties.
                        AttributeInfo a2 = new AttributeInfo(
                                nc, BuiltInAtomicType.UNTYPED_ATOMIC, a.getValue(), a.getLocation(), a.getProperties());
                        initialAtts = initialAtts.put(a2);
                    }
                }
            }
            return initialAtts;
        }

        public bool hasInheritedAttributes()
        {
            return !empty;
        }

        /*@NotNull*/
        internal NodeInfo createSkeletonElementNode()
        {
            // The node is built at most once per start tag and reused until the next one.
            if (elementNode == null)
            {
                int numberOfAttributes = bufferedAttributes.size();
                TinyBuilder builder = new TinyBuilder(getPipelineConfiguration());
                builder.setSystemId(systemId);
                // Size hints for the builder: a root and an element, plus room for the attributes
                // and a little extra.
                Statistics stats = new Statistics(2, numberOfAttributes + 2, 20, 16);
                builder.setStatistics(stats);
                builder.open();
                AttributeMap atts = bufferedAttributes;
                if (hasInheritedAttributes())
                {
                    atts = gatherInheritedAttributes(atts);
                }
                // The skeleton has the current element's name, namespaces and attributes but no
                // children, and it is untyped.
                builder.startElement(elementNameStack.Peek(), Untyped.INSTANCE, atts, namespaceMapStack.Peek(), Hej.expr.parser.Loc.NONE, ReceiverOption.NONE);
                builder.endElement();
                elementNode = builder.getCurrentRoot();
            }
            return elementNode;
        }

    }


}
