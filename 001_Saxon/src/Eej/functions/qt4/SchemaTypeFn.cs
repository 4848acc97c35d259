using System;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/// <summary>
/// fn:schema-type($name): the schema-type-record of the named type, or empty if there is no such
/// type. Without a schema, the types known are the built-in types.
/// </summary>
public class SchemaTypeFn : SystemFunction {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        StructuredQName name = ((QNameValue)arguments[0].head()).getStructuredQName();
        // Only names in the XML Schema namespace are looked up. A name in any other namespace
        // gives an empty result.
        SchemaType type = name.getNamespaceUri().Equals(NamespaceUri.SCHEMA) ? BuiltInType.getSchemaTypeByLocalName(name.getLocalPart()) : null;
        return type == null ? EmptySequence.INSTANCE : makeSchemaRecord(type);
    }

    /// <summary>The schema-type-record describing a schema type.</summary>
    public static MapItem makeSchemaRecord(SchemaType type) {
        var b = new StringMapBuilder(40);
        // Anonymous types have no name, so the name entry is empty for them.
        StructuredQName name = type.isAnonymousType() ? null : type.getStructuredQName();
        b.put(new Twine8("name"), name == null ? EmptySequence.INSTANCE : new QNameValue(name, BuiltInAtomicType.QNAME));
        b.put(new Twine8("is-simple"), BooleanValue.get(type.isSimpleType()));
        // base-type is a function, so the base type's record is built only when it is called, not
        // together with this record.
        b.put(new Twine8("base-type"), supplier(type.getBaseType()));
        if (type is SimpleType st) {
            b.put(new Twine8("variety"), new StringValue(st.isAtomicType() ? "atomic" : st.isListType() ? "list" : "union"));
            if (type is AtomicType at) {
                SchemaType primitive = at;
                // Climbs the base types until the next one is xs:anyAtomicType or not atomic. For
                // example, xs:integer stops at xs:decimal.
                while (primitive.getBaseType() is AtomicType pb && pb != BuiltInAtomicType.ANY_ATOMIC) {
                    primitive = pb;
                }
                b.put(new Twine8("primitive-type"), supplier(primitive));
                b.put(new Twine8("matches"), function(SequenceType.SINGLE_BOOLEAN, (c, args) => BooleanValue.get(at.matches(args[0].head()))));
            }
            // Abstract atomic types get no constructor. List and union types always get one.
            if (!(type is AtomicType a && a.isAbstract())) {
                b.put(new Twine8("constructor"), function(SequenceType.ATOMIC_SEQUENCE, (c, args) => {
                    var v = (AtomicValue)args[0].head();
                    var rules = c.getConfiguration().getConversionRules();
                    // Atomic targets convert the value. List and union types parse its string
                    // value, so the result may hold several items.
                    return type is AtomicType t ? Converter.convert(v, t, rules) : st.getTypedValue(v.getUnicodeStringValue(), null, rules);
                }));
            }
        } else {
            var ct = (ComplexType)type;
            b.put(new Twine8("variety"), new StringValue(ct.isSimpleContent() ? "simple" : ct.isEmptyContent() ? "empty" : ct.isMixedContent() ? "mixed" : "element-only"));
            if (ct.isSimpleContent()) {
                b.put(new Twine8("simple-content-type"), supplier(ct.getSimpleContentType()));
            }
        }
        return b.getCompletedMap();
    }

    /// <summary>A function of no arguments returning the record of a type, or empty for a null type.</summary>
    private static FunctionItem supplier(SchemaType type) =>
        new CallableFunction((c, args) => type == null ? EmptySequence.INSTANCE : makeSchemaRecord(type),
            new SpecificFunctionType(Array.Empty<SequenceType>(), type == null ? SequenceType.optional(MapType.ANY_MAP_TYPE) : SequenceType.one(MapType.ANY_MAP_TYPE)));

    /// <summary>
    /// Every function built here takes exactly one atomic argument.
    /// </summary>
    private static FunctionItem function(SequenceType result, CallableDelegate.Lambda body) =>
        new CallableFunction(body, new SpecificFunctionType(new[]{SequenceType.SINGLE_ATOMIC}, result));
}
