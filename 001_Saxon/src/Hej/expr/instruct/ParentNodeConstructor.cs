namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.lib;
    using Saxon.Hej.type;

    /// <summary>The base of the instructions that construct a document or element node from the result of a content expression.</summary>
    public abstract class ParentNodeConstructor : Instruction
    {
        protected Operand contentOp;
        private int validation = Validation.STRIP;
        private SchemaType schemaType;
        private string baseURI;

        protected ParentNodeConstructor(Expression content)
        {
            contentOp = new Operand(this, content, OperandRole.SAME_FOCUS_ACTION);
        }

        public Expression getContentExpression() => contentOp.getChildExpression();

        public override IEnumerable<Operand> operands() => operandList(contentOp);

        public override bool mayCreateNewNodes() => true;

        protected internal override int computeCardinality() => StaticProperty.EXACTLY_ONE;

        public override int getImplementationMethod() => EVALUATE_METHOD | PROCESS_METHOD;

        /// <summary>The node constructed, as the root of a new tree built by the controller's builder.</summary>
        public override om.Item evaluateItem(XPathContext context)
        {
            @event.Builder builder = context.getController().makeBuilder();
            @event.ComplexContentOutputter output = new @event.ComplexContentOutputter(builder);
            output.open();
            XPathContextMinor c2 = context.newMinorContext();
            c2.setTemporaryOutputState(om.StandardNames.XSL_VARIABLE);
            process(output, c2);
            output.close();
            return builder.getCurrentRoot();
        }

        /// <summary>The validation mode (Validation.STRIP, PRESERVE, STRICT, LAX), and the type to validate against, if any.</summary>
        public void setValidationAction(int action, SchemaType type)
        {
            validation = action;
            schemaType = type;
        }

        public int getValidationAction() => validation;

        public SchemaType getSchemaType() => schemaType;

        /// <summary>The options for validating the node constructed: the validation mode and the type, if any.</summary>
        public ParseOptions getValidationOptions()
        {
            ParseOptions options = new ParseOptions().withSchemaValidationMode(validation);
            return schemaType == null ? options : options.withTopLevelType(schemaType);
        }

        /// <summary>
        /// The output, behind a validator of the element named (of a document if element is null), when the validation
        /// is strict, lax or by type, against the schema imported by the instruction; when it is strip (and the output
        /// uses type annotations), through an outputter that copies the nodes appended without their type annotations.
        /// </summary>
        public static @event.Outputter validating(@event.Outputter output, Expression instr, int validation, SchemaType type, om.StructuredQName element, string systemId)
        {
            if (validation == Validation.STRIP && output.usesTypeAnnotations())
            {
                return output is @event.ComplexContentOutputter c && c.isUntypingCopies() ? output : new @event.ComplexContentOutputter(output).untypeCopies();
            }
            if (validation != Validation.STRICT && validation != Validation.LAX && validation != Validation.BY_TYPE)
            {
                return output;
            }
            Schema schema = instr.getRetainedStaticContext().getImportedSchema();
            ParseOptions options = new ParseOptions().withSchemaValidationMode(validation).withTopLevelType(type);
            return new @event.ComplexContentOutputter(element == null ? schema.getDocumentValidator(output, systemId, options, instr.getLocation())
                : schema.getElementValidator(output, options.withTopLevelElement(element), instr.getLocation()));
        }

        /// <summary>True if the type annotations of copied nodes are kept (validation="preserve").</summary>
        public bool isPreservingTypes() => validation == Validation.PRESERVE;

        public void setBaseURI(string uri)
        {
            baseURI = uri;
        }

        /// <summary>The static base URI of the instruction, which becomes the base URI of the node constructed.</summary>
        public string getStaticBaseURIString() => baseURI ?? getRetainedStaticContext()?.getStaticBaseUriString();

        /// <summary>The type annotation of the node built: untyped unless types are preserved.</summary>
        protected SchemaType getTypeAnnotation() => schemaType ?? (validation == Validation.PRESERVE ? AnyType.INSTANCE : (SchemaType)Untyped.getInstance());

        protected void copyPropertiesTo(ParentNodeConstructor copy)
        {
            copy.validation = validation;
            copy.schemaType = schemaType;
            copy.baseURI = baseURI;
            ExpressionTool.copyLocationInfo(this, copy);
        }
    }
}
