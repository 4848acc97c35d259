using System;
using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Xunit;

namespace Saxon.Tests.Type
{
    public class MinimalSchemaTest
    {
        [Fact]
        public void HoldsOnlyTheBuiltInTypesAndValidatesNothing()
        {
            Configuration config = new Configuration();
            Saxon.Hej.type.Schema schema = config.emptySchema();
            Assert.Same(BuiltInAtomicType.INTEGER, schema.getSchemaType(new StructuredQName("xs", NamespaceUri.SCHEMA, "integer")));
            StructuredQName a = new StructuredQName("", NamespaceUri.NULL, "a");
            // Only built-in types are known; any other name gives null.
            Assert.Null(schema.getSchemaType(a));
            // Lax validation of an undeclared attribute yields xs:untypedAtomic, while strict
            // validation throws.
            Assert.Same(BuiltInAtomicType.UNTYPED_ATOMIC, schema.validateAttribute(a, StringView.of("x"), Validation.LAX));
            Assert.Throws<ValidationException>(() => schema.validateAttribute(a, StringView.of("x"), Validation.STRICT));
            // This schema provides no document validator.
            Assert.ThrowsAny<Exception>(() => schema.getDocumentValidator(new Saxon.Hej.@event.Sink(config.makePipelineConfiguration()), null, config.getParseOptions(), null));
        }
    }
}
