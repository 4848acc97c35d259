namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.functions;
    using Saxon.Hej.om;
    using Saxon.Hej.sxpath;
    using Saxon.Hej.trans;

    /// <summary>
    /// The static context of use-when expressions and of the values of static variables: the
    /// namespaces of the element, the functions allowed in use-when, and the static variables
    /// declared before it, whose values are known.
    /// </summary>
    public class UseWhenStaticContext : AbstractStaticContext
    {
        private readonly Compilation compilation;
        private readonly StyleElement element;

        public UseWhenStaticContext(Compilation compilation, StyleElement element) : base(compilation.getConfiguration())
        {
            this.compilation = compilation;
            this.element = element;
            setBaseURI(element.getBaseURI());
            setDefaultElementNamespace(element.getDefaultXPathNamespace());
            setContainingLocation(element.allocateLocation());
            setXPathLanguageLevel(compilation.getCompilerInfo().getXsltVersion() >= 40 ? 40 : 31);
            getPackageData().setHostLanguage(Saxon.Api.HostLanguage.XSLT, compilation.getCompilerInfo().getXsltVersion());
            FunctionLibraryList library = compilation.getConfiguration().makeStandardFunctionLibrary(getXPathVersion());
            library.addFunctionLibrary(compilation.getConfiguration().getUseWhenFunctionLibrary(compilation.getCompilerInfo().getXsltVersion()));
            setFunctionLibrary(library);
        }

        public override NamespaceResolver getNamespaceResolver() => element.getAllNamespaces();

        /// <summary>The value of a static variable declared earlier, as a literal; XPST0008 for any other variable.</summary>
        public override Expression bindVariable(StructuredQName qName)
        {
            GroundedValue value = compilation.getStaticVariable(qName);
            if (value == null)
            {
                throw new XPathException("Variable " + qName.getDisplayName() + " is not a static variable declared before this point", "XPST0008", element.allocateLocation()).asStaticError();
            }
            return Literal.makeLiteral(value);
        }

        /// <summary>Evaluate an expression in this context, with the element's namespaces: use-when and static variables.</summary>
        public GroundedValue evaluate(string text) => evaluate(ExpressionTool.make(text, this, 0, expr.parser.Tokenizer.END_OF_INPUT, null));

        /// <summary>Evaluate an attribute value template in this context (a shadow attribute).</summary>
        public string evaluateAvt(string avt) => evaluate(AttributeValueTemplate.make(avt, this)).head()?.getStringValue() ?? "";

        private GroundedValue evaluate(Expression exp)
        {
            SlotManager frame = new SlotManager();
            ExpressionTool.allocateSlots(exp, 0, frame);
            XPathContextMajor context = new Controller(getConfiguration()).newXPathContext();
            context.openStackFrame(frame);
            return ExpressionTool.eagerEvaluate(exp, context);
        }
    }
}
