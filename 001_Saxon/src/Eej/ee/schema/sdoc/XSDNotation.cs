/*
 * Builds a Notation component from an xs:notation element, reading its name and its public and
 * system identifiers and reporting any that are missing or invalid.
 */
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
    public class XSDNotation : AnnotationParent
    {
        private Notation notation;

        public XSDNotation() {}



        protected internal override void prepareAttributes()
        {
            notation = new Notation(getConfiguration(), this);

            AttributeMap atts = attributes();
            string[] permitted = { "id", "name", "public", "system"};
            allowAttributes(atts, permitted);
            processId();

            string nameatt = atts.getValue(NamespaceUri.NULL, "name");
            if (nameatt == null) {
                missingAttribute("name");
                // A missing name is replaced by one built from this object's hash code, such as
                // unnamed-notation-42, so the notation still has a name after the error.
                nameatt = "unnamed-notation-" + GetHashCode();
            }

            StructuredQName qName;
            try {
                qName = getComponentName(nameatt, 1);
            } catch (SchemaException err) {
                error(err.Message);
                qName = StandardNames.SQ_XS_INVALID_NAME;
            }
            notation.setNotationName(qName);

            string publicid = atts.getValue(NamespaceUri.NULL, "public");
            if (publicid != null) {
                notation.setNotationPublicId(publicid);
            }

            string systemid = atts.getValue(NamespaceUri.NULL, "system");
            if (systemid != null) {
                notation.setNotationSystemId(systemid);
            }

            // At least one identifier is required, and both may be given.
            if (publicid == null && systemid == null) {
                error("A notation must have either a public identifier or a system identifier");
            }
        }

        public Notation getNotation()
        {
            return notation;
        }

    }
}
