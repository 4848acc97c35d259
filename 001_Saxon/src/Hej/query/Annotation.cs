namespace Saxon.Hej.query
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>An annotation of a function or variable declaration (%name or %name(literal, ...)): its name and parameters.</summary>
    public class Annotation
    {
        /// <summary>The namespace of the annotations the language defines (public, private, updating, simple).</summary>
        public static readonly NamespaceUri XQUERY = NamespaceUri.of("http://www.w3.org/2012/xquery");
        public static readonly StructuredQName UPDATING = new StructuredQName("", XQUERY, "updating");
        public static readonly StructuredQName SIMPLE = new StructuredQName("", XQUERY, "simple");
        public static readonly StructuredQName PUBLIC = new StructuredQName("", XQUERY, "public");
        public static readonly StructuredQName PRIVATE = new StructuredQName("", XQUERY, "private");

        private readonly StructuredQName qName;
        private readonly List<AtomicValue> parameters = new List<AtomicValue>();

        public Annotation(StructuredQName name)
        {
            qName = name;
        }

        public StructuredQName getAnnotationQName() => qName;

        public void addAnnotationParameter(AtomicValue value)
        {
            parameters.Add(value);
        }

        public IList<AtomicValue> getAnnotationParameters() => parameters;
    }
}
