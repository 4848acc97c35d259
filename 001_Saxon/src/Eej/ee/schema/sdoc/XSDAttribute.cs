/*
 * Turns one xs:attribute element of a schema document into compiler components: a top-level
 * element yields an AttributeDecl, a local one with a name yields an AttributeDecl wrapped in an
 * AttributeUse, and a local ref yields an AttributeUse that only names its target.
 * prepareAttributes reads and checks the XML attributes and builds these objects. validate then
 * checks the child elements and links the declaration to its nearest enclosing complex type.
 * postValidate, which runs last, replaces the declaration's type with any anonymous simpleType
 * child. Errors are reported and processing continues with placeholder values wherever it can.
 */
using System;
using Saxon.Ejava.util;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.tree.linked;
using Saxon.Hej.trans;
using Saxon.Eej.config;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej;

namespace Saxon.Eej.ee.schema.sdoc
{
    /**
    * This class represents an xs:attribute element in the schema
    */
    public class XSDAttribute : SchemaElement
    {
        /// <summary>
        /// Created only when a name attribute is present; null for a pure reference.
        /// </summary>
        private AttributeDecl attributeDecl;
        /// <summary>
        /// Set for every local attribute (named or ref); stays null at top level, so use and
        /// default values then go to attributeDecl instead.
        /// </summary>
        private AttributeUse attributeUse;
        /// <summary>
        /// This flag and foundSimpleType are set while validate scans the children, to catch
        /// duplicates and wrong order.
        /// </summary>
        private bool foundAnnotation;
        private bool foundSimpleType;
        /// <summary>
        /// Set when a type attribute is present; validate uses it to reject an additional anonymous
        /// simpleType child.
        /// </summary>
        private bool typeSpecified;
        private bool isReference;

        public XSDAttribute()
        {
        }

        protected internal override void prepareAttributes()
        {
            // The allowed attribute set depends on position: a top-level declaration may not carry
            // form, ref, targetNamespace or use, and must have a name.
            AttributeMap atts = attributes();
            if (isTopLevel())
            {
                string[] topAtts = new string[]
                        {"default", "fixed", "id", "inheritable", "name", "type"};
                allowAttributes(atts, topAtts);
                requireAttribute(atts, "name");
            }
            else
            {
                string[] localAtts = new string[]
                        {"default", "fixed", "form", "id", "inheritable", "name", "ref", "targetNamespace", "type", "use"};
                allowAttributes(atts, localAtts);
            }

            // Computed before the form checks because form, type and simpleType are each rejected
            // alongside ref.
            isReference = atts.getValue(NamespaceUri.NULL, "ref") != null;

            // Form

            string formAtt = atts.getValue(NamespaceUri.NULL, "form");
            // The effective form is resolved in three ways: an explicit value wins (an invalid
            // value is reported and treated as qualified); a top-level declaration is always
            // qualified; otherwise the schema's attributeFormDefault applies, falling back to
            // unqualified when that is absent.
            if (formAtt != null)
            {
                if (isReference)
                {
                    mutuallyExclusiveAttributes("form", "ref");
                }

                if (!formAtt.Equals("qualified") && !formAtt.Equals("unqualified"))
                {
                    invalidAttributeValue("form", formAtt, "Must be 'qualified' or 'unqualified'");
                    formAtt = "qualified";
                }
            }
            else if (isTopLevel())
            {
                formAtt = "qualified";
            }
            else
            {
                formAtt = getXSDSchemaElement().getAttributeFormDefault();
                if (formAtt == null)
                {
                    formAtt = "unqualified";
                }
            }

            // Target Namespace

            string targetNamespaceAtt = atts.getValue(NamespaceUri.NULL, "targetNamespace");
            // A local targetNamespace is rejected under XSD 1.0, needs a name, and cannot be
            // combined with form.
            if (targetNamespaceAtt != null)
            {
                if (getXSDSchemaElement().getSchemaCompiler().getLanguageVersion() == 10)
                {
                    error("The targetNamespace cannot be defined locally unless XSD 1.1 is enabled");
                }

                if (atts.getValue(NamespaceUri.NULL, "name") == null)
                {
                    error("If there is no @name then there must be no @targetNamespace");
                }

                checkMutuallyExclusiveAttributes("targetNamespace", "form");
            }

            // Name

            string nameAtt = atts.getValue(NamespaceUri.NULL, "name");
            StructuredQName nameQName = null;

            // A named declaration gets an AttributeDecl even if ref is also present; in that case
            // the conflict is reported and the placeholder invalid name is used so later steps
            // still have a name.
            if (nameAtt != null)
            {
                attributeDecl = new AttributeDecl(
                    (EnterpriseConfiguration)getConfiguration(),
                    isTopLevel());
                ((AttributeDecl)attributeDecl).setLocator(this);
                if (nameAtt.Equals("xmlns"))
                {
                    error("The attribute name 'xmlns' is reserved");
                }

                if (atts.getValue(NamespaceUri.NULL, "ref") != null)
                {
                    mutuallyExclusiveAttributes("name", "ref");
                    nameQName = StandardNames.SQ_XS_INVALID_NAME;
                }
                else
                {
                    try
                    {
                        // A qualified form or an explicit targetNamespace selects getComponentName
                        // mode 1, and only that path rejects a schema whose target namespace is
                        // the xsi namespace; an unqualified local name uses mode 2.
                        if (targetNamespaceAtt != null || "qualified".Equals(formAtt))
                        {
                            if (getXSDSchemaElement().getTargetNamespace()
                                .Equals(NamespaceUri.SCHEMA_INSTANCE))
                            {
                                error("Attributes cannot be declared in the 'xsi:' namespace");
                            }

                            nameQName = getComponentName(nameAtt, 1);
                        }
                        else
                        {
                            nameQName = getComponentName(nameAtt, 2);
                        }



                        attributeDecl.setAttributeName(nameQName);
                    }
                    catch (SchemaException e)
                    {
                        error(e.Message);
                        nameQName = StandardNames.SQ_XS_INVALID_NAME;
                    }
                }

                attributeDecl.setAttributeName(nameQName);

                // A local named declaration is wrapped in an AttributeUse whose target is the new
                // declaration, so the enclosing type or group handles both forms of local
                // attribute through the use.
                if (!isTopLevel())
                {
                    attributeUse = new AttributeUse((EnterpriseConfiguration)getConfiguration());
                    attributeUse.setTargetComponentName(attributeDecl.getComponentName());
                    attributeUse.setTarget(attributeDecl);
                    attributeUse.setLocator(this);
                }
            }

            // Reference

            nameAtt = atts.getValue(NamespaceUri.NULL, "ref");
            // A reference builds an AttributeUse that carries only the target name; the
            // declaration itself is bound later by resolving that name.
            if (nameAtt != null)
            {
                attributeUse = new AttributeUse((EnterpriseConfiguration)getConfiguration());
                attributeUse.setLocator(this);
                try
                {
                    nameQName = getComponentName(nameAtt, 0);
                    attributeUse.setTargetComponentName(nameQName);

                    // Check whether the reference is to a predefined attribute of XSI. That won't bind
                    // without this extra processing because the XSI namespace doesn't import the XSD
                    // schema for schemas, and the XSD schema for schemas doesn't define XSI attributes.

                    if (nameQName.hasURI(NamespaceUri.SCHEMA_INSTANCE))
                    {
                        SchemaCompiler compiler = getXSDSchemaElement().getSchemaCompiler();
                        compiler.getSchemaForBuiltInNamespace(NamespaceUri.SCHEMA_INSTANCE)
                                .copyTo(compiler.getPreparedSchema(), compiler);
                        attributeUse.tryToResolve(compiler, true);
                    }
                }
                catch (SchemaException e)
                {
                    nameQName = StandardNames.SQ_XS_INVALID_NAME;
                    error(e.Message);
                }
            }

            // Guarantees a non-null name for the xsi checks below when neither name nor ref was
            // given.
            if (nameQName == null)
            {
                nameQName = StandardNames.SQ_XS_INVALID_NAME;
            }

            // Default & Fixed values

            nameAtt = atts.getValue(NamespaceUri.NULL, "default");
            // A default on an attribute in the xsi namespace is ignored. The constraint goes to
            // the use when there is one (any local attribute) and otherwise to the top-level
            // declaration.
            if (nameAtt != null && !nameQName.hasURI(NamespaceUri.SCHEMA_INSTANCE))
            {
                ValueConstraint vc = new ValueConstraint(
                    ValueConstraint.Variety.DEFAULT, StringView.tidy(nameAtt));
                if (attributeUse != null)
                {
                    attributeUse.setValueConstraint(vc);
                }
                else if (attributeDecl != null)
                {
                    attributeDecl.setValueConstraint(vc);
                }
            }

            processId();

            // The fixed value is stored after the default, on the same target chosen the same way;
            // both together are reported as an error unless the name is in the xsi namespace.
            nameAtt = atts.getValue(NamespaceUri.NULL, "fixed");
            if (nameAtt != null)
            {
                if (atts.getValue(NamespaceUri.NULL, "default") != null && !nameQName.hasURI(NamespaceUri.SCHEMA_INSTANCE))
                {
                    mutuallyExclusiveAttributes("fixed", "default");
                }

                ValueConstraint vc = new ValueConstraint(
                    ValueConstraint.Variety.FIXED, StringView.tidy(nameAtt));
                if (attributeUse != null)
                {
                    attributeUse.setValueConstraint(vc);
                }
                else if (attributeDecl != null)
                {
                    attributeDecl.setValueConstraint(vc);
                }
            }

            // Type

            nameAtt = atts.getValue(NamespaceUri.NULL, "type");
            // Stays -1 when no type attribute is given; the namespace-resolver step below tests it
            // only when typeSpecified is true.
            int nameFP = -1;
            // Without a type attribute the declaration starts as anySimpleType; postValidate may
            // later replace that with an anonymous simpleType child.
            if (nameAtt == null)
            {
                if (attributeDecl != null)
                {
                    attributeDecl.setSimpleType(AnySimpleType.INSTANCE);
                }
            }
            else
            {
                typeSpecified = true;
                if (isReference)
                {
                    mutuallyExclusiveAttributes("type", "ref");
                    // Returning here, and on the fingerprint failure below, skips the use,
                    // inheritable and namespace-resolver steps for this element.
                    return;
                }

                try
                {
                    nameFP = getFingerprint(nameAtt, 0);
                }
                catch (SchemaException err)
                {
                    error(err.Message);
                    return;
                }

                checkPermittedType(nameFP, nameAtt, "an attribute type");

                if (attributeDecl != null)
                {
                    // The type is kept as a by-fingerprint reference rather than a resolved type,
                    // so it can name a type defined later in the schema.
                    attributeDecl.setTypeReference(
                        new TypeReference(nameFP, (EnterpriseConfiguration)getSchema().getConfiguration(), this));
                }
            }

            // use:

            nameAtt = atts.getValue(NamespaceUri.NULL, "use");
            // An invalid combination is reported and then treated as optional. For example,
            // default="x" with use="required" reports an error and the switch below then sees
            // "optional". The fixed-with-prohibited check applies only when the language version
            // is not 10.
            if (nameAtt != null)
            {
                if (atts.getValue(NamespaceUri.NULL, "default") != null && !nameAtt.Equals("optional"))
                {
                    error("When @default is present, the @use attribute must have the value \"optional\"");
                    nameAtt = "optional";
                }

                if (atts.getValue(NamespaceUri.NULL, "fixed") != null
                    && nameAtt.Equals("prohibited") && getXSDSchemaElement().getSchemaCompiler().getLanguageVersion() != 10)
                {
                    error("When @fixed is present, the @use attribute must not have the value \"prohibited\"");
                    nameAtt = "optional";
                }

                Optionality defaultUse = Optionality.OPTIONAL;

                switch (nameAtt)
                {
                    case "required":
                        defaultUse = Optionality.REQUIRED;
                        break;
                    case "optional":
                        break;
                    case "prohibited":
                        defaultUse = Optionality.PROHIBITED;
                        break;
                    default:
                        invalidAttributeValue("use", nameAtt, "Must be required|optional|prohibited");
                        break;
                }

                // Only a local attribute has a use to receive this; at top level the use attribute
                // is already rejected by allowAttributes.
                if (attributeUse != null)
                {
                    attributeUse.setUse(defaultUse);
                }
            }

            string inheritableAtt = atts.getValue(NamespaceUri.NULL, "inheritable");
            if (inheritableAtt != null)
            {
                if (getXSDSchemaElement().getSchemaCompiler().getLanguageVersion() == 10)
                {
                    error("The inheritable attribute cannot be used unless XSD 1.1 is enabled");
                }

                bool inherit = parseBooleanAttribute(
                    "inheritable", inheritableAtt);
                if (attributeUse != null)
                {
                    // The use stores inheritability as an int (1 or 0), while the declaration
                    // stores a bool.
                    attributeUse.setInheritable(inherit ? 1 : 0);
                }
                if (attributeDecl != null)
                {
                    attributeDecl.setInheritable(inherit);
                }
            }

            // A namespace context is captured for a default or fixed value so prefixes in that
            // value can be resolved later. It is omitted only when an explicit type fingerprint
            // below 1024 maps to a built-in simple type that is not namespace-sensitive. With no
            // type attribute, typeSpecified is false and the resolver is always kept.
            if (atts.getValue(NamespaceUri.NULL, "fixed") != null || atts.getValue(NamespaceUri.NULL, "default") != null)
            {
                bool namespaces = true;
                if (typeSpecified && nameFP < 1024)
                {
                    var type = BuiltInType.getSchemaType(nameFP);
                    if (type is SimpleType && !((SimpleType)type).isNamespaceSensitive())
                    {
                        namespaces = false;
                    }
                }

                if (namespaces)
                {
                    var ns = makeNamespaceContext();
                    if (attributeDecl != null)
                    {
                        attributeDecl.setNamespaceResolver(ns);
                    }
                    if (attributeUse != null)
                    {
                        attributeUse.setNamespaceResolver(ns);
                    }
                }
            }
        }

        public AttributeDecl getAttributeDeclaration()
        {
            return attributeDecl;
        }

        public AttributeUse getAttributeUse()
        {
            return attributeUse;
        }

        public override void validate(SchemaCompiler compiler)
        {
            string tns = getAttributeValue(NamespaceUri.NULL, "targetNamespace");
            // The local targetNamespace check runs only when its value differs from the schema
            // document's own target namespace.
            if (tns != null && !NamespaceUri.of(tns).Equals(getXSDSchemaElement().getTargetNamespace()))
            {
                checkLocalTargetNamespace("attribute");
            }

            // Find ancestor complex type
            if (attributeDecl != null)
            {
                // Walks outward through the ancestors and stops at the first XSDComplexType, so a
                // nested attribute is tied to its innermost enclosing complex type.
                SequenceIterator uct =
                    iterateAncestorAxis(AnyGNode.TEST);
                NodeInfo uc;
                while ((uc = (NodeInfo)uct.next()) != null)
                {
                    if (uc is XSDComplexType)
                    {
                        attributeDecl.setContainingComplexType(((XSDComplexType)uc).getComplexType());
                        break;
                    }
                }
            }

            foreach (NodeInfo node in children())
            {

                int fp = node.getFingerprint();
                // The allowed children are at most one annotation, which must come first, and at
                // most one simpleType, which may not appear together with a type or ref attribute.
                // For example, simpleType followed by annotation reports mustBeFirstElement, and
                // any other child is illegal.
                if (fp == StandardNames.XS_ANNOTATION)
                {
                    if (foundAnnotation)
                    {
                        duplicateElement("annotation");
                    }
                    if (foundSimpleType)
                    {
                        mustBeFirstElement("annotation");
                    }

                    foundAnnotation = true;
                }
                else if (fp == StandardNames.XS_SIMPLE_TYPE)
                {
                    if (typeSpecified)
                    {
                        mutuallyExclusiveElementAndAttribute("simpleType", "type");
                    }

                    if (isReference)
                    {
                        mutuallyExclusiveElementAndAttribute("simpleType", "ref");
                    }

                    if (foundSimpleType)
                    {
                        duplicateElement("simpleType");
                    }

                    foundSimpleType = true;
                }
                else
                {
                    illegalElement(node);
                }
            }
        }


        /// <summary>
        /// Runs after validate, when the child XSDSimpleType has built its definition. An anonymous
        /// type replaces the declaration's type reference and is told which declaration contains
        /// it; for a pure reference, attributeDecl is null and nothing happens.
        /// </summary>
        public override void postValidate(SchemaCompiler compiler)
        {
            foreach (NodeInfo node in children())
            {
                if (node.getFingerprint() == StandardNames.XS_SIMPLE_TYPE)
                {
                    if (attributeDecl != null)
                    {
                        SimpleTypeDefinition st =
                            ((XSDSimpleType)node).getSimpleTypeDefinition();
                        TypeReference ref2 = new TypeReference(
                            st.getFingerprint(), (EnterpriseConfiguration)getSchema().getConfiguration(), this);
                        attributeDecl.setTypeReference(ref2);
                        st.setContainingDeclaration(attributeDecl.getComponentName(), false);
                        st.setContextComponent(attributeDecl);
                    }
                }
            }
        }
    }
}
