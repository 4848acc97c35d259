using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.trans
{

    /// <summary>
    /// An AncestorCharacteristic represents a test of whether a node has, or does not have (this time no need
    /// for a <code>not</code>(), an ancestor node matching a pattern.
    /// </summary>
    public class AncestorCharacteristic : Characteristic {

        private readonly Pattern pattern;
        private readonly bool isParent;  // true if it's the parent that matters, false if it's any ancestor

        public AncestorCharacteristic(Pattern pattern, bool isParent) {
            this.pattern = pattern;
            this.isParent = isParent;
        }

        public override BooleanValue evaluate(XPathContext context) {
            Item item = context.getContextItem();
            // Items that are not nodes have no ancestors, so the result is false.
            if (!(item is NodeInfo node)) {
                return  BooleanValue.FALSE;
            }
            if (isParent)  {
                // For a parentless node this passes null into matchesItem.
                return BooleanValue.get(pattern.matchesItem(node.getParent(), context));
            } else {
                // The walk starts at the parent and stops after the root.
                node = (NodeInfo)node.getParent();
                while (node != null) {
                    if (pattern.matchesItem(node, context)) {
                        return BooleanValue.TRUE;
                    }
                    node = (NodeInfo)node.getParent();
                }
                return BooleanValue.FALSE;
            }
        }

        public override int GetHashCode() {
            // The two constants make P/ and P// hash differently even for the same pattern.
            return pattern.GetHashCode() ^ (isParent ? 8484 : 7373);
        }

        public override bool Equals(object obj) {
            // Patterns are compared with isEqual, so structurally equal patterns can share one
            // characteristic.
            return obj is AncestorCharacteristic && pattern.isEqual(((AncestorCharacteristic)obj).pattern) && isParent == ((AncestorCharacteristic)obj).isParent;
        }

        public override string ToString() {
            return pattern + (isParent ? "/" : "//");
        }

    }
}
