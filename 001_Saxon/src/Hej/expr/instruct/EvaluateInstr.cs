namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.functions;
    using Saxon.Hej.ma.map;
    using Saxon.Hej.om;
    using Saxon.Hej.sxpath;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// xsl:evaluate: the XPath expression given as a string is compiled at run time, in a static
    /// context with the namespaces of the namespace-context node (else those of the instruction), the
    /// base URI given (else the instruction's), the functions of the stylesheet and the parameters
    /// (from with-params and xsl:with-param) as variables, then evaluated with the context-item as
    /// focus; the result is coerced to the type given by "as".
    /// </summary>
    public class EvaluateInstr : Expression
    {
        private readonly Operand xpathOp, contextItemOp, baseUriOp, namespaceContextOp, withParamsOp, schemaAwareOp;
        /// <summary>
        /// Starts as an empty array, not null, so operands, iterate, copy and export can loop over
        /// it unchecked.
        /// </summary>
        private WithParam[] actualParams = WithParam.EMPTY_ARRAY;
        private readonly SequenceType requiredType;
        private readonly FunctionLibrary functionLibrary;

        /// <param name="contextItem">null for an absent focus; so too for the other optional operands</param>
        public EvaluateInstr(Expression xpath, SequenceType requiredType, Expression contextItem, Expression baseUri,
            Expression namespaceContext, Expression withParams, Expression schemaAware, FunctionLibrary functionLibrary)
        {
            xpathOp = new Operand(this, xpath, OperandRole.SINGLE_ATOMIC);
            // Absent optional operands stay null rather than becoming empty literals. Every use
            // tests for null, and operandSparseList receives them as they are.
            contextItemOp = contextItem == null ? null : new Operand(this, contextItem, OperandRole.NAVIGATE);
            baseUriOp = baseUri == null ? null : new Operand(this, baseUri, OperandRole.SINGLE_ATOMIC);
            namespaceContextOp = namespaceContext == null ? null : new Operand(this, namespaceContext, OperandRole.INSPECT);
            withParamsOp = withParams == null ? null : new Operand(this, withParams, OperandRole.NAVIGATE);
            schemaAwareOp = schemaAware == null ? null : new Operand(this, schemaAware, OperandRole.SINGLE_ATOMIC);
            // With no "as", the result is coerced to item()*, which accepts any value.
            this.requiredType = requiredType ?? SequenceType.ANY_SEQUENCE;
            this.functionLibrary = functionLibrary;
        }

        public void setActualParameters(WithParam[] parameters)
        {
            actualParams = parameters;
        }

        public override string getExpressionName() => "evaluate";

        public override IEnumerable<Operand> operands()
        {
            List<Operand> list = new List<Operand>(operandSparseList(xpathOp, contextItemOp, baseUriOp, namespaceContextOp, withParamsOp, schemaAwareOp));
            WithParam.gatherOperands(this, actualParams, list);
            return list;
        }

        public override type.ItemType getItemType() => requiredType.getPrimaryType();

        protected internal override int computeCardinality() => requiredType.getCardinality();

        public override int getImplementationMethod() => ITERATE_METHOD;

        public override SequenceIterator iterate(XPathContext context)
        {
            // The base URI, namespaces and variables depend on values computed in this dynamic
            // context, so they are applied on each evaluation.
            IndependentContext env = getRetainedStaticContext().reinstate();
            env.setFunctionLibrary(functionLibrary);
            env.setExecutable(context.getController().getExecutable());
            if (baseUriOp != null)
            {
                env.setBaseURI(baseUriOp.getChildExpression().evaluateAsString(context).ToString());
            }
            if (namespaceContextOp != null)
            {
                // The namespace-context must evaluate to a node. An empty result or a non-node is
                // XTTE3170.
                env.setNamespaces(namespaceContextOp.getChildExpression().evaluateItem(context) as NodeInfo
                    ?? throw new XPathException("The namespace-context of xsl:evaluate must be a single node", "XTTE3170", getLocation()));
            }
            if (schemaAwareOp != null)
            {
                // Without imported schema types to offer, "yes" adds nothing to the static context.
                string sa = Whitespace.trim(schemaAwareOp.getChildExpression().evaluateAsString(context).ToString());
                // After trimming, any of the six boolean spellings is accepted, for example " yes
                // " or "0". Anything else is XTDE0030.
                if (!(sa is "yes" or "no" or "true" or "false" or "1" or "0"))
                {
                    throw new XPathException("The schema-aware attribute of xsl:evaluate must be yes or no", "XTDE0030", getLocation());
                }
            }
            // Keyed by QName, so an xsl:with-param overwrites a with-params map entry of the same
            // name because it is added later.
            Dictionary<StructuredQName, Sequence> values = new Dictionary<StructuredQName, Sequence>();
            if (withParamsOp != null)
            {
                // The with-params operand is taken to be a single map. Each key must be a QName
                // (XTTE3165).
                foreach (ma.map.KeyValuePair pair in ((MapItem)withParamsOp.getChildExpression().evaluateItem(context)).keyValuePairs())
                {
                    values[(pair.key as QNameValue ?? throw new XPathException("The keys of the with-params map of xsl:evaluate must be QNames", "XTTE3165", getLocation()))
                        .getStructuredQName()] = pair.value;
                }
            }
            foreach (WithParam w in actualParams)
            {
                values[w.getVariableQName()] = w.getSelectValue(context);
            }
            Dictionary<XPathVariable, Sequence> variables = new Dictionary<XPathVariable, Sequence>();
            foreach (KeyValuePair<StructuredQName, Sequence> v in values)
            {
                // Each name is declared before the string is compiled, so references to it in the
                // expression resolve.
                variables[env.declareVariable(v.Key)] = v.Value;
            }
            Item contextItem = null;
            if (contextItemOp != null)
            {
                // At most two items are read. The second is fetched only to reject a context-item
                // of more than one item. An empty result leaves the focus absent.
                SequenceIterator ci = contextItemOp.getChildExpression().iterate(context);
                contextItem = ci.next();
                if (contextItem != null && ci.next() != null)
                {
                    throw new XPathException("The context-item of xsl:evaluate must be a single item", "XTTE3210", getLocation());
                }
            }
            XPathEvaluator evaluator = new XPathEvaluator(context.getConfiguration());
            evaluator.setStaticContext(env);
            XPathExpression target;
            try
            {
                target = evaluator.createExpression(xpathOp.getChildExpression().evaluateAsString(context).ToString());
            }
            catch (XPathException e) when (e.isStaticError() || e.getErrorCodeQName()?.getLocalPart().StartsWith("XPST") == true)
            {
                throw new XPathException("Static error in the expression of xsl:evaluate: " + e.Message, "XTDE3160", getLocation());
            }
            XPathDynamicContext dc = target.createDynamicContext(context.getController(), contextItem);
            foreach (KeyValuePair<XPathVariable, Sequence> v in variables)
            {
                dc.setVariable(v.Key, v.Value);
            }
            Configuration config = context.getConfiguration();
            // The whole result is grounded before coercion, so the expression is fully evaluated
            // even if the caller reads only the first item. Type errors name xsl:evaluate.
            return type.coercion.CoercionRules.forVersion(config, 31).coerce(SequenceTool.toGroundedValue(target.iterate(dc)), requiredType, SequenceType.ANY_SEQUENCE, config,
                () => new RoleDiagnostic(RoleDiagnostic.INSTRUCTION, "xsl:evaluate", 0), getLocation()).iterate();
        }

        public override Expression copy(RebindingMap rebindings)
        {
            EvaluateInstr e = new EvaluateInstr(xpathOp.getChildExpression().copy(rebindings), requiredType, contextItemOp?.getChildExpression().copy(rebindings),
                baseUriOp?.getChildExpression().copy(rebindings), namespaceContextOp?.getChildExpression().copy(rebindings),
                withParamsOp?.getChildExpression().copy(rebindings), schemaAwareOp?.getChildExpression().copy(rebindings), functionLibrary);
            // The parameters are copied against the new instance e, so their operands get it as
            // parent.
            e.actualParams = WithParam.copy(e, actualParams, rebindings);
            ExpressionTool.copyLocationInfo(this, e);
            return e;
        }

        /// <summary>Export the required type, each operand present with its role, and the parameters.</summary>
        public override void export(trace.ExpressionPresenter @out)
        {
            @out.startElement("evaluate", this);
            @out.emitAttribute("as", requiredType.toExportString());
            // roles and ops are parallel arrays whose orders must match. Absent operands are
            // skipped, so no role is emitted for them.
            string[] roles = { "xpath", "cxt", "baseUri", "nsCxt", "wp", "sa" };
            Operand[] ops = { xpathOp, contextItemOp, baseUriOp, namespaceContextOp, withParamsOp, schemaAwareOp };
            for (int i = 0; i < ops.Length; i++)
            {
                if (ops[i] != null)
                {
                    @out.setChildRole(roles[i]);
                    ops[i].getChildExpression().export(@out);
                }
            }
            WithParam.exportParameters(actualParams, WithParam.EMPTY_ARRAY, @out);
            @out.endElement();
        }
    }
}
