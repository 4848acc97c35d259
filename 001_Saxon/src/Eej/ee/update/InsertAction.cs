/*
 * Records one insertion of a fixed array of nodes relative to a mutable target node, to run later
 * when the pending update list is applied. apply inserts the nodes as children or siblings
 * according to the position. If any inserted node is an element or text node, it removes the type
 * annotation from the node whose children changed. It then adds the target's root to the affected
 * set. getApplyPhase places "into" insertions before all other positions.
 */
using System.Collections.Generic;
using Saxon.Ejava.lang;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.update
{
    /// <summary>
    /// An action to perform an insert operation
    /// </summary>
    public class InsertAction : PendingUpdateAction {

        /// <summary>
        /// The nodes to insert, kept in order and passed whole to insertChildren or insertSiblings.
        /// </summary>
        private readonly NodeInfo[] content;
        private readonly MutableNodeInfo targetNode;
        private readonly InsertPosition position;
        /// <summary>
        /// Passed unchanged to the tree's insert methods.
        /// </summary>
        private readonly bool inheritNamespaces;

        public InsertAction(
                NodeInfo[] content, MutableNodeInfo targetNode, InsertPosition position, bool inherit) 
        {
            this.content = content;
            this.targetNode = targetNode;
            this.position = position;
            inheritNamespaces = inherit;
        }

        public override void apply(XPathContext context, ISet<MutableNodeInfo> affectedRootSet) {
            // Mutability is checked when the action runs, not when it is built.
            if (!targetNode.getTreeInfo().isMutable()) {
                throw new XPathException("Attempting to update a non-updatable element", "SXUP0081");
            }
            // Only element or text content changes the type annotation. For example, content
            // [attribute, comment] leaves invalidate false, while [comment, element] sets it at
            // the second node and stops the scan.
            bool invalidate = false;
            foreach (NodeInfo n in content) {
                int kind = n.getNodeKind();
                if (kind == Type.ELEMENT || kind == Type.TEXT) {
                    invalidate = true;
                    break;
                }
            }
            // FIRST inserts at the start of the children, LAST and INTO append at the end, and
            // BEFORE and AFTER insert siblings.
            switch (position) {
                case InsertPosition.FIRST:
                    targetNode.insertChildren(content, true, inheritNamespaces);
                    if (invalidate) {
                        targetNode.removeTypeAnnotation();
                    }
                    break;
                case InsertPosition.LAST:
                case InsertPosition.INTO:
                    targetNode.insertChildren(content, false, inheritNamespaces);
                    if (invalidate) {
                        targetNode.removeTypeAnnotation();
                    }
                    break;
                // A sibling insert changes the parent's children, so it is the parent's annotation
                // that is dropped.
                case InsertPosition.BEFORE:
                    targetNode.insertSiblings(content, true, inheritNamespaces);
                    if (invalidate) {
                        ((MutableNodeInfo)targetNode.getParent()).removeTypeAnnotation();
                    }
                    break;
                case InsertPosition.AFTER:
                    targetNode.insertSiblings(content, false, inheritNamespaces);
                    if (invalidate) {
                        ((MutableNodeInfo)targetNode.getParent()).removeTypeAnnotation();
                    }
                    break;
                default:
                    throw new UnsupportedOperationException("Unknown insert position " + position);
            }
            // The root is recorded only after the switch completes, so a failed insert adds
            // nothing to the affected set.
            affectedRootSet.Add((MutableNodeInfo)targetNode.getRoot());
            
        }

        public override NodeInfo getTargetNode() {
            return targetNode;
        }

        /// <summary>
        /// INTO actions run in phase 1 and all other positions in phase 2, both ahead of
        /// DeleteAction's phase 5.
        /// </summary>
        public override int getApplyPhase() {
            return position == InsertPosition.INTO ? 1 : 2;
        }
    }
}
