namespace Saxon.Hej.@event
{
    using System.Globalization;
    using System.Security.Cryptography;
    using System.Text;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.type;

    /// <summary>
    /// A filter that computes a checksum and a digest of the elements, attributes and non-whitespace
    /// text passing through it. When reading, it can check the value of a Σ processing instruction
    /// (as written at the end of a document by a writer using the same filter) against the
    /// checksum of what came before it.
    /// </summary>
    public class CheckSumFilter : ProxyReceiver
    {
        /// <summary>The target of the processing instruction holding the checksum.</summary>
        public const string SIGMA = "\u03A3";

        private int checksum;
        private readonly IncrementalHash digest = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        private bool checkExistingChecksum, checksumFound, checksumCorrect;

        public CheckSumFilter(Receiver next) : base(next) { }

        /// <summary>Ask that a Σ processing instruction in the input be checked against the checksum.</summary>
        public void setCheckExistingChecksum(bool check) => checkExistingChecksum = check;

        private void add(string s)
        {
            foreach (char c in s)
            {
                checksum = (checksum << 5 | (int)((uint)checksum >> 27)) ^ c;
            }
            checksum = checksum * 31 + 1;
            digest.AppendData(Encoding.UTF8.GetBytes(s + "\u0000"));
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            add("<" + elemName.getStructuredQName().getEQName());
            foreach (AttributeInfo att in attributes)
            {
                add(att.getNodeName().getStructuredQName().getEQName() + "=" + att.getValue());
            }
            base.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void endElement()
        {
            add(">");
            base.endElement();
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            if (!value.Whitespace.isAllWhite(chars))
            {
                add(chars.ToString());
            }
            base.characters(chars, locationId, properties);
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
            if (target == SIGMA)
            {
                checksumFound = true;
                checksumCorrect = uint.TryParse(data.ToString().Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint found)
                                  && (int)found == checksum;
            }
            else if (!target.StartsWith(SIGMA))
            {
                add("?" + target + " " + data);
            }
            base.processingInstruction(target, data, locationId, properties);
        }

        /// <summary>The checksum of the content seen so far.</summary>
        public int getChecksum() => checksum;

        /// <summary>The SHA-256 digest of the content seen so far, in hexadecimal.</summary>
        public string getDigest() => System.Convert.ToHexString(digest.GetCurrentHash());

        /// <summary>True if a Σ processing instruction was found.</summary>
        public bool isChecksumFound() => checksumFound;

        /// <summary>True if a Σ processing instruction was found and matched the checksum of the content before it.</summary>
        public bool isChecksumCorrect() => checksumCorrect;
    }
}
