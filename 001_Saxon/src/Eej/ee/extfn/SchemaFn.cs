/*
 * Exposes the components of the schema imported into the static context as function items. With no
 * arguments it returns one function that, given a property name, lists every component of that
 * kind, such as all element declarations. With a kind and a QName it returns the single matching
 * component, or an empty sequence when there is none. Both paths cast the schema to PreparedSchema
 * and wrap each component with getComponentAsFunction.
 */
using System;
using System.Collections.Generic;
using Saxon.Ejava.lang;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Eej.config;
using Saxon.Eej.ee.schema;


namespace Saxon.Eej.ee.extfn {


/**
 * The saxon:schema function
 */
public class SchemaFn : SystemFunction
{

    /// <summary>
    /// Exactly 0 or 2 arguments are accepted; any other count raises an XPathException.
    /// </summary>
    public override Sequence call(XPathContext context, Sequence[] arguments)
    {
        EnterpriseConfiguration config = (EnterpriseConfiguration) context.getConfiguration();
        // The schema is taken from the retained static context of this call, not from the
        // configuration.
        Schema schema = getRetainedStaticContext().getImportedSchema();
        if (arguments.Length == 0) {
            return schemaInfo(config, schema);
        } else if (arguments.Length == 2) {
            // The first argument names the component kind and the second gives its QName; each is
            // read as a single item.
            String kind = arguments[0].head().getStringValue();
            QNameValue name = (QNameValue)arguments[1].head();
            return schemaComponentInfo(config, schema, kind, name.getStructuredQName());
        } else {
            throw new XPathException("Call to saxon:schema() requires either 0 or 2 arguments");
        }
    }

    private Sequence schemaInfo(EnterpriseConfiguration config, Schema schema) {
        // The returned function closes over the schema, answers by property name and is typed as a
        // component function.
        return new CallableFunction(new CallableDelegate.Lambda(
                (context, arguments) => {
                    PreparedSchema prepared = (PreparedSchema) schema;
                    // The property name selects a collection. For example, "element declarations"
                    // returns one function item for each element declaration, in the order the
                    // prepared schema yields them.
                    String prop = arguments[0].head().getStringValue();
                    switch (prop) {
                        // Identifies the object as a schema.
                        case "class": {
                            return StringValue.bmp("Schema");
                        }
                        case "type definitions": {
                            IList<Item> allTypes = new List<Item>();
                            foreach (SchemaType t in prepared.getAllNamedTypes()) {
                                allTypes.Add(t.getComponentAsFunction());
                            }
                            return SequenceExtent.makeSequenceExtent(allTypes);
                        }
                        case "attribute declarations": {
                                IList<Item> allDecls = new List<Item>();
                                foreach (AttributeDecl t in prepared.getAttributeDeclarations()) {
                                    allDecls.Add(t.getComponentAsFunction());
                                }
                                return SequenceExtent.makeSequenceExtent(allDecls);
                            }
                        case "element declarations": {
                                IList<Item> allDecls = new List<Item>();
                                foreach (ElementDecl t in prepared.getElementDeclarations()) {
                                    allDecls.Add(t.getComponentAsFunction());
                                }
                                return SequenceExtent.makeSequenceExtent(allDecls);
                            }
                        case "attribute group definitions": {
                                IList<Item> allDefs = new List<Item>();
                                foreach (AttributeGroupDecl t in prepared.getAllAttributeGroups()) {
                                    allDefs.Add(t.getComponentAsFunction());
                                }
                                return SequenceExtent.makeSequenceExtent(allDefs);
                            }
                        case "model group definitions": {
                                IList<Item> allDefs = new List<Item>();
                                foreach (ModelGroupDefinition t in prepared.getAllModelGroups()) {
                                    allDefs.Add(t.getComponentAsFunction());
                                }
                                return SequenceExtent.makeSequenceExtent(allDefs);
                            }
                        case "notation declarations": {
                                IList<Item> allDecls = new List<Item>();
                                foreach (Notation t in prepared.getAllNotations()) {
                                    allDecls.Add(t.getComponentAsFunction());
                                }
                                return SequenceExtent.makeSequenceExtent(allDecls);
                            }
                        case "identity-constraint definitions": {
                                IList<Item> allDefs = new List<Item>();
                                foreach (IdentityConstraint t in prepared.getIdentityConstraints()) {
                                    allDefs.Add(t.getComponentAsFunction());
                                }
                                return SequenceExtent.makeSequenceExtent(allDefs);
                            }
                        // An unknown property name returns an empty sequence rather than raising
                        // an error.
                        default: {
                            return EmptySequence.INSTANCE;
                        }        
                    }
                }), SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
    }

    private Sequence schemaComponentInfo(EnterpriseConfiguration config, Schema schema, String kind, StructuredQName name) {
        PreparedSchema prepared = (PreparedSchema) schema;
        // Kinds are singular names, but notation and identity-constraint also accept the plural
        // forms used by schemaInfo. An unknown kind raises an XPathException, while a known kind
        // with no component of that name returns an empty sequence.
        switch (kind) {
            case "attribute declaration": {
                AttributeDecl decl = (AttributeDecl) prepared.getAttributeDecl(name);
                return getComponentInfo(config, decl);
            }
            case "element declaration": {
                ElementDecl decl = (ElementDecl) prepared.getElementDecl(name);
                return getComponentInfo(config, decl);
            }
            case "attribute group definition": {
                    AttributeGroupDecl decl = prepared.getAttributeGroup(name);
                    return getComponentInfo(config, decl);
                }
            case "model group definition": {
                    ModelGroupDefinition decl = prepared.getGroup(name);
                    return getComponentInfo(config, decl);
                }
            case "notation declaration":
            case "notation declarations": {
                    Notation decl = prepared.getNotation(name);
                    return getComponentInfo(config, decl);
                }
            case "identity-constraint definition":
            case "identity-constraint definitions": {
                    IdentityConstraint decl = prepared.getIdentityConstraint(name);
                    return getComponentInfo(config, decl);
                }
            case "type definition": {
                    SchemaType decl = prepared.getSchemaType(name);
                    return getComponentInfo(config, decl);
                }
            default: {
                throw new XPathException("Unknown component kind " + kind);
                    }
        }
    }

    /// <summary>
    /// A null lookup result becomes an empty sequence, so a missing name is not an error.
    /// </summary>
    private Sequence getComponentInfo(EnterpriseConfiguration config, SchemaComponent component) {
        if (component == null) {
            return EmptySequence.INSTANCE;
        }
        return  component.getComponentAsFunction();
    }

}


}
