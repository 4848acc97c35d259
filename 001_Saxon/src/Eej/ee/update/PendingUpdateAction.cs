using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.om;

namespace Saxon.Eej.ee.update
{
    public abstract class PendingUpdateAction
    {
        /// <summary>
        /// Set through setOriginator and read through getOriginator. Null until set.
        /// </summary>
        internal Expression originator;

        /// <summary>
        /// affectedRootSet collects the roots of the trees this action changes.
        /// </summary>
        public abstract void apply(XPathContext context, ISet<MutableNodeInfo> affectedRootSet);

        public abstract NodeInfo getTargetNode();

        /**
    * Get the "phase" in which this update action should be applied
    *
    * @return the application phase: one of {@link Constants#APPLY_PHASE_DELETE},
    * {@link Constants#APPLY_PHASE_INSERT_ATTS},
    * {@link Constants#APPLY_PHASE_REPLACE_DESCENDANTS}
    * {@link Constants#APPLY_PHASE_INSERT_OTHER},
    * {@link Constants#APPLY_PHASE_RENAME}
    */
        public abstract int getApplyPhase();
        /**
        * Keep track of the expression responsible for this update action
        *
        * @param originator the responsible expression
        */

        public void setOriginator(Expression originator)
        {
            this.originator = originator;
        }

        /**
        * Get the expression responsible for this update action
        *
        * @return the responsible expression
        */

        public Expression getOriginator()
        {
            return originator;
        }

        /**
        * Make sure a NodeName is fingerprinted if necessary
        *
        * @param name the supplied name
        * @return a name that is guaranteed to be fingerprinted
        */

        protected internal NodeName fixNodeName(NodeName name)
        {
            // Names taken from an existing node are copied into a standalone FingerprintedQName,
            // so the pending action does not keep referring to the source node. Any existing
            // fingerprint is reused.
            if (name is NameOfNode)
            {
                if (name.hasFingerprint())
                {
                    return new FingerprintedQName(name.getPrefix(), name.getNamespaceUri(), name.getLocalPart(),
                                                  name.getFingerprint());
                }
                else
                {
                    return new FingerprintedQName(name.getPrefix(), name.getNamespaceUri(), name.getLocalPart());
                }
            }

            // Names of any other kind are returned as they are.
            return name;
        }
    }
}
