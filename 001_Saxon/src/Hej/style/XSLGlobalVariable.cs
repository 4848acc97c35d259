namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>A top-level xsl:variable: compiled into a GlobalVariable component of the package.</summary>
    public class XSLGlobalVariable : XSLGeneralVariable
    {
        protected GlobalVariable compiledVariable;

        public override bool isDeclaration() => true;

        /// <summary>
        /// These are the attributes a top-level variable accepts beyond those common to
        /// xsl:variable.
        /// </summary>
        protected override bool allowsAttribute(string name) => name == "static" || name == "visibility";

        public override void index(ComponentDeclaration decl, PrincipalStylesheetModule top)
        {
            readName();
            // A variable without a name is not indexed.
            if (getVariableQName() != null)
            {
                top.indexVariableDeclaration(decl);
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkTopLevel("XTSE0010", true);
            // Static variables may omit visibility or declare it private. Any other explicit
            // visibility raises XTSE0020.
            if (isStatic && visibility != null && visibility != Visibility.PRIVATE)
            {
                compileError("A static variable must be private", "XTSE0020");
            }
            base.validate(decl);
        }

        /// <summary>The global variable, made when first asked for.</summary>
        public GlobalVariable getCompiledVariable() => compiledVariable ??= this is XSLGlobalParam ? new GlobalParam() : new GlobalVariable();

        public override void compileDeclaration(Compilation compilation, ComponentDeclaration decl)
        {
            // Only the declaration that the principal module binds to this name is compiled. Any
            // other declaration of that name returns here.
            if (getPrincipalStylesheetModule().getGlobalVariableBinding(getVariableQName()) != getSourceBinding())
            {
                return;
            }
            GlobalVariable gv = getCompiledVariable();
            // A global param with a declared type but no select and no content is given no default
            // expression (null).
            bool noDefault = this is XSLGlobalParam && select == null && !hasChildNodes() && getSourceBinding().getDeclaredType() != null;
            // A constant value already known for the binding is used as a literal, and the select
            // or content is then not compiled.
            Expression value = getSourceBinding().getConstantValue() is om.GroundedValue v ? Literal.makeLiteral(v)
                : noDefault ? null : optimizeBody(compileValue(compilation, decl, "XTTE0570"));
            gv.init(value, getVariableQName());
            gv.setRequiredType(getSourceBinding().getDeclaredType());
            gv.setAssignable(isAssignable());
            if (gv is GlobalParam gp)
            {
                gp.setRequiredParam(required);
                gp.setStatic(isStatic);
            }
            gv.setPackageData(getPackageData());
            gv.setSystemId(getSystemId());
            gv.setLineNumber(getLineNumber());
            gv.setColumnNumber(getColumnNumber());
            gv.makeDeclaringComponent(getPrincipalStylesheetModule().getVisibility(StandardNames.XSL_VARIABLE, getVariableQName(), visibility), getPackageData());
            // Slots are allocated only when there is a value expression, numbered from 0 in the
            // variable's own frame.
            if (value != null)
            {
                allocateSlots(value, 0, gv.getStackFrameMap());
            }
            getPrincipalStylesheetModule().addGlobalVariable(gv);
            // References are fixed up last, so they bind to the fully initialised variable.
            getSourceBinding().fixupReferences(gv);
        }
    }
}
