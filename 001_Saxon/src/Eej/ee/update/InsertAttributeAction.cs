using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.update
{
    /// <summary>
    /// An action to perform an insert-attribute operation
    /// </summary>
    public class InsertAttributeAction : PendingUpdateAction {

        private readonly MutableNodeInfo element;
        private readonly NodeName name;
        private readonly SimpleType typeCode;
        private readonly string value;
        private readonly int properties;
        private readonly bool inherit;

        /// <summary>
        ///  Initialise the insert
        /// </summary>
        /// <param name="element"> the element node into which the new attribute is to be inserted</param>
        /// <param name="name">the name of the new attribute</param>
        /// <param name="typeCode">the type of the new attribute</param>
        /// <param name="value">the string value of the new attribute</param>
        /// <param name="properties">other properties of the new attribute node</param>
        /// <param name="inherit">true if the new node should be added to all descendant nodes</param> 

        internal InsertAttributeAction(MutableNodeInfo element, NodeName name, SimpleType typeCode, string value, int properties, bool inherit) {
            this.element = element;
            // The name is passed through fixNodeName before being stored.
            this.name = fixNodeName(name);
            this.typeCode = typeCode;
            this.value = value;
            this.properties = properties;
            this.inherit = inherit;
        }

       /**
	    * Ask whether namespace bindings should be inherited
	    *
	    * @return true if namespace bindings should be inherited by descendants
	    */
        public bool isInheritNamespaces() {
        return inherit;
    }

      

        public override void apply(XPathContext context, System.Collections.Generic.ISet<MutableNodeInfo> affectedRootSet) {
        if (!element.getTreeInfo().isMutable()) {
            throw new XPathException("Attempting to update a non-updatable element", "SXUP0081");
           }
        // A duplicate attribute name on the target raises XUDY0021 when applied, not when queued.
        if (element.getAttributeValue(name.getNamespaceUri(), name.getLocalPart()) != null) {
            throw new XPathException("Attempt to insert an attribute " + name.getDisplayName() + " that is already present on the target element", "XUDY0021");
        }
        affectedRootSet.Add((MutableNodeInfo)element.getRoot());
        element.addAttribute(name, typeCode, value, properties, inherit);
        // Adding an attribute always drops the element's annotation, since it may no longer be
        // valid against its type.
        element.removeTypeAnnotation();

     }

        public override NodeInfo getTargetNode() {
            return element;
        }

        /// <summary>
        /// Get the name of the attribute being inserted
        /// </summary>
        public NodeName getAttributeName() {
            return name;
        }


        public SimpleType getNewTypeCode() {
            return typeCode;
        }


        public string getNewStringValue() {
            return value;
        }


        public override int getApplyPhase() {
        // Runs in the same phase as positioned inserts, before deletes in phase 5.
        return 2;
    }
}
}
