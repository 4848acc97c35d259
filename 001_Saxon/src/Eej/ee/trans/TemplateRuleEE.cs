/*
 * Adds streaming support and deferred compilation to a template rule. prepareInitializer attaches
 * a TemplateRuleInitializer, and initialize runs it once under a lock. The initializer compiles,
 * type checks and optimizes the body and allocates slots. For a mode declared streamable it also
 * checks that the rule is actually streamable and inverts a consuming body; otherwise an inversion
 * is built only when getInversion asks for it.
 */
using System.Collections.Generic;
using Saxon.Ejava.lang;
using Saxon.Ejava.util.function;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Eej.ee.stream;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.trans
{
    public class TemplateRuleEE : TemplateRule
    {

        private bool declaredStreamable = false;

        /// <summary>
        /// Non-null until initialize has run it successfully; it is then cleared so that
        /// compilation happens only once.
        /// </summary>
        private TemplateRuleInitializer initializer = null;

        /**
         * an optimized inversion of the template body
         */

        ComponentInversion inversion = null;

        public TemplateRuleEE()
        {
        }

        public override void setDeclaredStreamable(bool streamable)
        {
            declaredStreamable = streamable;
        }

        /**
         * Ask whether the template rule has been declared streamable
         *
         * @return true if @streamable="yes" is present; false if @streamable="no"
         * or unspecified
         */

        public override bool isDeclaredStreamable()
        {
            return declaredStreamable;
        }

        public void setInitializer(TemplateRuleInitializer initializer)
        {
            this.initializer = initializer;
        }

        public TemplateRuleInitializer getInitializer()
        {
            return initializer;
        }

        public override void prepareInitializer(Compilation compilation, ComponentDeclaration decl)
        {
            // An existing initializer is kept, so repeated calls do not replace a pending
            // compilation.
            if (getInitializer() == null)
            {
                setInitializer(new TemplateRuleInitializer(compilation, decl, this));
            }
        }

        public override void initialize()
        {
            // The lock makes concurrent first calls wait so that only one runs the initializer. If
            // init throws, the field is not cleared, and a later call reaches init again, which
            // then does nothing.
            lock (this)
            {
                if (initializer != null)
                {
                    initializer.init();
                    initializer = null;
                }
            }
        }

        /**
         * Determine whether this template rule is streamable according to the rules for
         * "constructing streamable XSLT stylesheets"
         *
         * @param reasons a list to which reasons are appended if the template rule is
         *                not actually streamable
         * @return true if the template rule is actually streamable
         */

        public bool isActuallyStreamable(IList<string> reasons)
        {
            // The checks run in order and stop at the first failure, so this method adds at most
            // one reason of its own; reasons may be null when only the answer is wanted.
            if (matchPattern == null)
            {
                if (reasons != null)
                {
                    reasons.Add("There is no match pattern");
                }
                return false;
            }
            if (!matchPattern.isMotionless())
            {
                if (reasons != null)
                {
                    reasons.Add("The match pattern is not motionless");
                }
                return false;
            }
            if (body == null)
            {
                if (reasons != null)
                {
                    reasons.Add("The template has no body");
                }
                return false;
            }
            ContextItemStaticInfoEE info = (ContextItemStaticInfoEE)body.getConfiguration().makeContextItemStaticInfo(matchPattern.getItemType());
            // If the match pattern's item type can include nodes, the context item is treated as a
            // striding streamed node; otherwise it is grounded. The cast requires the
            // configuration to produce ContextItemStaticInfoEE objects.
            if (matchPattern.getItemType().getUType().overlaps(UType.XNODE)) {
                info.setContextPostureStriding();
            } else {
                info.setContextPostureGrounded();
            }
            // The rule is streamable only when the body's result is grounded, that is, holds no
            // streamed nodes.
            if (Streamability.getStreamability(body, info, reasons).getPosture() == Posture.GROUNDED) {
                return true;
            }
            if (reasons != null)
            {
                reasons.Add("The result of the template rule can contain streamed nodes");
            }
            return false;
        }

        public void makeInversion()
        {
            // The field is set only after invert succeeds, so a failure leaves it null and a later
            // call tries again; the streamability result only chooses the error wording.
            if (inversion == null) {
                ComponentInversion inv = new ComponentInversion(getBody());
                inv.setStackFrame(getStackFrameMap());
                inv.invert(isActuallyStreamable(null));
                inversion = inv;
            }
        }

        public ComponentInversion getInversion()
        {
            if (inversion == null)
            {
                makeInversion();
            }
            return inversion;
        }


    }


    /// <summary>
    /// Compiles one template rule on demand, keeping the compilation, declaration, source template
    /// and mode name that init needs later.
    /// </summary>
    public class TemplateRuleInitializer
    {
        private readonly Compilation compilation;
        private readonly XSLTemplate xslTemplate;
        private readonly ComponentDeclaration decl;
        private readonly StructuredQName modeName;
        private readonly TemplateRuleEE templateRule;

        /// <summary>
        /// Cleared after the first run, whether it succeeded or failed, so later calls to init do
        /// nothing.
        /// </summary>
        private bool firstTime = true;

        internal TemplateRuleInitializer(Compilation comp, ComponentDeclaration decl, TemplateRuleEE templateRule)
        {
            compilation = comp;
            this.decl = decl;
            this.templateRule = templateRule;
            // Only the mode's name is kept; the Mode itself is looked up again when init runs.
            modeName = templateRule.getMode().getModeName();

            xslTemplate = (XSLTemplate)decl.getSourceElement();
        }

        public void init()
        {
            lock (this)
            {
                if (firstTime)
                {
                    try
                    {
                        // The source template is compiled first so that the rule has a body to
                        // type check.
                        xslTemplate.jitCompile(compilation, decl);

                        Configuration config = compilation.getConfiguration();

                        ExpressionVisitor visitor = new ExpressionVisitor(config);
                        visitor.setStaticContext(xslTemplate.getStaticContext());

                        ContextItemStaticInfo itemType = new ContextItemStaticInfo(
                                xslTemplate.getContextItemTypeForTemplateRule(templateRule));

                        // Whether the mode is declared streamable drives both the optimization
                        // setting here and the streamability checks after optimization.
                        Mode mode = compilation.getPrincipalStylesheetModule().getRuleManager().obtainMode(modeName, false).getActor();
                        visitor.setOptimizeForStreaming(mode.isDeclaredStreamable());
                        Expression binding = templateRule.getBody().typeCheck(visitor, itemType);

                        // The striding posture is set after the type check, so the optimization
                        // below sees a streamed context item.
                        itemType.setContextPostureStriding();
                        TypeHierarchy th = config.getTypeHierarchy();
                        // A required type of item()* accepts any result, so the extra static check
                        // against the declared result type is skipped.
                        if (!SequenceType.ANY_SEQUENCE.isSameType(templateRule.getRequiredType(), th)) {
                            TypeChecker tc = config.getTypeChecker(false);
                            Supplier<RoleDiagnostic> role = () => new RoleDiagnostic(
                            RoleDiagnostic.TEMPLATE_RESULT,
                            xslTemplate.getDiagnosticId(),
                            0);
                            binding = tc.staticTypeCheck(binding, templateRule.getRequiredType(), role, visitor);
                        }

                        // The optimized expression replaces the body, and every later step works
                        // on the new body.
                        templateRule.setBody(ExpressionTool.optimizeComponentBody(binding, compilation, visitor, itemType, false));

                        Actor.allocateBindingSlotsRecursive(
                                xslTemplate.getPackageData(),
                                mode,
                                templateRule.getBody(),
                                mode.getDeclaringComponent().getComponentBindings());

                        if (compilation.getCompilerInfo().getCodeInjector() != null) {
                            compilation.getCompilerInfo().getCodeInjector().process(templateRule);
                        }

                        // Local slots are numbered from the stack frame's current variable count,
                        // so slots already allocated keep their numbers.
                        ExpressionTool.allocateSlots(
                                templateRule.getBody(),
                                templateRule.getStackFrameMap().getNumberOfVariables(),
                                templateRule.getStackFrameMap());

                        if (mode.isDeclaredStreamable()) {
                            IList<string> reasons = new List<string>();
                            // The error lists each reason on its own bulleted line under the
                            // heading, with code XTSE3430.
                            if (!templateRule.isActuallyStreamable(reasons)) {
                                StringBuilder sb = new StringBuilder("Template rule is not streamable");
                                foreach (string s in reasons) {
                                    sb.append("\n  * ").append(s);
                                }
                                throw new XPathException(sb.ToString(), "XTSE3430", templateRule);
                            }
                            // Only a consuming body is inverted here; other bodies get an
                            // inversion only if getInversion is called later.
                            if (Streamability.getSweep(templateRule.getBody()) == Sweep.CONSUMING) {
                                templateRule.makeInversion();
                            }

                        }
                    }
                    catch (XPathException e)
                    {
                        // On failure the body becomes an ErrorExpression wrapping the error, and
                        // the error is rethrown.
                        templateRule.setBody(new ErrorExpression(new XmlProcessingException(e)));
                        firstTime = false;
                        throw;
                    }
                    firstTime = false;
                }
            }

        }
    }
}
