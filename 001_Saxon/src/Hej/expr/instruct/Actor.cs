namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.s9api;
    using Saxon.Hej.trans;

    /// <summary>
    /// The run-time object that implements a component of a package (a named template, function,
    /// global variable, attribute set, mode, ...): its body, the slots of its stack frame, its
    /// package and declaring component, and where it was declared.
    /// </summary>
    public abstract class Actor : Location
    {
        protected Expression body;

        /// <summary>
        /// Give each invocation of another component in the expression (global variable reference,
        /// call, ...) whose target is known a slot in the bindings of the component of actor p, reusing
        /// the slot of an earlier invocation of the same target.
        /// </summary>
        public static void allocateBindingSlotsRecursive(PackageData pack, Actor p, Expression exp, System.Collections.Generic.List<ComponentBinding> bindings)
        {
            if (exp is ComponentInvocation invocation && invocation.getBindingSlot() < 0 && invocation.getFixedTarget() is Component target)
            {
                int slot = bindings.FindIndex(b => b.getTarget() == target);
                if (slot < 0)
                {
                    slot = bindings.Count;
                    bindings.Add(new ComponentBinding(invocation.getSymbolicName(), target));
                }
                invocation.setBindingSlot(slot);
            }
            foreach (Operand o in exp.operands())
            {
                allocateBindingSlotsRecursive(pack, p, o.getChildExpression(), bindings);
            }
        }
        private PackageData packageData;
        private Component declaringComponent;
        private SlotManager slotManager = new SlotManager();
        private string systemId;
        private int lineNumber = -1;
        private int columnNumber = -1;

        /// <summary>The name that identifies the component within its package.</summary>
        public abstract SymbolicName getSymbolicName();

        public virtual Expression getBody() => body;

        public virtual void setBody(Expression body)
        {
            this.body = body;
        }

        public PackageData getPackageData() => packageData;

        public void setPackageData(PackageData data)
        {
            packageData = data;
        }

        public Component getDeclaringComponent() => declaringComponent;

        /// <summary>
        /// The component that code running in the context invokes: the copy of the declaring component in the package of the current
        /// component, if that package uses this actor's package, else the declaring component. An abstract one was not overridden: XTDE3052.
        /// </summary>
        public Component getInvokedComponent(XPathContext context)
        {
            if (declaringComponent?.getVisibility() == Visibility.ABSTRACT)
            {
                throw new XPathException("The abstract component " + getSymbolicName() + " has not been overridden", "XTDE3052");
            }
            return (context.getCurrentComponent()?.getContainingPackage() as style.StylesheetPackage)?.getUsedComponentCopy(this) ?? declaringComponent;
        }

        public void setDeclaringComponent(Component component)
        {
            declaringComponent = component;
        }

        /// <summary>Make the declaring component of this actor, in the given package.</summary>
        public Component makeDeclaringComponent(Visibility visibility, PackageData pack)
        {
            declaringComponent ??= Component.makeComponent(this, visibility, VisibilityProvenance.DEFAULTED, pack, pack);
            return declaringComponent;
        }

        /// <summary>The slots of the stack frame that evaluating the body needs.</summary>
        public SlotManager getStackFrameMap() => slotManager;

        public void setStackFrameMap(SlotManager map)
        {
            slotManager = map;
        }

        /// <summary>Write the actor in exported form: by default an element named after its kind, with its name and body.</summary>
        public virtual void export(trace.ExpressionPresenter presenter)
        {
            SymbolicName name = getSymbolicName();
            presenter.startElement(om.StandardNames.getStructuredQName(name.getComponentKind())?.getLocalPart() ?? "actor");
            presenter.emitAttribute("name", name.getComponentName());
            presenter.emitAttribute("slots", slotManager.getNumberOfVariables().ToString());
            body?.export(presenter);
            presenter.endElement();
        }

        /// <summary>True if the component can be written to an exported package.</summary>
        public virtual bool isExportable() => true;

        public string getSystemId() => systemId;

        public void setSystemId(string systemId)
        {
            this.systemId = systemId;
        }

        public int getLineNumber() => lineNumber;

        public void setLineNumber(int line)
        {
            lineNumber = line;
        }

        public int getColumnNumber() => columnNumber;

        public void setColumnNumber(int column)
        {
            columnNumber = column;
        }

        public string getPublicId() => null;

        public Location saveLocation() => this;
    }
}
