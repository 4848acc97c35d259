using System;
using Saxon.Eej.config;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Ejava.lang;
using Saxon.Hej;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using BuiltInAtomicType = Saxon.Hej.type.BuiltInAtomicType;

namespace Saxon.Eej.ee.schema
{
    /**
    * A facet that imposes a value constraint on atomic values: one of the facets
    * minExclusive, minInclusive, maxExclusive, or maxInclusive
    */
    public abstract class ValueRangeFacet : Facet
    {
        /// <summary>
        /// False while requiredValue still holds the raw lexical string from setValue; true once it
        /// holds a value of the target type.
        /// </summary>
        internal bool isConverted = false;
        internal AtomicValue requiredValue;

        /// <summary>
        /// Receives the result of comparing the tested value with requiredValue (negative, zero or
        /// positive) and says whether that order satisfies this facet.
        /// </summary>
        protected internal abstract bool testComparisonOK(int comparisonResult);

        public override UnicodeString getValue()
        {
            return requiredValue.getUnicodeStringValue();
        }

        /**
         * Set the required value of the facet
         *
         * @param value the required value, which must be in the value space of the base type
         */

        public void setValue(String value)
        {
            // Stored as an untyped string; it becomes a typed value only when convertToTargetType
            // is called.
            requiredValue = StringValue.makeStringValue(value);
        }

        /**
         * Set the required value of the facet, supplied as an atomic value
         *
         * @param value the required value, which must be in the value space of the base type
         */

        public void setRequiredValue(AtomicValue value)
        {
            requiredValue = value;
            // The value is already typed, so convertToTargetType will leave it unchanged.
            isConverted = true;
        }

        /**
         * Set the required value of the facet, supplied as an atomic value
         *
         * @param value the required value, which must be in the value space of the base type
         * @return the modified ValueRangeFacet
         */

        public ValueRangeFacet withRequiredValue(AtomicValue value)
        {
            requiredValue = value;
            isConverted = true;
            return this;
        }

        /**
         * Get the required value as an atomic value
         * @return the required value (or null if not set)
         */

        public AtomicValue getRequiredValue()
        {
            return requiredValue;
        }

        /**
         * Determine whether the facet is consistent with a given base type
         * @param base the base type within which this type is defined
         * @param type the type (simple or complex) in which the facet is used
         * @param compiler the SchemaCompiler
         * @throws net.sf.saxon.type.SchemaException if the restriction is invalid
         */

        public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler)
        {

            if (!@base.isAtomicType())
            {
                throw new SchemaException("The " + getName() + " facet is not available on the non-atomic type " + @base.getDescription());
            }

            int primitive;
            if (@base is UserAtomicType)
            {
                primitive = ((UserAtomicType)@base).getPrimitiveType();
            }
            else if (@base is BuiltInAtomicType)
            {
                primitive = ((BuiltInAtomicType)@base).getPrimitiveType();
            }
            else if (@base is SimpleTypeDefinition)
            {
                // the schema type may be incomplete
                if (@base.getValidationStatus() == SchemaValidationStatus.INVALID ||
                        ((SimpleTypeDefinition)@base).getFixupStatus() == SchemaValidationStatus.INVALID)
                {
                    // An invalid or not yet fixed-up base type has already been reported
                    // elsewhere, so the check stops quietly instead of adding a second error.
                    return;
                }
                throw new IllegalStateException();
            }
            else
            {
                throw new IllegalStateException("Unknown atomic type representation: " + @base.GetType());
            }

            // Only ordered primitives may carry range facets; a string or boolean base, for
            // example, is rejected here.
            if (!(primitive == StandardNames.XS_INTEGER ||
                    primitive == StandardNames.XS_DOUBLE ||
                    primitive == StandardNames.XS_FLOAT ||
                    primitive == StandardNames.XS_DECIMAL ||
                    primitive == StandardNames.XS_DURATION ||
                    primitive == StandardNames.XS_DATE ||
                    primitive == StandardNames.XS_DATE_TIME ||
                    primitive == StandardNames.XS_TIME ||
                    primitive == StandardNames.XS_G_YEAR ||
                    primitive == StandardNames.XS_G_YEAR_MONTH ||
                    primitive == StandardNames.XS_G_MONTH ||
                    primitive == StandardNames.XS_G_MONTH_DAY ||
                    primitive == StandardNames.XS_G_DAY ||
                    primitive == StandardNames.XS_DAY_TIME_DURATION ||
                    primitive == StandardNames.XS_YEAR_MONTH_DURATION))
            {
                throw new SchemaException("The " + getName() + " facet is not allowed on the unordered type " + @base.getDescription());
            }

            EnterpriseConfiguration config = type.getConfiguration();
            try
            {
                // The declared base type is tried first; if its conversion fails, the built-in
                // base type gets a second chance, and only when both fail is the first exception
                // rethrown.
                convertToTargetType((AtomicType)type.getBaseType(), config);
            }
            catch (SchemaException)
            {
                bool ok;
                try
                {
                    convertToTargetType((AtomicType)type.getBuiltInBaseType(), config);
                    ok = true;
                }
                catch (SchemaException)
                {
                    ok = false;
                }
                if (!ok)
                {
                    // Rethrows the exception from the declared base type, not from the built-in
                    // retry, so the message names the type the schema author wrote.
                    throw;
                }
            }

            if (@base is UserSimpleType simpleType)
            {
                Facet baseFacet = simpleType.getFacet(this.GetType());
                if (baseFacet != null && baseFacet.isFixed() &&
                        !(SimpleTypeComparison.getInstance()
                                .equal(requiredValue, ((ValueRangeFacet)baseFacet).requiredValue)))
                {
                    throw new SchemaException("The " + getName() + " facet is fixed in the base type and cannot be varied");
                }
                ValidationFailure failure = simpleType.checkAgainstFacets(requiredValue, null, simpleType.getExtendedFacetList(), null);
                if (failure != null)
                {
                    // allow a minExclusive that's one less than an inherited S4S minInclusive
                    if (getName().EndsWith("Exclusive") &&
                            baseFacet != null)
                    {
                        ((ValueRangeFacet)baseFacet).convertToTargetType(@base, config);
                        if (SimpleTypeComparison.getInstance().equal(requiredValue, ((ValueRangeFacet)baseFacet).requiredValue))
                        {
                            failure = null;
                        }
                    }
                    if (failure != null)
                    {
                        throw new SchemaException("In a type derived by restriction, the " + getName() + " facet is not a valid value of the base type");
                    }
                }
            }
            else if (@base is BuiltInAtomicType builtInBase &&
                    builtInBase.getBasicAlphaCode().StartsWith("ADI"))
            {
                // A required value that is neither Int64Value nor BigIntegerValue skips the range
                // check and counts as in range.
                bool ok = true;
                if (requiredValue is Int64Value longValue) {
                    ok = IntegerValue.checkRange(longValue.longValue(), (BuiltInAtomicType)@base);
                }
                else if (requiredValue is BigIntegerValue bigValue) {
                    ok = IntegerValue.checkBigRange(bigValue.asBigInteger(), (BuiltInAtomicType)@base);
                }
                if (!ok)
                {
                    throw new SchemaException("The value of the " + getName() + " facet is out of range for the base type");
                }
            }
        }

        /**
         * Check that the value of the facet can be converted to the target type, when the target type
         * is known. This is done when a facet is added to an atomic type. We don't do this at the time
         * the facet value is provided, because when the type is an anonymous type within a union type,
         * we cannot know the target type until the union type is known.
         *
         * @param base the type (of the value of this facet) against which the facet value is to be validated
         * @param config the configuration
         * @throws net.sf.saxon.type.SchemaException if the facet value is not valid for the type
         *                    against which this check is being made
         */

        protected internal void convertToTargetType(SimpleType @base, Configuration config)
        {
            // Conversion happens at most once; after it, later calls do nothing even if a
            // different base type is passed.
            if (!isConverted)
            {
                ConversionResult converted = ((AtomicType)@base).getStringConverter(
                        config.getConversionRules())
                        .convertString(requiredValue.getUnicodeStringValue());
                if (converted is ValidationFailure)
                {
                    String valFacetVal = Err.wrap(requiredValue.getUnicodeStringValue(), Err.VALUE);
                    throw new SchemaException("The value " + valFacetVal + " of the " + getName() + " facet is not valid for the type "
                            + @base.getDescription() + ". " + ((ValidationFailure)converted).getMessage());
                }
                requiredValue = (AtomicValue)converted;
                isConverted = true;
            }
        }

        /**
         * Test whether a given atomic value is approved.
         * @param value an atomic value
         * @return true if it is approved, false if not
         */

        public override bool testAtomicValue(AtomicValue value)
        {
            if (!isConverted)
            {
                // Comparing against an unconverted string would give a wrong ordering, so use
                // before conversion counts as an internal error.
                throw new AssertionError("Value used in facet has not been converted to required type");
            }
            // A missing value or missing bound is never approved.
            if (value == null || requiredValue == null)
            {
                return false;
            }

            int comp = SimpleTypeComparison.getInstance().compareItems(value, requiredValue);
            // Values that cannot be ordered against each other, such as some durations or dates
            // with and without a timezone, fail the facet.
            return comp != SequenceTool.INDETERMINATE_ORDERING && testComparisonOK(comp);
        }

        public override FunctionItem getFacetAsFunctionItem()
        {
            // Captures the facet for the "implementation" entry of the accessor function.
            ValueRangeFacet thisFacet = this;
            return SchemaStructure.accessorFunction(new SimpleUnaryFunction.Lambda((Sequence arg) => {
                string s = arg.head().getStringValue();
                // Unknown property names yield the empty sequence instead of an error.
                switch (s)
                {
                    case "class":
                        return StringValue.bmp(getName());
                    case "implementation":
                        return new ObjectValue<ValueRangeFacet>(thisFacet);
                    case "value":
                        return requiredValue;
                    case "fixed":
                        return BooleanValue.get(isFixed());
                    default:
                        return EmptySequence.INSTANCE;
                }
            }));
        }
    }
}
