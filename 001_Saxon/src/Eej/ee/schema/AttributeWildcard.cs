using System;
using Saxon.Eej.config;
using Saxon.Hej.functions;
using Saxon.Hej.om;

namespace Saxon.Eej.ee.schema
 {

/**
 * Defines the {@link Wildcard} that is the content of the {@link AnyAttributeWildcard} and
 * {@link OpenContent} schema components.
 */

 public class AttributeWildcard: SchemaStructure, UserSchemaComponent
 {
     private Wildcard wildcard;

    /**
     * Create a schema component representing an attribute wildcard
     * @param config the Saxon configuration
     */

    public AttributeWildcard(EnterpriseConfiguration config)
    {
        wildcard = new Wildcard(config);
        setConfiguration(config);
    }

    /**
     * Convert a {@link Wildcard} into an attribute wildcard component
     * @param wc the conventional Wildcard object
     */

    public AttributeWildcard(Wildcard wc)
    {
        wildcard = wc;
        setConfiguration(wc.getConfiguration());
    }

    public void setWildcard(Wildcard wildcard)
    {
        this.wildcard = wildcard;
    }

    /**
     * Get the wildcard, which defines an attribute wildcard
     * @return the wildcard
     */

    public Wildcard getWildcard()
    {
        return wildcard;
    }

    /**
     * Validate this attribute wildcard
     *
     * @param compiler the Schema compiler
     * */

    public override bool validate(SchemaCompiler compiler)
    {
        if (!wildcard.validate(compiler))
        {
            return false;
        }

        // The wildcard is rejected when intersecting or unioning it with other wildcards produced
        // a result that cannot be expressed.
        if (wildcard.isInexpressible())
        {
            compiler.error("The intersection or union of this wildcard with other wildcards is inexpressible", this);
            return false;
        }

        setValidationStatus(Saxon.Hej.type.SchemaValidationStatus.VALIDATED);
        return true;
    }

    /**
     * Create an XML representation of the schema component
     * @param serializer the serializer to use to output the representation
     */

    public void serialize(SchemaModelSerializer serializer)
    {
        // The wildcard itself is emitted elsewhere and referred to here only by its id.
        String wc = serializer.getId(this.wildcard, false);
        serializer.startElement("attributeWildcard");
        serializer.emitAttribute("ref", wc);
        serializer.endElement();
    }

    public override FunctionItem getComponentAsFunction()
    {
        return wildcard.getComponentAsFunction();
    }
}
}
