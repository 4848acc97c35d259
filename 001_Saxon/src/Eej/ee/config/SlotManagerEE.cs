/*
 * Extends slot allocation so that each slot number also records the LocalBinding that claimed it,
 * and uses that record when dumping a stack frame for diagnostics. allocateSlotNumber must run for
 * a binding before showStackFrame can label that binding's slot. showStackFrame writes the focus,
 * the local and tunnel parameters and the non-null local variables to the logger. It swallows any
 * exception, so a failed dump never disturbs the caller.
 */
using System;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.z;
using Array = System.Array;

namespace Saxon.Eej.ee.config {

    /**
 * This subclass of SlotManager keeps a record of the bindings allocated to each slot,
 * so that expressions can be interrogated to associate variable values with variable names
 * (used in debugging, amongst other things).
 */
    public class SlotManagerEE : SlotManager {

        /// <summary>
        /// Maps a slot number to its binding, and is filled only for non-null bindings; a slot with
        /// no entry gets no extra text in the dump.
        /// </summary>
        private readonly IntHashMap<LocalBinding> bindings = new IntHashMap<LocalBinding>();

        public override int allocateSlotNumber(StructuredQName qName, LocalBinding binding) {
            // The base class picks the number and this override only records it, so the numbering
            // itself is unchanged.
            int i = base.allocateSlotNumber(qName, binding);
            if (binding != null) {
                bindings.put(i, binding);
            }
            return i;
        }

        public override void showStackFrame(XPathContext context, Logger logger) {
            try {
                if (context == null) {
                    return;
                }
                if (context.getContextItem() == null) {
                    logger.info("     Focus: absent");
                } else {
                    logger.info("     Focus");
                    string s;
                    if (context.getContextItem() is NodeInfo) {
                        s = Saxon.Hej.tree.util.Navigator.getPath((NodeInfo) context.getContextItem());
                    } else {
                        s = Err.depict(context.getContextItem()).ToString();
                    }
                    logger.info("        Context item: " + s);
                    logger.info("        Context position: " + context.getCurrentIterator().position());
                }
                ParameterSet localParams = context.getLocalParameters();
                if (localParams != null && localParams.size() > 0) {
                    logger.info("     Local parameters");
                    showParameterSet(context.getLocalParameters(), logger);
                }
                ParameterSet tunnelParams = context.getTunnelParameters();
                if (tunnelParams != null && tunnelParams.size() > 0) {
                    logger.info("     Tunnel parameters");
                    showParameterSet(context.getTunnelParameters(), logger);
                }

                StackFrame frame = context.getStackFrame();
                SlotManager map = frame.getStackFrameMap();
                Sequence[] values = frame.getStackFrameValues();
                // If the value array length differs from the map's variable count, the slots
                // cannot be paired with names one to one. The dump therefore stops after the
                // warning rather than indexing past either array.
                if (map.getNumberOfVariables() != values.Length) {
                    logger.info("     Inconsistent stack frame: expecting " +
                                          map.getNumberOfVariables() + " variables, but found " +
                                          values.Length);
                    return;
                }
                if (map.getNumberOfVariables() > 0) {
                    logger.info("     Local variables");
                    bool found = false;
                    for (int i = 0; i < map.getNumberOfVariables(); i++) {
                        // Null values are skipped: with three slots holding null, "x" and null,
                        // only the middle one is written.
                        if (values[i] != null) {
                            StructuredQName var = map.getVariableMap()[i];
                            String extra = "";
                            LocalBinding binding = bindings.get(i);
                            // Variables in the generated-variable namespace have no user-visible
                            // name. For those bound by an Assignation, the bound expression is
                            // shown in braces to identify them.
                            if (var.hasURI(NamespaceUri.SAXON_GENERATED_VARIABLE) && binding is Assignation) {
                                extra = " {" + ((Assignation) binding).getSequence().toShortString() + "}";
                            }
                            logger.info("        $" + var.getDisplayName() + extra + " = " + Err.depictSequence(values[i]));
                            found = true;
                        }
                    }
                    // Reached when every slot value was null, so the header is not left with no
                    // entries under it.
                    if (!found) {
                        logger.info("        (All variables are null)");
                    }
                }
            } catch (Exception) {
                // ignore any failure
            }
        }

        /// <summary>
        /// Works on a copy so that materializing lazily evaluated values does not alter the
        /// caller's set. If copying or materializing throws an XPathException, the original set is
        /// listed as it stands.
        /// </summary>
        private void showParameterSet(ParameterSet @params, Logger logger) {
            ParameterSet ps;
            try {
                ps = new ParameterSet(@params, 0);
                ps.materializeValues();  // in case the value has been lazily evaluated and requires a context object
            } catch (XPathException) {
                ps = @params;
            }
            for (int i = 0; i < ps.size(); i++) {
                logger.info("        $" + ps.getParameterNames()[i].getDisplayName() + " = " +
                                    Err.depictSequence(ps.getValue(i)));
            }
        }

    }
}
