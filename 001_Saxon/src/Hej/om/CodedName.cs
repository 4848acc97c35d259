namespace Saxon.Hej.om
{
    /// <summary>
    /// A node name known by its fingerprint in a NamePool, plus a prefix. The URI and local part
    /// are read from the pool.
    /// </summary>
    public class CodedName : AbstractNodeName
    {
        private readonly int fingerprint;
        private readonly string prefix;
        private readonly NamePool pool;

        /// <param name="nameCode">the fingerprint; bits above <see cref="NamePool.FP_MASK"/> are ignored</param>
        public CodedName(int nameCode, string prefix, NamePool pool)
        {
            this.fingerprint = nameCode & NamePool.FP_MASK;
            this.prefix = prefix ?? "";
            this.pool = pool;
        }

        public override string getPrefix()
        {
            return prefix;
        }

        public override NamespaceUri getNamespaceUri()
        {
            return pool.getURI(fingerprint);
        }

        public override string getLocalPart()
        {
            return pool.getLocalName(fingerprint);
        }

        public override bool hasFingerprint()
        {
            return true;
        }

        public override int getFingerprint()
        {
            return fingerprint;
        }

        public override int obtainFingerprint(NamePool namePool)
        {
            return fingerprint;
        }
    }
}
