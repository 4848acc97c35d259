namespace Saxon.Hej.trans
{
    using Saxon.Hej.om;

    /// <summary>
    /// The name of a component: its kind (the fingerprint of the declaring XSLT element, such as
    /// xsl:variable or xsl:key) and its expanded name. Functions are further identified by arity (<see cref="F"/>).
    /// </summary>
    public class SymbolicName
    {
        private readonly int kind;
        private readonly StructuredQName name;

        public SymbolicName(int kind, StructuredQName name)
        {
            this.kind = kind;
            this.name = name;
        }

        public int getComponentKind() => kind;

        public StructuredQName getComponentName() => name;

        public override bool Equals(object obj) =>
            obj is SymbolicName s && s.GetType() == GetType() && s.kind == kind && s.name.Equals(name);

        public override int GetHashCode() => kind ^ name.GetHashCode();

        public override string ToString() => name.getEQName();

        /// <summary>The symbolic name of a function: its name and arity.</summary>
        public class F : SymbolicName
        {
            private readonly int arity;

            public F(StructuredQName name, int arity)
                : base(StandardNames.getFingerprint(NamespaceUri.XSLT, "function"), name)
            {
                this.arity = arity;
            }

            public int getArity() => arity;

            public override bool Equals(object obj) => base.Equals(obj) && ((F)obj).arity == arity;

            public override int GetHashCode() => base.GetHashCode() ^ (arity << 16);

            /// <summary>The name followed by #arity, e.g. Q{uri}f#2.</summary>
            public override string ToString() => base.ToString() + "#" + arity;
        }
    }
}
