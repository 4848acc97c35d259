/*
 * Adds enterprise handling to the principal stylesheet module: gathering imported schemas per
 * role, checking attribute sets declared streamable, and indexing global variables by their
 * initializer expression. importSchemata first registers preloaded schemata, then collects
 * xsl:import-schema sources by role and namespace, compiles each role's sources and registers the
 * result with the stylesheet package. getEquivalentVariable can return only variables that went
 * through addGlobalVariable and passed isVariableReusable.
 */
using System;
using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Eej.ee.schema;
using Saxon.Eej.ee.stream;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.z;
using Saxon.Impl.Helpers;
using Source = Saxon.Ejavax.xml.transform.Source;


namespace Saxon.Eej.ee.trans
{
    /**
     * A PrincipalStylesheetModule represents a complete stylesheet, possibly embracing modules that have been
     * imported and/or included.
     */

    public class PrincipalStylesheetModuleEE : PrincipalStylesheetModule {

        /// <summary>
        /// Keys are initializer expressions, so a lookup succeeds only for an expression equal, by
        /// Expression's own equality and hashing, to one stored here.
        /// </summary>
        private readonly IDictionary<Expression, GlobalVariable> indexOfVariablesByInitializer = new Dictionary<Expression, GlobalVariable>();


        public PrincipalStylesheetModuleEE(XSLPackage node) : base(node) {
        }

        /**
         * Import any schema components defined in included or imported stylesheet modules
         */

        protected internal override void importSchemata()  {
            // Preloaded schemata from the compiler info are registered first under their roles,
            // and those roles join the set of roles to compile.
            IDictionary<String, Schema> thisPre = getRootElement().getCompilation().getCompilerInfo().getPreLoadedSchemata();
            ISet<String> roles = new HashSet<String>();

            foreach (KeyValuePair<String, Schema> e in thisPre) {
                getStylesheetPackage().setImportedSchema(e.Key, e.Value);
                roles.Add(e.Key);
            }

            // include records whether any top-level declaration is an XSLImportSchema; a null
            // schema role is counted as the empty string.
            bool include = false;
            foreach (ComponentDeclaration decl in topLevel) {
                if (decl.getSourceElement() is XSLImportSchema i) {
                    include = true;
                    // A stylesheet that imports a schema is schema-aware.
                    getStylesheetPackage().setSchemaAware(true);
                    roles.Add(i.getSchemaRole() ?? "");
                }
            }
            // With neither an import-schema declaration nor a preloaded schema, no schema
            // compilation happens.
            if (include || thisPre.Count != 0) {

                EnterpriseConfiguration config = (EnterpriseConfiguration)getConfiguration();
                // Multiple schemata may be imported in a single stylesheet, for use in distinct roles.
                // Only a single schema document is permitted for a given namespace in a given role.

                IDictionary<String, IList<Source>> schemaDocuments = new Dictionary<String, IList<Source>>();
                IDictionary<String, int> schemaPrecedence = new Dictionary<String, int>();

                // Every known role gets a source list, seeded with that role's preloaded schema
                // wrapped as a PrecompiledSchemaSource when one exists.
                foreach (String role in roles) {
                    IList<Source> schemasInRole = new List<Source>();
                    if (MapUtils.Get(thisPre, role) != null) {
                        schemasInRole.Add(new PrecompiledSchemaSource(MapUtils.Get(thisPre, role)));
                    }
                    MapUtils.Put(schemaDocuments, role, schemasInRole);
                }

                if (include) {
                    // Walks the declarations from last to first. A declaration's source is added
                    // only if its precedence is not lower than the one recorded for its role and
                    // namespace, and its precedence then becomes the recorded value. For example,
                    // precedences 2 then 1 met in that order add only the first, while equal
                    // precedences add both.
                    for (int i = topLevel.Count - 1; i >= 0; i--) {
                        ComponentDeclaration decl = topLevel[i];
                        if (decl.getSourceElement() is XSLImportSchemaEE c) {
                            String role = c.getSchemaRole();
                            if (role == null) {
                                role = "";
                            }
                            IList<Source> schemasInRole = MapUtils.Get(schemaDocuments, role);

                            bool isPrecompiled = false;
                            foreach (Source s in schemasInRole) {
                                // A declaration is skipped when a precompiled schema in its role
                                // already includes its target namespace.
                                if (s is PrecompiledSchemaSource src && src.getSchema().includesTargetNamespace(NamespaceUri.of(c.getTargetNamespace()))) {
                                    isPrecompiled = true;
                                }
                            }
                            if (!isPrecompiled) {
                                // The precedence key joins role and namespace: role "" with
                                // namespace ns1 gives " ~ ns1".
                                String inRole = role + " ~ " + c.getTargetNamespace();
                                int best = MapUtils.Get(schemaPrecedence, inRole);
                                if (best <= decl.getPrecedence()) {
                                    MapUtils.Put(schemaPrecedence, inRole, decl.getPrecedence());
                                    IList<Source> sources = MapUtils.ComputeIfAbsent(schemaDocuments, role, (k) => new List<Source>());
                                    SchemaCompiler sc = new SchemaCompiler(config);
                                    Source s = c.asSource(sc);
                                    // A declaration whose asSource returns null adds no source,
                                    // though it has already raised the recorded precedence.
                                    if (s != null) {
                                        sources.Add(s);
                                    }
                                }
                            }
                        }
                    }
                }

                // Each role with sources is compiled separately. merged accumulates the compiled
                // schemas across roles only so that incompatible roles raise XTSE0220, while each
                // role is registered with its own compiled schema rather than the merged one.
                PreparedSchema merged = null;
                foreach (var entry in schemaDocuments) {
                    if (entry.Value.Count != 0) {
                        
                        SchemaCompiler sc = new SchemaCompiler(config);
                        PreparedSchema gis = null;
                        try {
                            gis = sc.loadSources(entry.Value);
                        } catch (SchemaException e) {
                            throw e.maybeWithErrorCode("XTSE0220");    // schema processing errors (not schema-for-schema errors)
                        }
                        if (merged != null) {
                            try {
                                merged = PreparedSchema.merge(merged, gis);
                            } catch (SchemaException se) {
                                throw new XPathException("Schemas imported in different roles must be compatible. " + se.Message, "XTSE0220");
                            }
                        } else {
                            merged = gis;
                        }
                        
                        getStylesheetPackage().setImportedSchema(entry.Key, gis);
                    }
                }
            }
        }

        protected internal override void checkStreamability(AttributeSet aSet) {
            IList<String> reasons = new List<String>();
            Expression body = aSet.getBody();
            if (body != null) {
                // The body is analysed with an optional context item of any type, with the
                // attribute set as container; an attribute set without a body is not checked.
                ContextItemStaticInfoEE cisi = (ContextItemStaticInfoEE)getConfiguration().makeContextItemStaticInfo(AnyItemType.INSTANCE, Optionality.OPTIONAL);
                cisi.setContainer(aSet);
                PostureAndSweep rating = Streamability.getStreamability(body, cisi, reasons);
                // An attribute set is streamable only when its body is grounded and motionless; any
                // other posture or sweep is reported with the collected reasons.
                if (rating.getPosture() != Posture.GROUNDED || rating.getSweep() != Sweep.MOTIONLESS) {
                    String message = "Attribute set " + aSet.getObjectName().getDisplayName() +
                            " is declared streamable but is not actually streamable. ";
                    foreach (String s in reasons) {
                        message += "\n    " + s;
                    }
                    // The error goes through compileError with the attribute set as locator, and
                    // each collected reason sits on its own indented line of the message.
                    XPathException de = new XPathException(message, "XTSE3430");
                    de.setLocator(aSet);
                    compileError(de);
                }
            }
        }

        /// <summary>
        /// A variable qualifies only if it has a body, is not assignable, is not a GlobalParam, and
        /// bit 2048 of its body's dependency flags is clear.
        /// </summary>
        private static bool isVariableReusable(GlobalVariable variable) {
            Expression body = variable.getBody();
            return body != null && !variable.isAssignable() && !(variable is GlobalParam) &&
                    (body.getDependencies() & 2048) == 0;
        }

        /// <summary>
        /// The base registration happens first; only variables passing isVariableReusable are then
        /// indexed by their initializer.
        /// </summary>
        public override void addGlobalVariable(GlobalVariable variable) {
            base.addGlobalVariable(variable);
            if (isVariableReusable(variable)) {
                MapUtils.Put(indexOfVariablesByInitializer, variable.getBody(), variable);
            }
        }

        /// <summary>
        /// Looks up a previously added reusable variable whose initializer equals select.
        /// </summary>
        public override GlobalVariable getEquivalentVariable(Expression select) {
            return MapUtils.Get(indexOfVariablesByInitializer, select);
        }
    }

}
