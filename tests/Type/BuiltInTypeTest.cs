using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Xunit;

namespace Saxon.Tests.Type
{
    public class BuiltInTypeTest
    {
        [Fact]
        public void SchemaTypeNamesResolveThroughTheNamePoolToTheBuiltInTypes()
        {
            NamePool pool = new NamePool();
            // Allocating a name in the schema namespace returns the fixed standard fingerprint.
            int fp = pool.allocateFingerprint(NamespaceUri.SCHEMA, "unsignedByte");
            Assert.Equal(StandardNames.XS_UNSIGNED_BYTE, fp);
            Assert.Equal("xs:unsignedByte", pool.getDisplayName(fp));
            Assert.Same(BuiltInAtomicType.UNSIGNED_BYTE, BuiltInType.getSchemaType(fp));
            Assert.Same(BuiltInAtomicType.INTEGER, ((BuiltInAtomicType)BuiltInType.getSchemaType(fp)).getPrimitiveItemType());
            // A subtype's alpha code begins with its primitive type's code.
            Assert.StartsWith(BuiltInAtomicType.INTEGER.getBasicAlphaCode(), BuiltInAtomicType.UNSIGNED_BYTE.getBasicAlphaCode());

            SimpleType tokens = (SimpleType)BuiltInType.getSchemaTypeByLocalName("NMTOKENS");
            // Whitespace, including leading and trailing runs, separates the tokens: " a  b:c "
            // gives two.
            Assert.Equal(2, tokens.getTypedValue(StringView.of(" a  b:c "), null, ConversionRules.DEFAULT).getLength());
            // A whitespace-only value is reported as invalid (non-null result).
            Assert.NotNull(tokens.validateContent(StringView.of("  "), null, ConversionRules.DEFAULT));
            // Derivation of ID from xs:token with DERIVATION_RESTRICTION throws. Derivation from
            // xs:anyType with 0 returns without throwing.
            Assert.Throws<SchemaException>(() => BuiltInAtomicType.ID.checkTypeDerivationIsOK(BuiltInAtomicType.TOKEN, SchemaType.DERIVATION_RESTRICTION));
            BuiltInAtomicType.ID.checkTypeDerivationIsOK(AnyType.INSTANCE, 0);
        }
    }
}
