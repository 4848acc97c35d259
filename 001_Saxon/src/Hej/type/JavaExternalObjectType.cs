namespace Saxon.Hej.type
{
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>The type of external objects wrapping instances of a given platform class.</summary>
    public class JavaExternalObjectType : ExternalObjectType
    {
        private readonly System.Type type;

        private JavaExternalObjectType(System.Type type)
        {
            this.type = type;
        }

        /// <summary>The type of external objects whose wrapped object is an instance of the given class.</summary>
        public static JavaExternalObjectType of(System.Type type) => new JavaExternalObjectType(type);

        /// <summary>The QName naming a platform class as a type: the class name in the java-type namespace.</summary>
        public static StructuredQName classNameToQName(string className) => new StructuredQName("jt", NamespaceUri.JAVA_TYPE, className);

        public override bool matches(Item item) => item is AnyExternalObject e && type.IsInstanceOfType(e.getWrappedObject());

        public override ItemType getPrimitiveItemType() => this;

        public override int getPrimitiveType() => -1;

        public override PlainType getAtomizedItemType() => BuiltInAtomicType.STRING;

        public override double getDefaultPriority() => 0.5;

        public override string getBasicAlphaCode() => "X";

        public override string toExportString() => classNameToQName(type.Name).getEQName();

        public override bool Equals(object other) => other is JavaExternalObjectType t && t.type == type;

        public override int GetHashCode() => type.GetHashCode();

        public override string ToString() => toExportString();
    }
}
