namespace Saxon.Hej.s9api
{
    using System;
    using Saxon.Api;
    using Saxon.Ejavax.xml.transform;
    using Saxon.Hej.lib;
    using Saxon.Hej.style;
    using Saxon.Hej.trans;

    /// <summary>
    /// Compiles XSLT stylesheets and library packages. The settings (the static context of the
    /// compilation, and the library packages imported) are held in its CompilerInfo.
    /// </summary>
    public class XsltCompiler
    {
        private readonly Processor processor;
        private readonly CompilerInfo compilerInfo;
        private bool fastCompilation;
        private bool relocatable;

        internal XsltCompiler(Processor processor)
        {
            this.processor = processor;
            compilerInfo = new CompilerInfo(processor.getUnderlyingConfiguration());
        }

        public CompilerInfo getUnderlyingCompilerInfo() => compilerInfo;

        public void setErrorReporter(Saxon.Hej.lib.ErrorReporter reporter) => compilerInfo.setErrorReporter(reporter);

        /// <summary>Set the resolver of the modules named by xsl:include, xsl:import and of documents read at compile time.</summary>
        public void setResourceResolver(JJ_ResourceResolver resolver) => compilerInfo.setResourceResolver(resolver);

        /// <summary>Make a collation the default one; it must be a collation the configuration knows.</summary>
        public void declareDefaultCollation(string uri)
        {
            if (processor.getUnderlyingConfiguration().getCollation(uri) == null)
            {
                throw new InvalidOperationException("Unknown collation " + uri);
            }
            compilerInfo.setDefaultCollation(uri);
        }

        public string getDefaultCollation() => compilerInfo.getDefaultCollation() ?? NamespaceConstant.CODEPOINT_COLLATION_URI;

        /// <summary>Ask for schema-aware compilation, a licensed feature that the base edition refuses.</summary>
        public void setSchemaAware(bool aware) => compilerInfo.setSchemaAware(aware);

        public bool isSchemaAware() => compilerInfo.isSchemaAware();

        /// <summary>Say whether xsl:assert instructions are compiled to be checked; by default they are ignored.</summary>
        public void setAssertionsEnabled(bool enabled) => compilerInfo.setAssertionsEnabled(enabled);

        public bool isAssertionsEnabled() => compilerInfo.isAssertionsEnabled();

        public void setFastCompilation(bool fast)
        {
            fastCompilation = fast;
        }

        public bool isFastCompilation() => fastCompilation;

        public void setRelocatable(bool relocatable)
        {
            this.relocatable = relocatable;
        }

        public bool isRelocatable() => relocatable;

        public void setJustInTimeCompilation(bool jit) => compilerInfo.setJustInTimeCompilation(jit);

        public bool isJustInTimeCompilation() => compilerInfo.isJustInTimeCompilation();

        public void setTargetEdition(string edition) => compilerInfo.setTargetEdition(edition);

        public string getTargetEdition() => compilerInfo.getTargetEdition();

        /// <summary>Set the XSLT version the processor implements: "3.0", or "4.0" to enable the XSLT 4.0 additions.</summary>
        public void setXsltLanguageVersion(string version)
        {
            compilerInfo.setXsltVersion(version switch
            {
                "3.0" => 30,
                "4.0" => 40,
                _ => throw new ArgumentException("Unsupported XSLT version " + version)
            });
        }

        public string getXsltLanguageVersion() => compilerInfo.getXsltVersion() / 10 + "." + compilerInfo.getXsltVersion() % 10;

        /// <summary>Remove every static parameter set on the compiler info.</summary>
        public void clearParameters() => compilerInfo.clearParameters();

        /// <summary>Compile a stylesheet (a package of its own); a static error is thrown as a SaxonApiException after all errors are reported.</summary>
        public XsltExecutable compile(Source source)
        {
            try
            {
                return new XsltExecutable(processor, Compilation.compileSingletonPackage(processor.getUnderlyingConfiguration(), compilerInfo, source));
            }
            catch (XPathException e)
            {
                throw new SaxonApiException(e);
            }
        }

        /// <summary>Compile a library package, known by the name and package-version of its xsl:package element.</summary>
        public XsltPackage compilePackage(Source source)
        {
            try
            {
                Compilation compilation = new Compilation(processor.getUnderlyingConfiguration(), compilerInfo);
                compilation.compilePackage(source);
                return new XsltPackage(processor, compilation);
            }
            catch (XPathException e)
            {
                throw new SaxonApiException(e);
            }
        }

        /// <summary>Load a library package from an exported (SEF) file, written by XsltPackage's save.</summary>
        public XsltPackage loadLibraryPackage(Uri location)
        {
            try
            {
                Compilation compilation = new Compilation(processor.getUnderlyingConfiguration(), compilerInfo);
                processor.getUnderlyingConfiguration().makePackageLoader().loadPackage(new Saxon.Ejavax.xml.transform.stream.StreamSource(location.ToString()), compilation.getPackageData());
                return new XsltPackage(processor, compilation);
            }
            catch (XPathException e)
            {
                throw new SaxonApiException(e);
            }
        }
    }
}
