/*
 * Pending update action that replaces one attribute of an element with a set of new attributes
 * when the update list is applied. apply removes the old attribute first and then adds each new
 * one, refusing any name already present. It then drops the element's type annotation and records
 * the element's root as affected.
 */
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.type;
using System.Collections.Generic;

namespace Saxon.Eej.ee.update {
    /// <summary>
    /// A pending update action for replacing attributes.
    /// </summary>
    public class ReplaceAttributeAction: PendingUpdateAction {

        private readonly NodeInfo element;
        private readonly NodeInfo oldAttribute;
        private readonly AttributeMap newAttributes;
        private readonly bool inherit;

        internal ReplaceAttributeAction(NodeInfo element, NodeInfo oldAttribute,
                                      AttributeMap newAttributes, bool inherit) {
            this.element = element;
            this.oldAttribute = oldAttribute;
            this.newAttributes = newAttributes;
            this.inherit = inherit;
        }

        public bool isInheritNamespaces() => inherit;

        public override void apply(Saxon.Hej.expr.XPathContext context, ISet<MutableNodeInfo> affectedRootSet) {
            // Checked at apply time: the element must be a MutableNodeInfo in a mutable tree, or
            // SXUP0081 is raised.
            if (!(element is MutableNodeInfo) || !element.getTreeInfo().isMutable()) {
                throw new Saxon.Hej.trans.XPathException("Attempting to update a non-updatable element", "SXUP0081");
            }
            affectedRootSet.Add((MutableNodeInfo)element.getRoot());
            var targetNode = (MutableNodeInfo)element;
            // The old attribute is removed before any additions, so replacing attribute a with a
            // new a of the same name does not trip the duplicate check below.
            targetNode.removeAttribute(oldAttribute);
            var size = newAttributes.size();
            foreach (AttributeInfo att in newAttributes) {
                var newName = att.getNodeName();
                var type = att.getType();
                var value = att.getValue();
                var props = att.getProperties();
                // A new name matching an attribute still on the element, compared by URI and local
                // name, aborts the apply.
                if (element.getAttributeValue(newName.getNamespaceUri(), newName.getLocalPart()) != null) {
                    throw new Saxon.Hej.trans.XPathException("Attempting to add an attribute that already exists");
                }
                ((MutableNodeInfo)element).addAttribute(newName, type, value, props, inherit);
            }
            ((MutableNodeInfo)element).removeTypeAnnotation();

        }

        public override NodeInfo getTargetNode() => element;

        public NodeInfo getOldAttribute() => oldAttribute;

        public AttributeMap getNewAttributes() => newAttributes;

        public override int getApplyPhase() => 3;
    }
}
