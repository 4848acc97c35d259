namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.sxpath;
    using Saxon.Hej.type;
    using Saxon.Hej.type.gnode;
    using Saxon.Hej.value;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// xsl:analyze-string: the string is split by fn:analyze-string into matching and
    /// non-matching substrings, and each is processed by xsl:matching-substring or
    /// xsl:non-matching-substring with the substring as context item; within
    /// xsl:matching-substring, regex-group(n) gives the captured groups of the match.
    /// </summary>
    public class XSLAnalyzeString : StyleElement
    {
        private Expression select, regex, flags;

        public override bool isInstruction() => true;

        protected internal override bool mayContainFallback() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                switch (n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "")
                {
                    case "select": select = makeExpression(att.getValue(), att); break;
                    case "regex": regex = makeAttributeValueTemplate(att.getValue(), att); break;
                    case "flags": flags = makeAttributeValueTemplate(att.getValue(), att); break;
                    default: checkUnknownAttribute(n); break;
                }
            }
            if (select == null)
            {
                reportAbsence("select");
            }
            if (regex == null)
            {
                reportAbsence("regex");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            bool any = false;
            foreach (NodeInfo child in children())
            {
                any |= child is XSLMatchingSubstring;
                if (!(child is XSLMatchingSubstring || child is XSLFallback))
                {
                    compileError("Only xsl:matching-substring, xsl:non-matching-substring and xsl:fallback are allowed within xsl:analyze-string", "XTSE0010");
                }
            }
            if (!any)
            {
                compileError("xsl:analyze-string must contain xsl:matching-substring or xsl:non-matching-substring", "XTSE1130");
            }
            select = typeCheck("select", select);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            Configuration config = getConfiguration();
            LetExpression segment = new LetExpression();
            segment.setVariableQName(new StructuredQName("saxon", NamespaceUri.SAXON, "segment"));
            segment.setRequiredType(SequenceType.SINGLE_ITEM);
            segment.setSequence(new ContextItemExpression());
            Expression matching = Literal.makeEmptySequence(), nonMatching = Literal.makeEmptySequence();
            foreach (NodeInfo child in children())
            {
                if (child is XSLMatchingSubstring m)
                {
                    Expression body = m.compileSequenceConstructor(exec, decl, false);
                    if (m.getLocalPart() == "matching-substring")
                    {
                        matching = bindRegexGroups(body, segment);
                    }
                    else
                    {
                        nonMatching = body;
                    }
                }
            }
            Expression text = makeSystemCall(config.getXPathFunctionSet(31), "string", new LocalVariableReference(segment));
            SequenceType isMatch = SequenceType.makeSequenceType(NamedXNodeType.make(Type.ELEMENT, NamespaceUri.FN, "match", config), StaticProperty.EXACTLY_ONE);
            segment.setAction(new Choose(new Expression[] { new InstanceOfExpression(new LocalVariableReference(segment), isMatch), Literal.makeLiteral(BooleanValue.TRUE) },
                new Expression[] { new ForEach(text, matching), new ForEach(text.copy(new RebindingMap()), nonMatching) }));
            Expression analysis = makeSystemCall(config.getXPathFunctionSet(31), "analyze-string", select, regex, flags ?? new StringLiteral(""));
            Expression segments = ExpressionTool.makePathExpression(analysis, new AxisExpression(AxisInfo.CHILD, NodeKindType.ELEMENT));
            ForEach result = new ForEach(segments, segment);
            ExpressionTool.setDeepRetainedStaticContext(result, makeRetainedStaticContext());
            return result;
        }

        /// <summary>Replace the calls on regex-group(n) in the body by the n'th captured group of the match held in the variable.</summary>
        private Expression bindRegexGroups(Expression body, LetExpression segment)
        {
            if (body.isCallOn(typeof(Saxon.Hej.functions.RegexGroup)))
            {
                return makeGroup(((FunctionCall)body).getArg(0), segment);
            }
            foreach (Operand o in new List<Operand>(body.operands()))
            {
                o.setChildExpression(bindRegexGroups(o.getChildExpression(), segment));
            }
            return body;
        }

        private Expression makeGroup(Expression number, LetExpression segment)
        {
            IndependentContext env = new IndependentContext(getConfiguration());
            env.declareNamespace("fn", NamespaceUri.FN);
            XPathVariable seg = env.declareVariable(new StructuredQName("", NamespaceUri.NULL, "seg"));
            XPathVariable n = env.declareVariable(new StructuredQName("", NamespaceUri.NULL, "n"));
            Expression group = ExpressionTool.make("string(if ($n eq 0) then $seg else ($seg/descendant::fn:group[@nr = $n])[1])", env, 0, expr.parser.Tokenizer.END_OF_INPUT, null);
            LetExpression let = new LetExpression();
            let.setVariableQName(new StructuredQName("saxon", NamespaceUri.SAXON, "group"));
            let.setRequiredType(SequenceType.SINGLE_INTEGER);
            let.setSequence(number);
            ExpressionTool.rebindVariableReferences(group, seg, segment);
            ExpressionTool.rebindVariableReferences(group, n, let);
            let.setAction(group);
            return let;
        }
    }
}
