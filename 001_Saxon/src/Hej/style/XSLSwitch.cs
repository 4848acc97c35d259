namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.functions;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// xsl:switch (XSLT 4.0): the content of the first xsl:when whose atomized test value holds an item deep-equal
    /// to the atomized select value (or is empty when that is), else of xsl:otherwise.
    /// </summary>
    public class XSLSwitch : StyleElement
    {
        private Expression select;

        public override bool isInstruction() => true;

        protected internal override bool mayContainFallback() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                if (att.getNodeName().hasURI(NamespaceUri.NULL) && att.getNodeName().getLocalPart() == "select")
                {
                    select = makeExpression(att.getValue(), att);
                }
                else
                {
                    checkUnknownAttribute(att.getNodeName());
                }
            }
            // select is required, and its absence is reported as soon as the attributes are read.
            if (select == null)
            {
                reportAbsence("select");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            requireXslt40Element();
            bool hasWhen = false;
            // Every child must be xsl:when, xsl:otherwise or xsl:fallback, and at least one must
            // be xsl:when.
            foreach (NodeInfo child in children())
            {
                hasWhen |= child is XSLWhen;
                if (!(child is XSLWhen || child is XSLOtherwise || child is XSLFallback))
                {
                    compileError("Only xsl:when, xsl:otherwise and xsl:fallback are allowed within xsl:switch", "XTSE0010");
                }
            }
            if (!hasWhen)
            {
                compileError("xsl:switch must contain at least one xsl:when", "XTSE0010");
            }
            select = typeCheck("select", select);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            RetainedStaticContext rsc = makeRetainedStaticContext();
            // The select value is atomized, must hold zero or one item, and is bound once to a
            // hidden variable. Every branch therefore compares against the same single evaluation.
            LetExpression operand = hidden("switch", CardinalityChecker.makeCardinalityChecker(new Atomizer(select, null),
                StaticProperty.ALLOWS_ZERO_OR_ONE, () => new RoleDiagnostic(RoleDiagnostic.INSTRUCTION, "xsl:switch/@select", 0)));
            List<Expression> conditions = new List<Expression>();
            List<Expression> actions = new List<Expression>();
            foreach (NodeInfo child in children())
            {
                if (child is XSLWhen w)
                {
                    // let $t := data(test) return deep-equal($sw, $t) or (some $c in $t satisfies deep-equal($sw, $c))
                    LetExpression values = hidden("case", new Atomizer(w.getCondition(), null));
                    // The "some" branch lets a test with several values match any one of them. For
                    // example, test="1, 2, 3" matches a select value of 2.
                    QuantifiedExpression some = new QuantifiedExpression();
                    some.setOperator(QuantifiedExpression.Qualifier.SOME);
                    some.setVariableQName(new StructuredQName("", NamespaceUri.SAXON_GENERATED_VARIABLE, "item"));
                    some.setRequiredType(SequenceType.ANY_SEQUENCE);
                    some.setSequence(new LocalVariableReference(values));
                    some.setAction(SystemFunction.makeCall("deep-equal", rsc, new LocalVariableReference(operand), new LocalVariableReference(some)));
                    // Comparing the whole sequence is what lets an empty select match an empty
                    // test value, because "some" over an empty sequence is false.
                    values.setAction(new OrExpression(SystemFunction.makeCall("deep-equal", rsc,
                        new LocalVariableReference(operand), new LocalVariableReference(values)), some));
                    conditions.Add(values);
                    actions.Add(w.compileSequenceConstructor(exec, decl, false));
                }
                else if (child is XSLOtherwise o)
                {
                    // xsl:otherwise becomes an always-true condition. Choose takes the first true
                    // condition, so child order decides which branch wins.
                    conditions.Add(Literal.makeLiteral(BooleanValue.TRUE));
                    actions.Add(o.compileSequenceConstructor(exec, decl, false));
                }
            }
            // The Choose is the action of the let, so the hidden operand variable is in scope for
            // every condition.
            operand.setAction(new Choose(conditions.ToArray(), actions.ToArray()));
            operand.setRetainedStaticContext(rsc);
            return operand;
        }

        /// <summary>
        /// Hidden variables live in the generated-variable namespace, so they cannot clash with
        /// variable names in the stylesheet.
        /// </summary>
        private static LetExpression hidden(string name, Expression value)
        {
            LetExpression let = new LetExpression();
            let.setVariableQName(new StructuredQName("", NamespaceUri.SAXON_GENERATED_VARIABLE, name));
            let.setRequiredType(SequenceType.ANY_SEQUENCE);
            let.setSequence(value);
            return let;
        }
    }
}
