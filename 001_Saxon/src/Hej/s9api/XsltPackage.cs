namespace Saxon.Hej.s9api
{
    using Saxon.Hej.style;

    /// <summary>A compiled library package: it may be imported into other compilations (xsl:use-package) or linked into an executable.</summary>
    public class XsltPackage
    {
        private readonly Processor processor;
        private readonly Compilation compilation;

        internal XsltPackage(Processor processor, Compilation compilation)
        {
            this.processor = processor;
            this.compilation = compilation;
        }

        public Processor getProcessor() => processor;

        public string getName() => getUnderlyingPreparedPackage().getPackageName();

        public string getVersion() => getUnderlyingPreparedPackage().getPackageVersion()?.ToString();

        public StylesheetPackage getUnderlyingPreparedPackage() => compilation.getPackageData();

        /// <summary>An executable whose top-level package is this one.</summary>
        public XsltExecutable link()
        {
            PreparedStylesheet pss = new PreparedStylesheet(compilation);
            compilation.getPackageData().updatePreparedStylesheet(pss);
            return new XsltExecutable(processor, pss);
        }
    }
}
