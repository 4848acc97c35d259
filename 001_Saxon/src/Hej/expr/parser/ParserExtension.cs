namespace Saxon.Hej.expr.parser
{
    using System.Collections.Generic;
    using Saxon.Hej.query;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// A hook for syntax that a product edition adds to the expression grammar. The parser consults it where
    /// such syntax may begin; the base class adds nothing.
    /// </summary>
    public class ParserExtension
    {
        /// <summary>An expression of the extended syntax where an ExprSingle may start, or null if the current token starts none.</summary>
        protected internal virtual Expression parseExtendedExprSingle(XPathParser p) => null;

        /// <summary>The expression for "lhs?*", selecting every member or entry value of the maps and arrays in lhs.</summary>
        public virtual Expression lookupStar(Expression lhs, SequenceType type, bool allow40) => new LookupAllExpression(lhs);

        /// <summary>A type pattern (an item type used as a match pattern), which needs an edition that supports it.</summary>
        public virtual Expression parseTypePattern(XPathParser p)
        {
            p.grumble("Type patterns are not available in this edition", "XTSE0340");
            return null;
        }

        /// <summary>Bind a function declared "external" in a query to its implementation; this edition has none to offer (XPST0017).</summary>
        public virtual void handleExternalFunctionDeclaration(XQueryParser p, XQueryFunction func)
        {
            p.grumble("External function " + func.getFunctionName().getDisplayName() + "#" + func.getNumberOfParameters() + " is not available", "XPST0017");
        }

        /// <summary>"declare revalidation ...", which is XQuery Update syntax.</summary>
        public virtual void parseRevalidationDeclaration(XQueryParser p)
        {
            p.grumble("declare revalidation requires XQuery Update, which is not available in this edition");
        }

        /// <summary>"declare updating function ...", which is XQuery Update syntax.</summary>
        public virtual void parseUpdatingFunctionDeclaration(XQueryParser p)
        {
            p.grumble("Updating functions require XQuery Update, which is not available in this edition");
        }

        /// <summary>"declare type N as T", an extension needing a licensed edition.</summary>
        public virtual void parseItemTypeDeclaration(XQueryParser p)
        {
            p.grumble("declare type is not available in this edition");
        }

        /// <summary>"update map|array ...", an extension needing a licensed edition.</summary>
        public virtual Expression parseDeepUpdateExpression(XQueryParser p)
        {
            p.grumble("update map/array expressions are not available in this edition");
            return null;
        }

        /// <summary>Load the schemas that the "import schema" declarations of a module name; importing schemas is a licensed feature (XQST0009).</summary>
        public virtual void processSchemaImports(QueryModule module, IList<XQueryParser.Import> schemaImports)
        {
            try
            {
                module.getConfiguration().checkLicensedFeature(Configuration.LicenseFeature.ENTERPRISE_XQUERY, "import schema", module.getPackageData().getLocalLicenseId());
            }
            catch (LicenseException e)
            {
                throw new XPathException(e.Message, "XQST0009", parser.Loc.NONE).asStaticError();
            }
        }
    }
}
