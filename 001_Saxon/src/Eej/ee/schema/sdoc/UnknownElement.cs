namespace Saxon.Eej.ee.schema.sdoc {
    using Location = Saxon.Hej.s9api.Location;
    using StringView = Saxon.Hej.str.StringView;
    using Saxon.Hej.expr;
    using Saxon.Hej.@event;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.util;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /**
     * An element in a schema document that is not recognized by the schema processor.
     */

    public class UnknownElement : SchemaElement {
        /// <summary>
        /// Any element the processor does not recognise is kept, but it has no attributes to
        /// prepare and nothing to validate.
        /// </summary>
        public UnknownElement() { }

        protected internal override void prepareAttributes() { }

        public override void validateSubtree(SchemaCompiler compiler) { }

        public override void validate(SchemaCompiler compiler) { }
    }
}
