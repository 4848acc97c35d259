namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>xsl:element: an element node, with a fixed name (resolved now, with the default namespace) or a computed one.</summary>
    public class XSLElement : StyleElement
    {
        private string nameText;
        private Expression name, ns;
        private bool inheritNamespaces = true;
        private List<StructuredQName> attributeSets = new List<StructuredQName>();
        private string validationAtt, typeAtt;
        private int validation;
        private SchemaType schemaType;

        public override bool isInstruction() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        /// <summary>
        /// The validation action of the validation and type attributes (each null if absent), and the type named, from
        /// the imported schema (XTSE1520 if unknown). Not both (XTSE1505); only strip and preserve unless the compilation
        /// is schema-aware (XTSE1660).
        /// </summary>
        public static int validationAction(StyleElement element, string validation, string type, out SchemaType schemaType)
        {
            schemaType = null;
            PackageData pd = element.getPackageData();
            // Schema-aware if the package is, or if any schema is imported.
            bool aware = pd.isSchemaAware() || pd.getImportedSchemata().Count != 0;
            // Absent validation and type give the element's default validation. A type alone gives
            // "strip", which is then used only for the checks below.
            string v = Whitespace.trim(validation) ?? (type == null ? element.getDefaultValidation() : "strip");
            // The error is reported but v is kept, so the code returned below still reflects
            // strict or lax.
            if (v is "strict" or "lax" && !aware)
            {
                element.compileError("Schema validation requires a schema-aware processor", "XTSE1660");
            }
            else if (v is not ("strict" or "lax" or "strip" or "preserve"))
            {
                element.invalidAttribute("validation", "strict, lax, preserve or strip");
                // An unknown value falls back to strip so compilation can go on.
                v = "strip";
            }
            if (type == null)
            {
                return Validation.getCode(v);
            }
            if (!aware)
            {
                element.compileError("The type attribute requires a schema-aware processor", "XTSE1660");
                // Returns STRIP with schemaType still null.
                return Validation.STRIP;
            }
            if (validation != null)
            {
                // Reported, but the type is still resolved and takes effect.
                element.compileError("The validation and type attributes must not both be present", "XTSE1505");
            }
            StructuredQName qn = element.makeQName(Whitespace.trim(type), "XTSE1520", "type");
            // An unprefixed name in Q{} form keeps its own namespace. For example, with
            // xpath-default-namespace "urn:x", type="t" becomes Q{urn:x}t, but type="Q{}t" stays
            // in no namespace.
            if (qn.getPrefix().Length == 0 && !Whitespace.trim(type).StartsWith("Q{"))
            {
                qn = new StructuredQName("", element.getDefaultXPathNamespace(), qn.getLocalPart());   // an unprefixed type name is in the xpath-default-namespace
            }
            // xs: types come from the built-in types, all others from the imported schema.
            schemaType = qn.hasURI(NamespaceUri.SCHEMA) ? BuiltInType.getSchemaType(StandardNames.getFingerprint(NamespaceUri.SCHEMA, qn.getLocalPart()))
                : pd.getImportedSchema().getSchemaType(qn);
            if (schemaType == null)
            {
                element.compileError("Unknown type " + type, "XTSE1520");
                return Validation.STRIP;
            }
            return Validation.BY_TYPE;
        }

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                switch (n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "")
                {
                    // The raw text is kept for the fixed-name path in compile.
                    case "name": nameText = att.getValue(); name = makeAttributeValueTemplate(att.getValue(), att); break;
                    case "namespace": ns = makeAttributeValueTemplate(att.getValue(), att); break;
                    case "inherit-namespaces": inheritNamespaces = processBooleanAttribute("inherit-namespaces", att.getValue()); break;
                    case "use-attribute-sets":
                        foreach (string s in Whitespace.trim(att.getValue()).Split((char[])null, global::System.StringSplitOptions.RemoveEmptyEntries))
                        {
                            attributeSets.Add(makeQName(s, "XTSE0710", "use-attribute-sets"));
                        }
                        break;
                    case "validation": validationAtt = att.getValue(); break;
                    case "type": typeAtt = att.getValue(); break;
                    default: checkUnknownAttribute(n); break;
                }
            }
            validation = validationAction(this, validationAtt, typeAtt, out schemaType);
            if (name == null)
            {
                reportAbsence("name");
            }
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            List<Expression> content = XSLAttributeSet.makeUseAttributeSets(this, attributeSets);
            content.Add(compileSequenceConstructor(exec, decl, false));
            Expression body = Block.makeBlock(content);
            // The name is fixed at compile time only when there is no namespace attribute and the
            // name is a plain literal.
            if (ns == null && name is StringLiteral)
            {
                StructuredQName qn;
                try
                {
                    // The name is resolved against the namespaces in scope on this element, at
                    // compile time.
                    qn = StructuredQName.fromLexicalQName(nameText.Trim(), true, 1, getAllNamespaces());
                }
                catch (trans.XPathException e)
                {
                    compileError("Invalid element name " + nameText + ": " + e.Message, "XTDE0820");
                    // After the error no instruction is produced.
                    return null;
                }
                FixedElement fe = new FixedElement(new FingerprintedQName(qn.getPrefix(), qn.getNamespaceUri(), qn.getLocalPart()), NamespaceMap.emptyMap(), inheritNamespaces, body);
                fe.setValidationAction(validation, schemaType);
                return fe;
            }
            ComputedElement ce = new ComputedElement(name, ns, inheritNamespaces, body);
            ce.setValidationAction(validation, schemaType);
            // The name is evaluated at run time, so its prefix needs the retained static context
            // to be resolved.
            ce.setRetainedStaticContext(makeRetainedStaticContext());
            return ce;
        }
    }
}
