using System.Collections.Generic;
using Saxon.Ejava.lang;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.update
{
    /// <summary>
    /// An action to delete a node
    /// </summary>

    public class DeleteAction : PendingUpdateAction {
    
    

        /**
         * The constant returned by {@link #getPhase}
         */

        public const int PHASE = 5;

        /// <summary>
        /// Held as NodeInfo; the constructor has already checked that it is a MutableNodeInfo.
        /// </summary>
        private readonly NodeInfo targetNode;
        /**
         * Initialise the delete 
         *
         * @param node the node to be deleted
         * @throws IllegalArgumentException if supplied node is not a MutableNodeInfo
         */

        public DeleteAction(NodeInfo node) {
            targetNode = node;
            if (!(node is MutableNodeInfo)) {
                throw new IllegalArgumentException("Attempting to delete a non-updatable node");
            }      
        }

    
     

        public override void apply(XPathContext context, ISet<MutableNodeInfo> affectedRootSet) {
            // A node already deleted, for example by a duplicate delete or by deleting an
            // ancestor, is skipped.
            if (!((MutableNodeInfo)targetNode).isDeleted()) {
                var kind = targetNode.getNodeKind();
                // The parent and root are read before deletion, since they may not be reachable
                // from the node afterwards.
                MutableNodeInfo parent = (MutableNodeInfo)targetNode.getParent();
                affectedRootSet.Add((MutableNodeInfo)targetNode.getRoot());
                ((MutableNodeInfo) targetNode).delete();
                // Removing an element, attribute or text node can change the parent's content, so
                // its type annotation is dropped.
                if (kind == Type.ELEMENT || kind == Type.ATTRIBUTE || kind == Type.TEXT) {
                    parent.removeTypeAnnotation();
                }
            }
        }

        public override NodeInfo getTargetNode() {
            return targetNode;
        }


        /**
         * Get the phase in which this update action is to take place. The delete action takes place
         * after the insert actions, so that a node can be moved and then deleted
         * @return {@link #PHASE}
         */

        public override int getApplyPhase() {
            return PHASE;
        }
    }
}
