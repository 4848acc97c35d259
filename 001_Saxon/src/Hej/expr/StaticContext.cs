namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;

    /// <summary>The information available while an expression is being compiled: namespaces, defaults, base URI, language level.</summary>
    public interface StaticContext
    {
        Configuration getConfiguration();

        /// <summary>The data of the package (query, stylesheet, schema) the expression belongs to.</summary>
        PackageData getPackageData();

        /// <summary>The key definitions (xsl:key) of the package.</summary>
        trans.KeyManager getKeyManager() => getPackageData().getKeyManager();

        /// <summary>The schema imported into the package (import schema / xsl:import-schema), or null.</summary>
        type.Schema getImportedSchema() => getPackageData()?.getImportedSchema();

        /// <summary>The static base URI, or null if unknown.</summary>
        string getStaticBaseURI();

        /// <summary>The location of the construct holding the expression, for diagnostics.</summary>
        Location getContainingLocation();

        /// <summary>Reports a warning found during compilation.</summary>
        void issueWarning(string message, string errorCode, Location locator);

        string getDefaultCollationName();

        NamespaceUri getDefaultElementNamespace();

        NamespaceUri getDefaultFunctionNamespace();

        NamespaceResolver getNamespaceResolver();

        /// <summary>The XPath language level, e.g. 31 or 40.</summary>
        int getXPathVersion();

        /// <summary>True if XPath 1.0 compatibility mode is in force.</summary>
        bool isInBackwardsCompatibleMode();

        /// <summary>The functions that static calls and named function references may bind to: by default the standard functions (fn:, xs: constructors, ...).</summary>
        functions.FunctionLibrary getFunctionLibrary() => getConfiguration().makeStandardFunctionLibrary(getXPathVersion());

        /// <summary>A reference to the variable declared with this name outside the expression (XPST0008 if none is).</summary>
        Expression bindVariable(StructuredQName qName) =>
            throw new trans.XPathException("Variable $" + qName.getDisplayName() + " has not been declared", "XPST0008").asStaticError();

        /// <summary>How unprefixed element names in path steps are matched: by default, in the default element namespace.</summary>
        parser.UnprefixedElementMatchingPolicy getUnprefixedElementMatchingPolicy() => parser.UnprefixedElementMatchingPolicy.DEFAULT_NAMESPACE;

        /// <summary>A dynamic context for evaluating constant subexpressions at compile time.</summary>
        XPathContext makeEarlyEvaluationContext() => new Controller(getConfiguration()).newXPathContext();

        /// <summary>A snapshot of the parts of this context an expression needs to keep after compilation.</summary>
        RetainedStaticContext makeRetainedStaticContext() => new RetainedStaticContext(this);
    }
}
