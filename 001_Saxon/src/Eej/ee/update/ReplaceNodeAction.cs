/*
 * Pending update action that replaces a non-attribute node with an array of already-built nodes,
 * which may be empty, when the update list is applied.
 */
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using System.Collections.Generic;

namespace Saxon.Eej.ee.update {
    public class ReplaceNodeAction: PendingUpdateAction {

        private readonly NodeInfo[] content;
        private readonly MutableNodeInfo targetNode;

        private readonly bool inherit; // true if inherit namespaces = true
        
        internal ReplaceNodeAction(NodeInfo[] content, MutableNodeInfo targetNode, bool inherit) {
            this.content = content;
            this.targetNode = targetNode;
            this.inherit = inherit;
        }

        public override void apply(XPathContext context, ISet<MutableNodeInfo> affectedRootSet) {
            if (!targetNode.getTreeInfo().isMutable()) {
                throw new XPathException("Attempting to update a non-updatable element", "SXUP0081");
            }
            var root = targetNode.getRoot();
            var parent = (MutableNodeInfo)targetNode.getParent();
            // If the parent or the target was deleted by an earlier action, nothing happens and no
            // root is recorded. Otherwise the parent loses its type annotation because its content
            // has changed.
            if (!(parent.isDeleted() || targetNode.isDeleted())) {
                targetNode.replace(content, inherit);
                affectedRootSet.Add((MutableNodeInfo)root);
                parent.removeTypeAnnotation();
            }
        }

        public override NodeInfo getTargetNode() => targetNode;

        public NodeInfo[] getNewContent() => content;

        public override int getApplyPhase() => 3;
    }
}
