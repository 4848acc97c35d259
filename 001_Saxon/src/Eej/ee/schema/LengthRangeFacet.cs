using Saxon.Ejava.lang;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema;

/**
 * Length Facet
 */
public abstract class LengthRangeFacet : Facet
{

    /**
     * The length required
     */
    internal int requiredLength;

    /**
     * Check whether a given value conforms to this constraint
     *
     * @param actualLength the length of the value being tested
     * @return true if the value matches the constraint, false if it doesn't
     */
    public override abstract bool testLength(int actualLength);

    public override UnicodeString getValue()
    {
        // Gives the lexical form of the length, for example "5".
        return BMPString.of("" + requiredLength);
    }

    /**
     * Get the value of the facet as a long (for loosely-typed languages)
     */
    public override long toLong()
    {
        return requiredLength;
    }

    /**
     * Set the value of this Length Facet in numeric format
     *
     * @param value the value required
     * @throws SchemaException if the value is less than zero.
     */
    public void setNumericValue(int value)
    {
        // Negative lengths are rejected with an argument error here. setValue reports a
        // SchemaException for the same case.
        if (value < 0)
        {
            throw new IllegalArgumentException("length facet < 0");
        }
        requiredLength = value;
    }

    /**
     * Set the value of the Length Facet from the lexical form
     *
     * @param value the lexical form of the length. This must be an integer greater than or
     *              equal to zero.
     * @throws SchemaException if the value is less than zero or is not an integer.
     */
    public void setValue(string? value)
    {
        try
        {
            // Parsing errors and negative values both become SchemaExceptions that quote the
            // offending text.
            requiredLength = Saxon.Impl.Helpers.Utils.ParseInt(value);
        }
        catch (NumberFormatException)
        {
            throw new SchemaException("Value of " + getName() + " facet " + Err.wrap(value, Err.VALUE) + " is not an integer");
        }
        if (requiredLength < 0)
        {
            throw new SchemaException("Value of " + getName() + " facet " + Err.wrap(value, Err.VALUE) + " must be a positive integer");
        }
    }

    public override bool testAtomicValue(AtomicValue value)
    {
        if (value is StringValue stringValue)
        {
            // Strings are measured in characters and binary values in octets. QNames always pass,
            // so length facets place no limit on them.
            return testLength(stringValue.length32());
        }
        if (value is HexBinaryValue binVal)
        {
            return testLength(binVal.getLengthInOctets());
        }
        if (value is Base64BinaryValue base64BinaryValue1)
        {
            return testLength(base64BinaryValue1.getLengthInOctets());
        }
        if (value is QualifiedNameValue)
        {
            return true;
        }
        // Any other value type is treated as an internal error, not a schema error.
        throw new AssertionError("Length facet found on unexpected type");
    }

    public override FunctionItem getFacetAsFunctionItem() {
        return SchemaStructure.accessorFunction(arg => {
            var function = arg.head().getStringValue();
            switch (function) {
                case "class":
                    return new StringValue(getName());
                case "implementation":
                    return new ObjectValue<LengthRangeFacet>(this);
                case "value":
                    // The value is exposed as xs:nonNegativeInteger, which matches the
                    // non-negative rule enforced by the setters.
                    return new Int64Value(requiredLength, BuiltInAtomicType.NON_NEGATIVE_INTEGER, false);
                case "fixed":
                    return BooleanValue.get(isFixed());
                default:
                    return EmptySequence.INSTANCE;
            }
        });
    }

}
