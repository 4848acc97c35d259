namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A reference within xsl:catch to one of the variables describing the error caught
    /// ($err:code, $err:description, $err:value, $err:module, $err:line-number, $err:column-number):
    /// its value is read from the error the enclosing try/catch has made current.
    /// </summary>
    public class CatchErrorVariable : Expression
    {
        private readonly string part;

        public CatchErrorVariable(string part)
        {
            this.part = part;
        }

        public override ItemType getItemType() => part switch
        {
            "code" => BuiltInAtomicType.QNAME,
            "description" or "module" => BuiltInAtomicType.STRING,
            "line-number" or "column-number" => BuiltInAtomicType.INTEGER,
            _ => AnyItemType.getInstance()
        };

        protected internal override int computeCardinality() => part switch
        {
            "code" => StaticProperty.EXACTLY_ONE,
            "value" or "additional" => StaticProperty.ALLOWS_ZERO_OR_MORE,
            _ => StaticProperty.ALLOWS_ZERO_OR_ONE
        };

        /// <summary>
        /// The value comes from the current exception in the dynamic context, so this expression
        /// must not be treated as context-free or evaluated ahead of the catch.
        /// </summary>
        public override int getIntrinsicDependencies() => StaticProperty.DEPENDS_ON_XSLT_CONTEXT;

        public override SequenceIterator iterate(XPathContext context)
        {
            XPathException err = context.getCurrentException();
            // With no current exception, every part is the empty sequence rather than an error.
            if (err == null)
            {
                return EmptyIterator.INSTANCE;
            }
            s9api.Location loc = err.getLocator();
            switch (part)
            {
                case "code":
                    // An exception that carries no code is reported as err:FOER0000, so a caught
                    // error always has a code to show.
                    StructuredQName code = err.getErrorCodeQName() ?? new StructuredQName("err", NamespaceUri.of("http://www.w3.org/2005/xqt-errors"), "FOER0000");
                    return SingletonIterator.makeIterator(new QNameValue(code, BuiltInAtomicType.QNAME));
                case "description":
                    return SingletonIterator.makeIterator(new StringValue(err.Message));
                case "value":
                    return err.getErrorObject()?.iterate() ?? EmptyIterator.INSTANCE;
                case "module":
                    return loc?.getSystemId() == null ? EmptyIterator.INSTANCE : SingletonIterator.makeIterator(new StringValue(loc.getSystemId()));
                case "line-number":
                case "column-number":
                    // A missing locator or a negative number means the position is unknown, and
                    // gives the empty sequence rather than -1.
                    int n = loc == null ? -1 : part == "line-number" ? loc.getLineNumber() : loc.getColumnNumber();
                    return n < 0 ? EmptyIterator.INSTANCE : SingletonIterator.makeIterator(Int64Value.makeIntegerValue(n));
                default:
                    return EmptyIterator.INSTANCE;
            }
        }

        public override Expression copy(RebindingMap rebindings)
        {
            CatchErrorVariable c = new CatchErrorVariable(part);
            // The copy keeps the location so errors in it point at the original reference.
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }
    }
}
