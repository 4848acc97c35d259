namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.functions;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.linked;

    /// <summary>
    /// The static context of an XPath expression in a stylesheet: namespaces and defaults come
    /// from the element holding it, variables bind to the xsl:variable and xsl:param declarations
    /// in scope there, and functions to the stylesheet's function library.
    /// </summary>
    public class ExpressionContext : StaticContext
    {
        private readonly StyleElement element;
        private readonly StructuredQName attributeName;
        private readonly NodeImpl scope;

        public ExpressionContext(StyleElement styleElement, StructuredQName attributeName) : this(styleElement, attributeName, styleElement)
        {
        }

        /// <summary>A context for an expression whose variables are those in scope at the given node (the element, or a text node within it).</summary>
        public ExpressionContext(StyleElement styleElement, StructuredQName attributeName, NodeImpl scope)
        {
            element = styleElement;
            this.attributeName = attributeName;
            this.scope = scope;
        }

        public Configuration getConfiguration() => element.getConfiguration();

        public PackageData getPackageData() => element.getPackageData();

        public string getStaticBaseURI() => element.getBaseURI();

        public Location getContainingLocation() => element.allocateLocation();

        public void issueWarning(string message, string errorCode, Location locator) => element.compileWarning(message, errorCode);

        public string getDefaultCollationName() => element.getDefaultCollationName();

        public NamespaceUri getDefaultElementNamespace() => element.getDefaultXPathNamespace();

        public NamespaceUri getDefaultFunctionNamespace() => NamespaceUri.FN;

        public NamespaceResolver getNamespaceResolver() => element.getAllNamespaces();

        public int getXPathVersion() => element.getCompilation().getCompilerInfo().getXsltVersion() >= 40 ? 40 : 31;

        public bool isInBackwardsCompatibleMode() => element.xPath10ModeIsEnabled();

        public FunctionLibrary getFunctionLibrary() => element.getPrincipalStylesheetModule().getFunctionLibrary();

        public RetainedStaticContext makeRetainedStaticContext() => element.makeRetainedStaticContext();

        /// <summary>A reference to the variable in scope at the element; XPST0008 if none is.</summary>
        public Expression bindVariable(StructuredQName qName)
        {
            SourceBinding binding = element.bindLocalVariable(qName, scope);
            if (binding == null && element.bindImplicitVariable(qName) is Expression implicitReference)
            {
                return implicitReference;
            }
            binding ??= element.getPrincipalStylesheetModule().getGlobalVariableBinding(qName);
            SymbolicName sn = new SymbolicName(StandardNames.XSL_VARIABLE, qName);
            PrincipalStylesheetModule psm = element.getPrincipalStylesheetModule();
            if (binding == null && (psm.getStylesheetPackage().getComponent(sn) ?? psm.getUsedComponent(sn))?.getActor()
                is expr.instruct.GlobalVariable used)
            {
                return new GlobalVariableReference(used);
            }
            if (binding == null)
            {
                throw new XPathException("Variable " + qName.getDisplayName() + " has not been declared (or its declaration is not in scope)", "XPST0008", element.allocateLocation()).asStaticError();
            }
            VariableReference reference = binding.isGlobal() ? new GlobalVariableReference(qName) : new LocalVariableReference(qName);
            binding.registerReference(reference);
            return reference;
        }
    }
}
