namespace Saxon.Hej.type
{
    using System.Collections.Generic;
    using Saxon.Hej.om;

    /// <summary>The registry of the built-in schema types (atomic, list, anySimpleType, anyType, untyped), by fingerprint and by local name.</summary>
    public static class BuiltInType
    {
        /// <summary>
        /// Both maps are filled only by the static constructor and are only read after that.
        /// </summary>
        private static readonly Dictionary<int, SchemaType> byFingerprint = new Dictionary<int, SchemaType>();
        private static readonly Dictionary<string, SchemaType> byLocalName = new Dictionary<string, SchemaType>();

        static BuiltInType()
        {
            foreach (int fp in new[] {
                StandardNames.XS_ANY_ATOMIC_TYPE, StandardNames.XS_STRING, StandardNames.XS_BOOLEAN, StandardNames.XS_DURATION,
                StandardNames.XS_DATE_TIME, StandardNames.XS_DATE, StandardNames.XS_TIME, StandardNames.XS_G_YEAR_MONTH,
                StandardNames.XS_G_MONTH, StandardNames.XS_G_MONTH_DAY, StandardNames.XS_G_YEAR, StandardNames.XS_G_DAY,
                StandardNames.XS_HEX_BINARY, StandardNames.XS_BASE64_BINARY, StandardNames.XS_ANY_URI, StandardNames.XS_QNAME,
                StandardNames.XS_NOTATION_TYPE, StandardNames.XS_UNTYPED_ATOMIC, StandardNames.XS_DECIMAL, StandardNames.XS_FLOAT,
                StandardNames.XS_DOUBLE, StandardNames.XS_INTEGER, StandardNames.XS_NON_POSITIVE_INTEGER,
                StandardNames.XS_NEGATIVE_INTEGER, StandardNames.XS_LONG, StandardNames.XS_INT, StandardNames.XS_SHORT,
                StandardNames.XS_BYTE, StandardNames.XS_NON_NEGATIVE_INTEGER, StandardNames.XS_POSITIVE_INTEGER,
                StandardNames.XS_UNSIGNED_LONG, StandardNames.XS_UNSIGNED_INT, StandardNames.XS_UNSIGNED_SHORT,
                StandardNames.XS_UNSIGNED_BYTE, StandardNames.XS_YEAR_MONTH_DURATION, StandardNames.XS_DAY_TIME_DURATION,
                StandardNames.XS_NORMALIZED_STRING, StandardNames.XS_TOKEN, StandardNames.XS_LANGUAGE, StandardNames.XS_NAME,
                StandardNames.XS_NMTOKEN, StandardNames.XS_NCNAME, StandardNames.XS_ID, StandardNames.XS_IDREF,
                StandardNames.XS_ENTITY, StandardNames.XS_DATE_TIME_STAMP })
            {
                register(BuiltInAtomicType.getSchemaType(fp));
            }
            // These are the non-atomic built-in types. ANY_URIS is left out because it has no
            // name.
            register(AnySimpleType.INSTANCE);
            register(AnyType.INSTANCE);
            register(Untyped.INSTANCE);
            register(BuiltInListType.NMTOKENS);
            register(BuiltInListType.IDREFS);
            register(BuiltInListType.ENTITIES);
        }

        private static void register(SchemaType type)
        {
            // The indexer overwrites an existing entry, so if two types share a key the one
            // registered last wins.
            byFingerprint[type.getFingerprint()] = type;
            // getName must not return null here, because a Dictionary key cannot be null.
            byLocalName[type.getName()] = type;
        }

        /// <summary>The built-in type with a given fingerprint, or null if there is none.</summary>
        public static SchemaType getSchemaType(int fingerprint)
        {
            return byFingerprint.TryGetValue(fingerprint, out SchemaType t) ? t : null;
        }

        /// <summary>The built-in type with a given local name in the XML Schema namespace, or null.</summary>
        public static SchemaType getSchemaTypeByLocalName(string name)
        {
            // A null name throws, since Dictionary rejects a null key.
            return byLocalName.TryGetValue(name, out SchemaType t) ? t : null;
        }

        /// <summary>Check that a built-in type derives from a given type without using a blocked derivation method; a SchemaException if not.</summary>
        internal static void checkDerivation(SchemaType derived, SchemaType baseType, int block)
        {
            // Walks the base-type chain until getBaseType returns null. Identity is tested before
            // the block, so a type always derives from itself. Example: NMTOKENS against
            // AnySimpleType with block DERIVATION_LIST fails at NMTOKENS, because its own method
            // is list.
            for (SchemaType t = derived; t != null; t = t.getBaseType())
            {
                if (t == baseType)
                {
                    return;
                }
                if ((t.getDerivationMethod() & block) != 0)
                {
                    throw new SchemaException("Derivation of " + derived.getDescription() + " from " + baseType.getDescription() + " is blocked");
                }
            }
            // The chain ended without reaching baseType.
            throw new SchemaException("Type " + derived.getDescription() + " is not validly derived from type " + baseType.getDescription());
        }
    }
}
