namespace Saxon.Hej
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.style;
    using Saxon.Hej.trans;

    /// <summary>
    /// A compiled stylesheet, ready to be run any number of times: each run has its own
    /// XsltController, made by newController.
    /// </summary>
    public class PreparedStylesheet : Executable
    {
        private readonly CompilerInfo compilerInfo;

        public PreparedStylesheet(Compilation compilation) : base(compilation.getConfiguration())
        {
            compilerInfo = compilation.getCompilerInfo();
            setHostLanguage(Saxon.Api.HostLanguage.XSLT);
        }

        public CompilerInfo getCompilerInfo() => compilerInfo;

        public override StylesheetPackage getTopLevelPackage() => (StylesheetPackage)base.getTopLevelPackage();

        private readonly System.Collections.Generic.Dictionary<(string, string), PreparedStylesheet> nextStylesheets =
            new System.Collections.Generic.Dictionary<(string, string), PreparedStylesheet>();

        /// <summary>The stylesheet compiled earlier for a saxon:next-in-chain href and base URI, or null.</summary>
        public PreparedStylesheet getCachedStylesheet(string href, string baseURI) =>
            nextStylesheets.TryGetValue((href, baseURI), out PreparedStylesheet sheet) ? sheet : null;

        public void putCachedStylesheet(string href, string baseURI, PreparedStylesheet sheet)
        {
            nextStylesheets[(href, baseURI)] = sheet;
        }

        /// <summary>The serialization parameters the stylesheet declares for its principal result (its unnamed xsl:output).</summary>
        public Saxon.Hej.serialize.SerializationProperties getDeclaredSerializationProperties() => getPrimarySerializationProperties();

        /// <summary>A controller for one transformation, starting in the mode the configuration names (XSLT_INITIAL_MODE), else the default mode.</summary>
        public XsltController newController()
        {
            XsltController controller = new XsltController(getConfiguration(), this);
            string mode = getConfiguration().getConfigurationProperty(lib.Feature<string>.XSLT_INITIAL_MODE);
            controller.setInitialMode(mode == null ? getDefaultInitialMode() : getMode(StructuredQName.fromClarkName(mode)));
            return controller;
        }

        /// <summary>The mode transformations start in unless another is chosen: the default-mode of the package, or the unnamed mode.</summary>
        public Component.M getDefaultInitialMode() => getMode(getTopLevelPackage().getDefaultMode());

        /// <summary>The mode with the given name (null or xsl:unnamed for the unnamed mode), or null if there is none.</summary>
        public Component.M getMode(StructuredQName name) => getTopLevelPackage().getRuleManager().obtainMode(name, false);

        /// <summary>The named template with the given name, or null.</summary>
        public NamedTemplate getNamedTemplate(StructuredQName name) =>
            getTopLevelPackage().getComponent(new SymbolicName(StandardNames.XSL_TEMPLATE, name))?.getActor() as NamedTemplate;
    }
}
