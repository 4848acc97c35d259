using System.Collections.Generic;
using System.Linq;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// A facet containing a set of string values representing the permissible values of the
    /// atomic type
    /// </summary>
    public class EnumerationFacetSet : Facet
    {
        /// <summary>
        /// The map is keyed by identity comparison of typed values and maps each value to itself,
        /// so lookups return the stored representative.
        /// </summary>
        private readonly CustomMap<AtomicSequence, AtomicSequence> typedValues =
            new CustomMap<AtomicSequence, AtomicSequence>(SimpleTypeIdentityComparison.getInstance());
        /// <summary>
        /// Kept in insertion order; a duplicate typed value is added here twice but takes only one
        /// entry in the map.
        /// </summary>
        private readonly IList<string> stringValues = new List<string>(20);

        public override string getName()
        {
            return "enumeration";
        }

        public IList<string> getStringValues()
        {
            return stringValues;
        }

        /// <summary>
        /// Add a value to the enumeration
        /// </summary>
        /// <param name="val">the value to be added (typically converted to the base type of the type being defined)</param>
        /// <param name="stringValue">the corresponding string representation of the value (i.e. its whitespace-
        /// normalized lexical form in the schema document).</param>
        public void addEnumerationValue(AtomicSequence val, string stringValue)
        {
            typedValues.put(val, val);
            stringValues.Add(stringValue);
        }

        public override UnicodeString getValue()
        {
            // Lists the values joined by ", ", for example "a, b, c"; an empty set gives an empty
            // string.
            var sb = TwineBuilder.make(128);
            var first = true;
            foreach (string s in stringValues)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    sb = sb.append(',').append(' ');
                }
                sb = sb.append(s);
            }
            return sb.toUnicodeString();
        }

        /// <summary>
        /// Enumeration values are validated one by one in EnumerationFacet, so there is nothing
        /// left to check here.
        /// </summary>
        public override void checkFacetRestriction(UserSimpleType type, SimpleType @base,
                                                   SchemaCompiler compiler)
        {
            // no-op; this is checked earlier
        }

        public override bool testAtomicValue(AtomicValue value)
        {
            return typedValues.containsKey(value);
        }

        public override bool testListValue(AtomicSequence value)
        {
            return typedValues.containsKey(value);
        }

        /// <summary>
        /// Get a string value on the enumeration list, equal to the supplied argument. If we
        /// find one, we return it, with a view to sharing objects whenever possible.
        /// </summary>
        /// <param name="value">the string value required</param>
        /// <returns>an equal string from the enumeration, if one exists, or the original
        /// string otherwise</returns>
        public string getSharedInstance(string value)
        {
            // Linear search; returning the stored instance lets equal strings share one object.
            foreach (var s in stringValues)
            {
                if (s.Equals(value))
                {
                    return s;
                }
            }
            return value;
        }

        /// <summary>
        /// Get a value in the enumeration equal to a given value. This returns the representative
        /// of an equivalence class, whose value is equal to the placeholder, with the benefit
        /// that there may be fewer instances.
        /// </summary>
        /// <param name="value">the required value</param>
        /// <returns>a value on the canonical list that is equal to the supplied value</returns>
        public AtomicSequence getSharedInstance(AtomicSequence value)
        {
            // Returns null when the value is not in the enumeration.
            return typedValues.get(value);
        }

        /// <summary>
        /// Serialize the enumeration values
        /// </summary>
        /// <param name="serializer">The serializer</param>
        public override void serializeFacet(SchemaModelSerializer serializer)
        {
            foreach (var v in typedValues.values())
            {
                serializer.startElement("enumeration");
                var ns = false;
                // Namespace declarations are emitted before the value attribute, so prefixes used
                // in QName values are in scope when read back.
                foreach (var val in v)
                {
                    if (val is QualifiedNameValue)
                    {
                        var prefix = ((QualifiedNameValue)val).getPrefix();
                        var uri = ((QualifiedNameValue)val).getNamespaceURI();
                        serializer.declareNamespace(prefix, uri);
                        ns = true;
                    }
                }
                serializer.emitAttribute("value", v.getUnicodeStringValue().ToString());
                if (ns)
                {
                    serializer.emitAttribute("namespaceSensitive", "true");
                }
                serializer.endElement();
            }
        }


        /**
         * Get a FunctionItem which, when called, will return an array representing
         * the facets of the simple type.
         *
         * @return a FunctionItem as described above
         */
        public override FunctionItem getFacetAsFunctionItem() {
            EnumerationFacetSet facet = this;
            return SchemaStructure.accessorFunction(new SimpleUnaryFunction.Lambda(arg =>
            {
                string fname = arg.head().getStringValue();
                switch (fname)
                {
                    case "class":
                        return new StringValue(getName());
                    case "implementation":
                        return new ObjectValue<EnumerationFacetSet>(facet);
                    case "value":
                        var seq = new List<AtomicValue>();
                        foreach (string s in stringValues)
                        {
                            seq.Add(new StringValue(s));
                        }
                        return new AtomicArray(seq);
                    case "typed-value":
                        // Typed values come out in map order, which may differ from the order of
                        // the "value" array.
                        return new SimpleArrayItem(new List<GroundedValue>(typedValues.values()));
                    case "fixed":
                        return EmptySequence.INSTANCE;
                    default:
                        return EmptySequence.INSTANCE;
                }
            }));
        }


    }
}
