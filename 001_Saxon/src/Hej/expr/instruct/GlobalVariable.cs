namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.trace;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.value;

    /// <summary>
    /// A global variable (xsl:variable at the top level, or a variable declared in a query
    /// prolog): its value is computed once per execution, when first referenced, with the global
    /// context item as the focus.
    /// </summary>
    public class GlobalVariable : Actor, Binding
    {
        private StructuredQName variableQName;
        private SequenceType requiredType;
        private bool indexed;
        private bool assignable;
        private GlobalVariable originalVariable;
        private readonly List<BindingReference> references = new List<BindingReference>();

        public GlobalVariable()
        {
        }

        /// <summary>Set the expression giving the value and the name of the variable.</summary>
        public void init(Expression select, StructuredQName qName)
        {
            body = select;
            variableQName = qName;
        }

        public override SymbolicName getSymbolicName() => new SymbolicName(StandardNames.XSL_VARIABLE, variableQName);

        public StructuredQName getVariableQName() => variableQName;

        public void setVariableQName(StructuredQName name)
        {
            variableQName = name;
        }

        public StructuredQName getObjectName() => variableQName;

        public SequenceType getRequiredType() => requiredType ?? SequenceType.ANY_SEQUENCE;

        public void setRequiredType(SequenceType type)
        {
            requiredType = type;
        }

        public bool isGlobal() => true;

        /// <summary>Type-check the initializing expression (its focus being the global context item) against the required type.</summary>
        public void typeCheck(parser.ExpressionVisitor visitor)
        {
            Expression value = getBody();
            if (value == null)
            {
                return;
            }
            value = value.typeCheck(visitor, visitor.getConfiguration().getDefaultContextItemStaticInfo());
            if (requiredType != null)
            {
                value = visitor.getConfiguration().getTypeChecker(false).staticTypeCheck(value, requiredType,
                    () => new parser.RoleDiagnostic(parser.RoleDiagnostic.VARIABLE, variableQName.getDisplayName(), 0), visitor);
            }
            setBody(value);
        }

        public bool isAssignable() => assignable;

        public void setAssignable(bool assignable)
        {
            this.assignable = assignable;
        }

        public bool isPrivate() => getDeclaringComponent()?.getVisibility() == Visibility.PRIVATE;

        public void setIndexedVariable()
        {
            indexed = true;
        }

        public bool isIndexedVariable() => indexed;

        public void setOriginalVariable(GlobalVariable original)
        {
            originalVariable = original;
        }

        /// <summary>Note the slots needed by local variables within the expression that computes the value.</summary>
        public void setContainsLocals(SlotManager map)
        {
            setStackFrameMap(map);
        }

        public void registerReference(BindingReference reference)
        {
            references.Add(reference);
        }

        /// <summary>The value of the variable, computing it if this is the first reference in the execution.</summary>
        public virtual Sequence evaluateVariable(XPathContext context)
        {
            Bindery bindery = context.getController().getBindery(getPackageData());
            return bindery.getGlobalVariableValue(this) ?? actuallyEvaluate(context, bindery);
        }

        /// <summary>Compute the value from the body, check it against the declared type, and save it.</summary>
        protected GroundedValue actuallyEvaluate(XPathContext context, Bindery bindery)
        {
            if (bindery.setExecuting(this))
            {
                return bindery.getGlobalVariableValue(this);
            }
            try
            {
                XPathContextMajor c2 = context.newCleanContext();
                c2.setCurrentComponent(getInvokedComponent(context));
                c2.openStackFrame(getStackFrameMap());
                Item gci = context.getController().getGlobalContextItem();
                if (gci != null)
                {
                    c2.setCurrentIterator(new ManualIterator(gci));
                }
                GroundedValue value = body == null ? EmptySequence.getInstance()
                    : indexed ? context.getConfiguration().obtainOptimizer().makeIndexedValue(body.iterate(c2)) : ExpressionTool.eagerEvaluate(body, c2);
                if (requiredType != null && !requiredType.matches(value, context.getConfiguration().getTypeHierarchy()))
                {
                    throw new XPathException("The value of variable $" + variableQName.getDisplayName()
                        + " does not match its required type " + requiredType, "XTTE0570", this);
                }
                bindery.setGlobalVariable(this, value);
                return value;
            }
            finally
            {
                bindery.setNotExecuting(this);
            }
        }

        public override void export(ExpressionPresenter presenter)
        {
            presenter.startElement(this is GlobalParam ? "globalParam" : "globalVariable");
            presenter.emitAttribute("name", variableQName);
            presenter.emitAttribute("as", getRequiredType().toExportString());
            presenter.emitAttribute("flags", (this is GlobalParam p && p.isRequiredParam() ? "r" : "") + (this is GlobalParam q && q.isStaticParam() ? "s" : ""));
            presenter.emitAttribute("slots", getStackFrameMap().getNumberOfVariables().ToString());
            body?.export(presenter);
            presenter.endElement();
        }
    }
}
