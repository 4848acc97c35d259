namespace Saxon.Hej.serialize
{
    using System.Text;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;

    /// <summary>A filter applying Unicode normalization (normalization-form) to text and attribute values.</summary>
    public class UnicodeNormalizer : ProxyReceiver
    {
        /// <summary>
        /// Fixed at construction; only the exact names NFC, NFD, NFKC and NFKD are accepted, and
        /// any other value fails with SESU0011.
        /// </summary>
        private readonly NormalizationForm form;

        public UnicodeNormalizer(string form, Receiver next) : base(next)
        {
            switch (form)
            {
                case "NFC":
                    this.form = NormalizationForm.FormC;
                    break;
                case "NFD":
                    this.form = NormalizationForm.FormD;
                    break;
                case "NFKC":
                    this.form = NormalizationForm.FormKC;
                    break;
                case "NFKD":
                    this.form = NormalizationForm.FormKD;
                    break;
                default:
                    throw new XPathException("Unknown normalization form " + form, "SESU0011");
            }
        }

        private UnicodeString normalize(UnicodeString input)
        {
            string s = input.ToString();
            // Text that is already normalized is passed on as the original object, avoiding a
            // copy.
            return s.IsNormalized(form) ? input : StringView.of(s.Normalize(form));
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            // Attribute values are normalized too; an attribute already in normal form is kept as
            // the same object.
            AttributeMap normalized = attributes.apply(att =>
            {
                string v = att.getValue();
                return v.IsNormalized(form) ? att : new AttributeInfo(att.getNodeName(), att.getType(), v.Normalize(form), att.getLocation(), att.getProperties());
            });
            nextReceiver.startElement(elemName, type, normalized, namespaces, location, properties);
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            nextReceiver.characters(normalize(chars), locationId, properties);
        }
    }
}
