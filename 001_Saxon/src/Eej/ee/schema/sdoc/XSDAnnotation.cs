using Saxon.Eej.config;
using Saxon.Ejava.lang;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;



namespace Saxon.Eej.ee.schema.sdoc
{
    /// <summary>
    /// XSD 1.1 annotation element appearing in the schema document, still in source form.
    /// </summary>

    public class XSDAnnotation : SchemaElement
    {

        /// <summary>
        /// An annotation accepts only an id attribute.
        /// </summary>
        public XSDAnnotation()
        {
        }

        /// <summary>
        /// Register any attributes specific to this instruction
        /// </summary>

        protected internal override void prepareAttributes()
        {
            AttributeMap atts = attributes();
            string[] permittedAtts = { "id" };
            allowAttributes(atts, permittedAtts);
            processId();
        }

        public override void validate(SchemaCompiler compiler)
        {
            // Any number of appinfo and documentation children is allowed, in any order. Every
            // other child element is illegal.
            foreach (NodeInfo child in children())
            {
                switch (child.getFingerprint())
                {
                    case StandardNames.XSD_APP_INFO:
                    case StandardNames.XSD_DOCUMENTATION:
                        break;
                    default:
                        illegalElement(child);
                        break;
                }
            }
        }

    }

}
