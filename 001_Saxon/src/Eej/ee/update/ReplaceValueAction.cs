/*
 * Pending update action that sets a node's string value when applied, then drops the type
 * annotation of element, text and attribute targets.
 */
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;
using System;
using System.Collections.Generic;

namespace Saxon.Eej.ee.update {
    public class ReplaceValueAction: PendingUpdateAction {

        private readonly UnicodeString content;
        private readonly MutableNodeInfo targetNode;

        internal ReplaceValueAction(UnicodeString content, MutableNodeInfo targetNode) {
            this.content = content;
            this.targetNode = targetNode;
        }

        public override void apply(XPathContext context, ISet<MutableNodeInfo> affectedRootSet) {
            // The root is fetched before the value changes and recorded as affected afterwards.
            var root = targetNode.getRoot();
            targetNode.replaceStringValue(content);
            switch (targetNode.getNodeKind()) {
                case Saxon.Hej.type.Type.ELEMENT:
                case Saxon.Hej.type.Type.TEXT:
                case Saxon.Hej.type.Type.ATTRIBUTE:
                    targetNode.removeTypeAnnotation();
                    break;
            }
            affectedRootSet.Add((MutableNodeInfo)root);
        }

        public override NodeInfo getTargetNode() => targetNode;

        /// <summary>
        /// An element target returns phase 4 and every other kind returns 1, so the phase follows
        /// the node kind at the time of the call.
        /// </summary>
        public override int getApplyPhase() => targetNode.getNodeKind() == Saxon.Hej.type.Type.ELEMENT ? 4 : 1;
    }
}
