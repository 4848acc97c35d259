using System;
using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Impl.Helpers;
using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.pattern;
using Saxon.Hej.type;
using Saxon.Ejava.util;

namespace Saxon.Eej.ee.schema.sdoc
{

	/// <summary>
	/// This class represents an xs:schema element in a schema document. 
	/// 
	/// The class is semi-mutable: its state can be changed during the process of reading a single
	/// schema document (which might consist of several components linked through xs:import,
	/// xs:include, and xs:redefine statements). For example, elements can acquire references
	/// to the schema components built from those elements referenced using xs:redefine.
	/// 
	/// At no point should this class expose the SchemaElement in a mutable state. Complete objects
	/// (such as the schema, particularly when it is complete) should be copied before making them
	/// visible externally.
	/// </summary>
	public class XSDSchemaElement : SchemaElement
	{

		/// <summary>
		/// The schema object is shared by every document joined by include, redefine or override.
		/// postValidate adds this document's components to it.
		/// </summary>
		private SingleNamespaceSchema schema;
		private SchemaCompiler compiler;
		private int errorCount = 0;
		private Executable executable;
		private SchemaElement referrer;

		private string attributeFormDefault;
		private int blockDefault = 0;
		private string elementFormDefault;
		private int finalDefault = 0;
		private NamespaceUri targetNamespace = null;
		private bool chameleon = false;
		private readonly Dictionary<StructuredQName, GlobalParam> @params = new Dictionary<StructuredQName, GlobalParam>();
		private ISet<NamespaceUri> importedNamespaces = null;  // set of namespaces that can be the target/source of an import
		private Wildcard openContentWildcard;
		private string openContentMode;
		private bool openContentAppliesToEmpty;
		private readonly ISet<string> saxonExtensionEnabled = new HashSet<string>();
		private string xpathDefaultNamespace = "##local";
		private StructuredQName defaultAttributeGroup = null;
		private AttributeGroupReference defaultAttributeGroupReference = null;

		public XSDSchemaElement() : base()
		{
		}

		/// <returns> Returns the schema. </returns>
		public override SingleNamespaceSchema getSchema()
		{
			return this.schema;
		}

		public Executable getExecutable()
		{
			return executable;
		}

		/// <returns> Returns the set of Saxon extensions enabled using the saxon:extensions attribute. </returns>
		public ISet<string> getAllowedExtensions()
		{
			return saxonExtensionEnabled;
		}

		/// <summary>
		/// Set the schema model being represented by this element.
		/// The schema is an object made up by any of several schema document elements, using
		/// xs:include and xs:redefine. The schema object is therefore shared; modifications to
		/// to the elements (for example, to fix up forward references) are chiefly for the benefit
		/// of the schema object itself. While the schema is under construction (because a root element
		/// has been encountered) the elements are mutable.
		/// An xs:import element creates a new schema document, and therefore a new schema object. 
		/// </summary>
		/// <param name="schema"> - the schema Object
		/// </param>
		public void setSchema(SingleNamespaceSchema schema)
		{
			this.schema = schema;
		}

		/// <summary>
		/// Set the Schema Manager being used
		/// </summary>
		/// <param name="manager"> the schema manager
		/// </param>
		public void setSchemaCompiler(SchemaCompiler manager)
		{
			compiler = manager;
		}

		public SchemaCompiler getSchemaCompiler()
		{
			return compiler;
		}

		/// <summary>
		/// Identify the element that triggered the reading of this schema document module
		/// </summary>
		/// <param name="referrer"> the xs:include, xs:override, or xs:redefine element that
		/// triggered the reading of this schema module. For the case of xs:override, can be
		/// the XSXSL_OVERRIDE element representing a construct of the form xsl:include
		/// containing xsl:override.
		/// </param>

		public void setReferrer(SchemaElement referrer)
		{
			this.referrer = referrer;
		}

		public bool isChameleon()
		{
			return chameleon;
		}

		/// <summary>
		/// Reads the attributes of xs:schema. The referrer must already be set, because both the
		/// namespace check and chameleon inheritance depend on the including element.
		/// </summary>
		protected internal override void prepareAttributes()
		{
			Configuration config = getConfiguration();
			executable = new Executable(config);

			AttributeMap atts = attributes();
			string[] allowed = {"attributeFormDefault", "blockDefault", "defaultAttributes", "elementFormDefault",
								"finalDefault", "id", "targetNamespace", "version", "xpathDefaultNamespace"};
			allowAttributes(atts, allowed);

			string targetNamespace = atts.getValue(NamespaceUri.NULL, "targetNamespace");
			// An empty targetNamespace is reported and then treated as absent. This can make the
			// document a chameleon if it was included.
			if (targetNamespace != null && targetNamespace.Length == 0)
			{
				error("The zero-length string is not a legal namespace URI");
				targetNamespace = null;
			}
			if (targetNamespace != null)
			{
				NamespaceUri uri = NamespaceUri.of(targetNamespace);
				// Include and redefine require the same namespace as the includer. Override is
				// absent from this check because XSDOverride itself handles a mismatch or a
				// chameleon target.
				if (referrer is XSDInclude || referrer is XSDRedefine)
				{
					if (!referrer.getXSDSchemaElement().getTargetNamespace().Equals(uri))
					{
						error("The target namespace of the included schema must be the same as the target namespace of the including schema");
						// Returning early leaves targetNamespace unset and skips the rest of the
						// attributes. getTargetNamespace later reads the raw attribute instead.
						return;
					}
				}
				schema.setTargetNamespace(uri);
				schema.setNamespaceStatus(uri, 2);
				this.targetNamespace = uri;
			}
			else
			{
				// A document with no target namespace that is reached through include, redefine or
				// override takes the referrer's namespace and is marked chameleon. A top-level or
				// imported document stays in no namespace.
				if (referrer is XSDInclude || referrer is XSDRedefine || referrer is XSDOverride)
				{
					this.targetNamespace = referrer.getXSDSchemaElement().getTargetNamespace();
					chameleon = true;
				}
				else
				{
					this.targetNamespace = NamespaceUri.NULL;
				}
			}

			string saxonEnabled = atts.getValue(NamespaceUri.SAXON, "extensions");
			if (saxonEnabled != null)
			{
                StringTokenizer t = new StringTokenizer(saxonEnabled, " \t\n\r");
				while (t.hasMoreTokens())
				{
					saxonExtensionEnabled.Add((string) t.nextToken());
				}
			}
			processId();

			string version = atts.getValue(NamespaceUri.NULL, "version"); // ignored, no action required

			// handle attributeFormDefault

			string attributeFormDefault = atts.getValue(NamespaceUri.NULL, "attributeFormDefault");
			if (attributeFormDefault != null)
			{
				if (attributeFormDefault.Equals("qualified") || attributeFormDefault.Equals("unqualified"))
				{
					setAttributeFormDefault(attributeFormDefault);
				}
				else
				{
					invalidAttributeValue("attributeFormDefault", attributeFormDefault, "Must be 'qualified' or 'unqualified'");
				}
			}

			// The attributeFormDefault variable is reused here to hold defaultAttributes. The name
			// is resolved with mode 3 now and resolved again in validate.
			attributeFormDefault = atts.getValue(NamespaceUri.NULL, "defaultAttributes");
			if (attributeFormDefault != null)
			{
				try
				{
					defaultAttributeGroup = getComponentName(attributeFormDefault, 3);
				}
				catch (SchemaException e)
				{
					error(e.Message);
				}
			}

			// handle elementFormDefault

			string elementFormDefault = atts.getValue(NamespaceUri.NULL, "elementFormDefault");
			if (elementFormDefault != null)
			{
				if (elementFormDefault.Equals("qualified") || elementFormDefault.Equals("unqualified"))
				{
					setElementFormDefault(elementFormDefault);
				}
				else
				{
					invalidAttributeValue("elementFormDefault", elementFormDefault, "Must be 'qualified' or 'unqualified'");
				}
			}

			// handle blockDefault on the schema as a whole
			string block = atts.getValue(NamespaceUri.NULL, "blockDefault");
			if (block != null)
			{
				// The mask limits blockDefault to extension, restriction and substitution.
				// finalDefault below allows list and union in place of substitution.
				int bval = parseFinalOrBlock("blockDefault", block, SchemaType.DERIVATION_EXTENSION | SchemaType.DERIVATION_RESTRICTION | SchemaType.DERIVE_BY_SUBSTITUTION);

				setBlockDefault(bval);
			}

			// handle finalDefault on the schema as a whole
			string final_ = atts.getValue(NamespaceUri.NULL, "finalDefault");
			if (final_ != null)
			{
				int fval = parseFinalOrBlock("finalDefault", final_, SchemaType.DERIVATION_EXTENSION | SchemaType.DERIVATION_RESTRICTION | SchemaType.DERIVATION_LIST | SchemaType.DERIVATION_UNION);

				setFinalDefault(fval);
			}

			string xpad = atts.getValue(NamespaceUri.NULL, "xpathDefaultNamespace");
			if (xpad != null)
			{
				xpathDefaultNamespace = xpad;
			}
		}

		/// <summary>
		/// Returns whether the namespace may be referenced, going by the xs:import children. If
		/// implicit imports are enabled, every namespace is accepted and the set is never built.
		/// </summary>
		public bool isImportedNamespace(NamespaceUri uri)
		{
			if (importedNamespaces == null)
			{
				if (getConfiguration().getBooleanProperty(Feature<bool>.IMPLICIT_SCHEMA_IMPORTS))
				{
					return true;
				}
				// The set is built lazily and cached on first use, so later imports added to the
				// tree are not seen.
				importedNamespaces = new HashSet<NamespaceUri>(10);
                foreach (NodeInfo node in children())
				{
					if (node is XSDImport)
					{
						NamespaceUri ns = ((XSDImport) node).getTargetNamespace();
						importedNamespaces.Add(ns);
					}
				}
			}
			return importedNamespaces.Contains(uri);
		}

        /// <summary>
        /// Reports XSD 1.1 attributes used under XSD 1.0, checks child order against the state
        /// tables, and resolves defaultAttributes again with mode 0.
        /// </summary>
        public override void validate(SchemaCompiler compiler)
        {
            if (compiler.getLanguageVersion() == Configuration.XSD10)
            {
                // NAMESPACE_LOCAL is the default, so the attribute counts as used only when it
                // holds a different value.
                if (!xpathDefaultNamespace.Equals(NAMESPACE_LOCAL))
                {
                    error("The xpathDefaultNamespace attribute requires XSD 1.1 to be enabled");
                }

                if (defaultAttributeGroup != null)
                {
                    error("The defaultAttributes attribute requires XSD 1.1 to be enabled");
                }
            }

            checkContentModel(stateTerms, stateTargets, false);
            if (defaultAttributeGroup != null)
            {
                string atv = getAttributeValue(NamespaceUri.NULL, "defaultAttributes");
                try
                {
                    defaultAttributeGroup = getComponentName(atv, 0);
                }
                catch (SchemaException e)
                {
                    error(e.Message);
                }
            }

        }

        /// <summary>
        /// xs:defaultOpenContent is validated before every other child, so complex types validated
        /// afterwards see the default wildcard set by setDefaultOpenContent.
        /// </summary>
        protected internal override void validateChildren(SchemaCompiler compiler)
        {
            foreach (NodeInfo defOpCon in children(
                NodePredicateLambda.of((x) => x is XSDDefaultOpenContent)))
            {
                ((SchemaElement)defOpCon).validateSubtree(compiler);
            }

            foreach (NodeInfo node in children())
            {
                if (node is SchemaElement && !(node is XSDDefaultOpenContent))
                {
                    ((SchemaElement)node).validateSubtree(compiler);
                }
            }
        }


        /// <summary>
        /// Every state accepts, so xs:schema may be empty or end after any child. The tables only
        /// constrain order.
        /// </summary>
        protected internal override bool isFinalState(int state)
		{
			return state == 0 || state == 1 || state == 2 || state == 3 || state == 4 || state == 5;
		}

        /// <summary>
        /// Merges each global component of this document into the shared schema, reporting any name
        /// already present. Included, imported and redefined schemas are merged too, in document
        /// order.
        /// </summary>
        public override void postValidate(SchemaCompiler compiler)
        {
            foreach (NodeInfo node in children())
            {
                int fp = node.getFingerprint();

                switch (fp)
                {
                    case StandardNames.XS_ATTRIBUTE: 
                        AttributeDecl decl = ((XSDAttribute) node).getAttributeDeclaration();
                        if (decl != null)
                        {
                            if (schema.getAttributeDecl(decl.getComponentName()) != null)
                            {
                                // A duplicate attribute or element declaration is reported but
                                // still added, which replaces the earlier entry. The other kinds
                                // break without adding.
                                duplicate("attribute declaration", decl.getComponentName());
                            }
                            schema.addAttributeDecl(decl);
                        }

                        break;

                    case StandardNames.XS_ATTRIBUTE_GROUP: 
                        AttributeGroupDecl agd = ((XSDAttributeGroup) node).getAttributeGroupDecl();
                        if (agd != null)
                        {
                            if (schema.getAttributeGroup(agd.getAttributeGroupName()) != null)
                            {
                                duplicate("attribute group", agd.getAttributeGroupName());
                                break;
                            }
                            schema.addAttributeGroup(agd);
                        }

                        break;

                    case StandardNames.XS_COMPLEX_TYPE: 
                        UserComplexType ct = ((XSDComplexType) node).getComplexType();
                        int fingerprint = ct.getFingerprint();
                        // Only fingerprints above 1023 are treated as user names. Lower values are
                        // built-in names, and a clash with one is not reported here.
                        if (schema.getSchemaType(ct.getTypeName()) != null && fingerprint > 1023)
                        {
                            duplicate("complex type", ct.getTypeName());
                            break;
                        }
                        schema.addType(ct);
                        break;

                    case StandardNames.XS_ELEMENT: 
                        ElementDecl eld = ((XSDElement) node).getElementDeclaration();
                        // The result of this call is unused.
                        eld.getName();
                        if (schema.getElementDecl(eld.getComponentName()) != null)
                        {
                            duplicate("element declaration", eld.getComponentName());
                        }
                        schema.addElementDecl(eld);
                        break;

                    case StandardNames.XS_GROUP: 
                        ModelGroupDefinition gp = ((XSDGroup) node).getGroupDeclaration();
                        // A group without a name is skipped without adding anything.
                        if (gp.getName() == null)
                        {
                            break;
                        }
                        if (schema.getGroup(gp.getModelGroupName()) != null)
                        {
                            duplicate("group", gp.getModelGroupName());
                            break;
                        }
                        schema.addGroup(gp);
                        break;

                    case StandardNames.XS_NOTATION: 
                        Notation notn = ((XSDNotation) node).getNotation();
                        if (schema.getNotation(notn.getNotationName()) != null)
                        {
                            duplicate("notation", notn.getNotationName());
                            break;
                        }
                        schema.addNotation(notn);
                        break;

                    case StandardNames.XS_SIMPLE_TYPE: 
                        SimpleTypeDefinition st;
                        try
                        {
                            st = ((XSDSimpleType) node).getSimpleTypeDefinition();
                        }
                        catch (SchemaException e)
                        {
                            error(e.Message);
                            // Returning rather than breaking skips every later child, including
                            // the include, import and redefine merges.
                            return;
                        }

                        int sfp = st.getFingerprint();
                        if (schema.getSchemaType(st.getTypeName()) != null && sfp > 1023)
                        {
                            duplicate("simple type", st.getTypeName());
                            break;
                        }
                        schema.addType(st);
                        break;

                    case StandardNames.XS_INCLUDE: 
                        PreparedSchema inc = ((XSDInclude) node).getIncludedSchema();
                        if (inc != null)
                        {
                            // The error count is the compiler's running total, so an error
                            // anywhere earlier blocks the merge of an include. It is not limited
                            // to errors in the included document.
                            if (compiler.getErrorCount() > 0)
                            {
                                ((XSDInclude) node)
                                        .error("Errors were found in the included schema document");
                            }
                            else
                            {
                                inc.copyTo(schema, compiler);
                                if (compiler.getErrorCount() > 0)
                                {
                                    ((XSDInclude) node).error(
                                            "The included schema document resulted in conflicting components");
                                }
                            }

                        }

                        break;

                    case StandardNames.XS_IMPORT: 
                        PreparedSchema imp = ((XSDImport) node).getImportedSchema();
                        if (imp != null)
                        {
                            imp.copyTo(schema, compiler);
                            if (compiler.getErrorCount() > 0)
                            {
                                ((XSDImport) node).error(
                                        "The imported schema document resulted in conflicting components");
                            }
                        }

                        break;

                    case StandardNames.XS_REDEFINE: 
                        PreparedSchema rdi = ((XSDRedefine) node).getRedefinedSchema();
                        if (rdi != null)
                        {
                            rdi.copyTo(schema, compiler);
                            if (compiler.getErrorCount() > 0)
                            {
                                ((XSDRedefine) node).error(
                                        "The redefined schema document resulted in conflicting components");
                            }
                        }

                        break;

                    default:
                        break;
                }

            }
        }

		/// <summary>
		/// The order table for children of xs:schema. States 0 and 2 allow the prologue elements
		/// (include, import, redefine, override, annotation). defaultOpenContent leads to state 3,
		/// and any global component leads to state 1. State 1 allows only components and
		/// annotations, with annotations moving to 4. State 3 is the same, with annotations moving
		/// to 5. Once a component has appeared, no prologue element may follow.
		/// </summary>
		private static readonly int[] state0terms = new int[] {StandardNames.XS_OVERRIDE, StandardNames.XS_IMPORT, StandardNames.XS_DEFAULT_OPEN_CONTENT, StandardNames.XS_SIMPLE_TYPE, StandardNames.XS_ANNOTATION, StandardNames.XS_ATTRIBUTE_GROUP, StandardNames.XS_COMPLEX_TYPE, StandardNames.XS_INCLUDE, StandardNames.XS_NOTATION, StandardNames.XS_ELEMENT, StandardNames.XS_ATTRIBUTE, StandardNames.XS_GROUP, StandardNames.XS_REDEFINE};
		private static readonly int[] state0targets = new int[] {2, 2, 3, 1, 2, 1, 1, 2, 1, 1, 1, 1, 2};
		private static readonly int[] state1terms = new int[] {StandardNames.XS_ELEMENT, StandardNames.XS_GROUP, StandardNames.XS_SIMPLE_TYPE, StandardNames.XS_COMPLEX_TYPE, StandardNames.XS_NOTATION, StandardNames.XS_ATTRIBUTE_GROUP, StandardNames.XS_ATTRIBUTE, StandardNames.XS_ANNOTATION};
		private static readonly int[] state1targets = new int[] {1, 1, 1, 1, 1, 1, 1, 4};
		private static readonly int[] state2terms = new int[] {StandardNames.XS_OVERRIDE, StandardNames.XS_IMPORT, StandardNames.XS_DEFAULT_OPEN_CONTENT, StandardNames.XS_SIMPLE_TYPE, StandardNames.XS_ANNOTATION, StandardNames.XS_ATTRIBUTE_GROUP, StandardNames.XS_COMPLEX_TYPE, StandardNames.XS_INCLUDE, StandardNames.XS_NOTATION, StandardNames.XS_ELEMENT, StandardNames.XS_ATTRIBUTE, StandardNames.XS_GROUP, StandardNames.XS_REDEFINE};
		private static readonly int[] state2targets = new int[] {2, 2, 3, 1, 2, 1, 1, 2, 1, 1, 1, 1, 2};
		private static readonly int[] state3terms = new int[] {StandardNames.XS_ELEMENT, StandardNames.XS_GROUP, StandardNames.XS_SIMPLE_TYPE, StandardNames.XS_COMPLEX_TYPE, StandardNames.XS_NOTATION, StandardNames.XS_ATTRIBUTE_GROUP, StandardNames.XS_ATTRIBUTE, StandardNames.XS_ANNOTATION};
		private static readonly int[] state3targets = new int[] {1, 1, 1, 1, 1, 1, 1, 5};
		private static readonly int[] state4terms = new int[] {StandardNames.XS_ELEMENT, StandardNames.XS_GROUP, StandardNames.XS_SIMPLE_TYPE, StandardNames.XS_COMPLEX_TYPE, StandardNames.XS_NOTATION, StandardNames.XS_ATTRIBUTE_GROUP, StandardNames.XS_ATTRIBUTE, StandardNames.XS_ANNOTATION};
		private static readonly int[] state4targets = new int[] {1, 1, 1, 1, 1, 1, 1, 4};
		private static readonly int[] state5terms = new int[] {StandardNames.XS_ELEMENT, StandardNames.XS_GROUP, StandardNames.XS_SIMPLE_TYPE, StandardNames.XS_COMPLEX_TYPE, StandardNames.XS_NOTATION, StandardNames.XS_ATTRIBUTE_GROUP, StandardNames.XS_ATTRIBUTE, StandardNames.XS_ANNOTATION};
		private static readonly int[] state5targets = new int[] {1, 1, 1, 1, 1, 1, 1, 5};
		private static readonly int[][] stateTerms = new int[][] {state0terms, state1terms, state2terms, state3terms, state4terms, state5terms};
		private static readonly int[][] stateTargets = new int[][] {state0targets, state1targets, state2targets, state3targets, state4targets, state5targets};

		/// <returns> Returns the targetNamespace. </returns>
		public NamespaceUri getTargetNamespace()
		{
			// This is the fallback when prepareAttributes has not yet run or returned early. A
			// missing attribute means no namespace, without the chameleon inheritance that
			// prepareAttributes applies.
			if (targetNamespace == null)
			{
				string tn = getAttributeValue(NamespaceUri.NULL, "targetNamespace");
				targetNamespace = tn == null ? NamespaceUri.NULL : NamespaceUri.of(tn);
			}
			return targetNamespace;
		}

		public string getAttributeFormDefault()
		{
			return attributeFormDefault;
		}

		/// 
		/// <returns> Returns the blockDefault. </returns>
		/// 
		public int getBlockDefault()
		{
			return blockDefault;
		}

		public string getElementFormDefault()
		{
			return elementFormDefault;
		}

		/// <returns> Returns the finalDefault. </returns>
		public int getFinalDefault()
		{
			return finalDefault;
		}



		/// <returns> the wildcard, if any, defined in the XSDDefaultOpenContent element
		/// </returns>

		public Wildcard getDefaultOpenContentWildcard()
		{
			return openContentWildcard;
		}

		/// <returns> the mode, if any, defined in the XSDDefaultOpenContent element
		/// </returns>

		public string getDefaultOpenContentMode()
		{
			return openContentMode;
		}

		/// <returns> true if the default open content applies to an empty content model
		/// </returns>

		public bool defaultOpenContentAppliesToEmpty()
		{
			return openContentAppliesToEmpty;
		}

		/// 
		/// <param name="attributeFormDefault"> The attributeFormDefault to set. </param>
		/// 
		public void setAttributeFormDefault(string attributeFormDefault)
		{
			this.attributeFormDefault = attributeFormDefault;
		}

		/// 
		/// <param name="value"> The blockDefault to set. </param>
		/// 
		public void setBlockDefault(int value)
		{
			blockDefault = value;
		}

		/// 
		/// <param name="elementFormDefault"> The elementFormDefault to set. </param>
		/// 
		public void setElementFormDefault(string elementFormDefault)
		{
			this.elementFormDefault = elementFormDefault;
		}

		/// 
		/// <param name="value"> The finalDefault to set. </param>
		/// 
		public void setFinalDefault(int value)
		{
			finalDefault = value;
		}

		/// <summary>
		/// Method to process the content of xs:defaultOpenContent
		/// </summary>
		/// <param name="wildcard"> the wildcard to be used for open content</param>
		/// <param name="mode"> the mode to be used for open content</param>
		/// <param name="appliesToEmpty"> true if default open content applies to an empty content model</param>

        public void setDefaultOpenContent(Wildcard wildcard, string mode, bool appliesToEmpty)
		{
			openContentWildcard = wildcard;
			openContentMode = mode;
			openContentAppliesToEmpty = appliesToEmpty;
		}

		public string getXPathDefaultNamespace()
		{
			return xpathDefaultNamespace;
		}

		/// <returns> the value of the defaultAttributes attribute, if set</returns>
		public AttributeGroupReference getDefaultAttributeGroupReference()
		{
			// The reference is created once, on first request, and cached. A later change to
			// defaultAttributeGroup does not update it.
			if (defaultAttributeGroupReference != null)
			{
				return defaultAttributeGroupReference;
			}
			if (defaultAttributeGroup == null)
			{
				return null;
			}
			defaultAttributeGroupReference = new AttributeGroupReference((EnterpriseConfiguration)getConfiguration(), defaultAttributeGroup);
			return defaultAttributeGroupReference;
		}

		public int getErrorCount()
		{
			return errorCount;
		}

		public void incrementErrorCount()
		{
			errorCount++;
		}

		public void addGlobalParam(GlobalParam param)
		{
			// A second declaration with the same QName replaces the first in the map after being
			// reported.
			if (MapUtils.Put(@params, param.getVariableQName(), param) != null)
			{
				error("Duplicate declaration of parameter " + param.getVariableQName().getEQName());
			}
		}

		public GlobalParam getGlobalParam(StructuredQName name)
		{
			return MapUtils.Get(@params, name);
		}

		public System.Collections.Generic.ICollection<GlobalParam> getGlobalParams()
		{
			return @params.Values;
		}
	} // End of XSDSchemaElement
}
