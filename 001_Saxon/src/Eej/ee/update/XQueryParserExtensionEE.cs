using System;
using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Eej.ee.schema;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Eej.expr;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.query;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Schema = Saxon.Hej.type.Schema;

namespace Saxon.Eej.ee.update
{
    /// <summary>
    /// Extension to the XQuery parser handling XQuery Update syntax, revalidation declarations,
    /// deep update expressions, and the importing of external schemas.
    /// </summary>
    public class XQueryParserExtensionEE : XQueryParserExtensionPE {

        /// <summary>
        /// This is false for non-updating queries; in that case update keywords go to the base
        /// parser and revalidation declarations are rejected.
        /// </summary>
        private bool acceptUpdateSyntax;
        private bool foundRevalidationDeclaration;
        private SchemaCompiler schemaCompiler;
        private XQueryParser parser;

        /**
         * Create the extension handler
         *
         * @param parser The XQuery parser
         * @param updating Indicates whether this is an updating query
         * @param schemaCompiler For handling schema import statements
         */

        public XQueryParserExtensionEE(XQueryParser parser, bool updating, SchemaCompiler schemaCompiler) {
            acceptUpdateSyntax = updating;
            this.parser = parser;
            this.schemaCompiler = schemaCompiler;
        }


        /**
         * Make an expression that selects all entries of the left-hand operand (the construct "lhs?*")
         *
         * @param lhs           The first operand of the expression
         * @param type          The type specified, if any; null otherwise
         * @param allow40       whether XPath 4.0 syntax is permitted
         * @return an Expression representing the expression
         */

        public override Expression lookupStar(Expression lhs, SequenceType type, bool allow40) {
            // The type and the allow40 argument are ignored; every lhs?* becomes a
            // LookupAllExpression.
            return new LookupAllExpression(lhs);
        }

        /**
         * Parse a revalidation declaration (syntax extension)
         *
         * @param p The XQuery parser
         */

        public override void parseRevalidationDeclaration(XQueryParser p) {
            // A revalidation declaration is only legal in an updating query.
            checkXQueryUpdate(p);
            if (foundRevalidationDeclaration) {
                // After XUST0003 the mode is still read and stored.
                p.grumble("declare revalidation appears more than once", "XUST0003");
            }
            foundRevalidationDeclaration = true;
            String rmode = p.readName();
            int mode;
            if ("strict".Equals(rmode)) {
                mode = Validation.STRICT;
            } else if ("lax".Equals(rmode)) {
                mode = Validation.LAX;
            } else if ("skip".Equals(rmode)) {
                mode = Validation.SKIP;
            } else {
                // An unknown mode is reported, and SKIP is stored as the fallback.
                p.grumble("revalidation mode must be 'strict', 'lax', or 'skip'");
                mode = Validation.SKIP;
            }
            ((QueryModule)p.getStaticContext()).setRevalidationMode(mode);
        }

        /**
         * Parse an updating function declaration (syntax extension)
         *
         * @param p The XQuery parser
         */

        public override void parseUpdatingFunctionDeclaration(XQueryParser p) {
            p.parseFunctionDeclaration(AnnotationList.singleton(new Annotation(Annotation.UPDATING), p.getStaticContext().getConfiguration()));
        }

        /**
         * Parse an extended ExprSingle (syntax extension)
         *
         * @param p The XQuery parser
         * @return an Expression representing the expression
         * @throws XPathException if there is a syntax error in the expression
         */

        protected internal override Expression parseExtendedExprSingle(XPathParser p) {

            // Each update form is recognized by a two-keyword lookahead, so names such as "copy"
            // or "insert" used alone still parse as ordinary expressions.
            if (acceptUpdateSyntax) {
                // A transform expression starts with "copy $".
                if (p.isKeywordPair("copy", "$")) {
                    return UpdateParser.parseTransformExpression(p);
                }
                if (p.isKeywordPair("insert", "node")) {
                    return UpdateParser.parseInsertExpression(p);
                }
                if (p.isKeywordPair("insert", "nodes")) {
                    return UpdateParser.parseInsertExpression(p);
                }
                if (p.isKeywordPair("delete", "node")) {
                    return UpdateParser.parseDeleteExpression(p);
                }
                if (p.isKeywordPair("delete", "nodes")) {
                    return UpdateParser.parseDeleteExpression(p);
                }
                if (p.isKeywordPair("replace", "node")) {
                    return UpdateParser.parseReplaceNodeExpression(p);
                }
                if (p.isKeywordPair("replace", "value")) {
                    return UpdateParser.parseReplaceValueExpression(p);
                }
                if (p.isKeywordPair("rename", "node")) {
                    return UpdateParser.parseRenameExpression(p);
                }               
            }
            return base.parseExtendedExprSingle(p);
        }

        private void checkXQueryUpdate(XPathParser p) {
            if (!acceptUpdateSyntax) {
                p.grumble("XQuery update syntax encountered in a non-updating query");
            }
        }

        /**
         * Process the "import schema" clauses (syntax extension)
         * @param module the query module containing the imports
         * @param schemaImports a list of the schema imports in the
         *                      order they appear in the source module.
         * @throws XPathException if the schema cannot be loaded
         */

        public override void processSchemaImports(QueryModule module, IList<XQueryParser.Import> schemaImports) {
            Configuration config = module.getConfiguration();
            try {
                // Schema import requires the enterprise XQuery license; a license failure is
                // reported as XTSE1650.
                config.checkLicensedFeature(Configuration.LicenseFeature.ENTERPRISE_XQUERY, "import schema",
                        module.getPackageData().getLocalLicenseId());
            } catch (LicenseException e) {
                throw new XPathException(e).withErrorCode("XTSE1650");
            }

            // The compiler is created lazily when the constructor was given null, and is then
            // reused across imports.
            if (schemaCompiler == null) {
                schemaCompiler = new SchemaCompiler((EnterpriseConfiguration)config);
            }
            IList<Source> sources = new List<Source>();

            PreparedSchema ps;
            // Sources from all imports are gathered first and then compiled together in one load;
            // the result is registered under the empty key.
            foreach (XQueryParser.Import schemaImport in schemaImports) {
                try {
                    gatherSources(module, schemaImport, sources);
                } catch (XPathException e) {
                    throw e.maybeWithLocation(parser.makeLocation(schemaImport.offset));
                }
            }
            // This catches imports whose every location failed to produce a source, as well as an
            // empty import list.
            if (sources.Count == 0) {
                throw new XPathException("No schema imports could be found at the supplied locations",
                        "XQST0059");
            }
            ps = schemaCompiler.loadSources(sources);  
            module.getPackageData().setImportedSchema("", ps);
        }


        private void gatherSources(QueryModule env, XQueryParser.Import schemaImport, IList<Source> sources) {
            try {
                Configuration config = env.getConfiguration();
                // A null result from Whitespace.trim becomes the empty namespace, which stands for
                // no namespace.
                String namespaceTrim = Whitespace.trim(schemaImport.namespaceURI.ToString());
                if (namespaceTrim == null) {
                    namespaceTrim = "";
                } else {
                    namespaceTrim = namespaceTrim.Trim();
                }
                NamespaceUri targetNamespace = NamespaceUri.of(namespaceTrim);
                Schema preLoaded = env.getUserQueryContext().getPreLoadedSchema();
                // A preloaded schema covering the namespace takes priority over the built-in XML,
                // XSI and FN schemas and over location hints.
                if (preLoaded != null && preLoaded.includesTargetNamespace(targetNamespace)) {
                    sources.Add(new PrecompiledSchemaSource(preLoaded));
                } else if (targetNamespace == NamespaceUri.XML) {
                    sources.Add(new PrecompiledSchemaSource(((EnterpriseConfiguration)config).getSchemaForXmlNamespace()));
                } else if (targetNamespace == NamespaceUri.SCHEMA_INSTANCE) {
                    sources.Add(new PrecompiledSchemaSource(((EnterpriseConfiguration)config).getSchemaForXsiNamespace()));
                } else if (targetNamespace == NamespaceUri.FN) {
                    sources.Add(new PrecompiledSchemaSource(((EnterpriseConfiguration)config).getSchemaForFnNamespace()));
                } else if (schemaImport.locationURIs.Count == 0) {
                    throw new XPathException(
                            "Unable to locate any schema for target namespace " + schemaImport.namespaceURI,
                            "XQST0059");

                } else {
                    SchemaException firstError = null;
                    // Each location is tried in turn; a failure is only a warning unless no source
                    // has been found at all.
                    foreach (String moduleLocation in schemaImport.locationURIs) {
                        try {
                            Source schemaSource =
                                    SchemaReader.getSource(env.getStaticBaseURI(), moduleLocation,
                                                           schemaCompiler, targetNamespace);
                            if (schemaSource != null) {
                                AugmentedSource augsource = AugmentedSource.makeAugmentedSource(schemaSource);
                                augsource.setRequiredTargetNamespace(targetNamespace);
                                sources.Add(augsource);
                            }
                        } catch (SchemaException se) {
                            env.issueWarning(se.Message, "SXWN9000", Loc.NONE);
                            firstError = se;
                        }
                    }
                    // sources holds results from earlier imports too, so a failure here is
                    // suppressed if any import has already yielded a source.
                    if (sources.Count == 0 && firstError != null) {
                        throw firstError;
                    }
                }

            } catch (SchemaException e) {
                throw XPathException.makeXPathException(e);
            }

        }
        /**
         *
         * Parse a deep update expression in either MAP or ARRAY form
         *
         * @param     parser        the XQuery parser
         */
        public override Expression parseDeepUpdateExpression(XQueryParser parser) {
            Tokenizer t = parser.getTokenizer();

            // Parsing continues after this grumble.
            if (!parser.isAllowXPath40Syntax()) {
                parser.grumble("update map/array syntax requires 4.0 to be enabled");
            }
            parser.nextToken();
            UpdateTarget target;
            if (parser.isKeyword("map")) {
                target = UpdateTarget.MAP;
            }else if (parser.isKeyword("array")) {
                target = UpdateTarget.ARRAY;
            } else {
                parser.grumble("Expected 'map' or 'array' after 'update'");
                return null;
            }
            parser.nextToken();
            Expression obj = parser.parseExprSingle();
            parser.readKeyword("replace");
            Expression key = parser.parseExprSingle();
            parser.readKeyword("with");
            // key1 holds the replacement value given after "with".
            Expression key1 = parser.parseExprSingle();

            return new DeepUpdate2(target, obj, key, key1);
        }
    }
}
