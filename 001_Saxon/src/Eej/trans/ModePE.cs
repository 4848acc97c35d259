using Saxon.Hej.expr.elab;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.regex;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.expr.sort;

namespace Saxon.Eej.trans
{
    /**
     * Extension to SimpleMode to support streamability analysis
     */
    public class ModePE : SimpleMode
    {
        /**
         * Create a mode
         *
         * @param modeName the name of the mode
         */
        public ModePE(StructuredQName modeName) : base(modeName) { }

        /**
     * Prepare streamability information for the templates in this mode.
     * This is done once all the template rules are known, which is some time
     * after the mode is first created. Preparing streamability information multiple
     * times is a no-op.
     */
        public override void prepareStreamability()
        {
            // A mode not declared streamable is left unchanged. For a streamable mode,
            // streamability is computed before the streamable templates are inverted.
            if (isDeclaredStreamable())
            {
                computeStreamability();
                invertStreamableTemplates();
            }
        }

    }
}
