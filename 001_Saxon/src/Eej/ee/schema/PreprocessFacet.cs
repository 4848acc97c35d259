/*
 * Turns a lexical value into another string instead of testing it. preprocess evaluates the
 * action's XPath condition with the input bound as a string to the action's value variable, and
 * returns the string value of the single result. postprocess does the same with the reverse
 * action, or returns the input unchanged when there is none. XPath errors in either method are
 * rethrown as ValidationException. The facet is not constraining, accepts every atomic value and
 * checks nothing on restriction, so it never rejects a value itself. serializeFacet and
 * getFacetAsFunctionItem expose its assertions to schema output and to property lookup.
 */
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.lib;
using Saxon.Hej.value;
using Saxon.Hej.str;
using Saxon.Hej.sxpath;
using Saxon.Hej.om;
using Saxon.Hej.functions;
using Saxon.Hej.expr;
using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.schema
{
    public class PreprocessFacet : Facet
    {
        /// <summary>
        /// Must be set before preprocess or serializeFacet is called, since both use it directly.
        /// </summary>
        internal Assertion action;
        /// <summary>
        /// Optional: when null, postprocess returns its input as is and serializeFacet writes
        /// nothing for it.
        /// </summary>
        internal Assertion reverseAction;

        /// <summary>
        /// Leaves both assertions null, so setAction must be called before the facet is used.
        /// </summary>
        public PreprocessFacet() { }

        public PreprocessFacet(Assertion action, Assertion reverseAction)
        {
            this.action = action;
            this.reverseAction = reverseAction;
        }

        public override bool isConstraining()
        {
            return false;
        }

        public override string getName()
        {
            return "preprocess";
        }

        public override UnicodeString getValue()
        {
            // There is no single lexical facet value; the behaviour is held in the assertions.
            return null;
        }

        public Assertion getAction()
        {
            return action;
        }

        public Assertion getReverseAction()
        {
            return reverseAction;
        }

        public void setAction(Assertion action)
        {
            this.action = action;
        }

        public void setReverseAction(Assertion action)
        {
            this.reverseAction = action;
        }

        public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler)
        {
        }

        public UnicodeString preprocess(UnicodeString input)
        {
            XPathExpression exp = action.getCondition();
            try
            {
                var context = exp.createDynamicContext();
                // With no value variable declared, the input is not bound, so the result comes
                // from the expression alone.
                if (action.getValueVariable() != null)
                {
                    context.setVariable(action.getValueVariable(), new StringValue(input));
                }
                return exp.evaluateSingle(context).getUnicodeStringValue();
            }
            catch (XPathException err)
            {
                throw new ValidationException(err);
            }
        }

        public UnicodeString postprocess(UnicodeString input)
        {
            if (reverseAction == null)
            {
                return input;
            }
            XPathExpression exp = reverseAction.getCondition();
            try
            {
                var context = exp.createDynamicContext();
                if (reverseAction.getValueVariable() != null)
                {
                    context.setVariable(reverseAction.getValueVariable(), new StringValue(input));
                }
                return exp.evaluateSingle(context).getUnicodeStringValue();
            }
            catch (XPathException err)
            {
                throw new ValidationException(err);
            }
        }

        /// <summary>
        /// Always true, because this facet changes values rather than rejecting them.
        /// </summary>
        public override bool testAtomicValue(AtomicValue value)
        {
            return true;
        }

        public override void serializeFacet(SchemaModelSerializer serializer)
        {
            serializer.startElement(getName());
            if (isFixed())
            {
                serializer.emitAttribute("fixed", "true");
            }
            action.serialize(serializer);
            if (reverseAction != null)
            {
                reverseAction.serialize(serializer);
            }
            serializer.endElement();
        }

        public override FunctionItem getFacetAsFunctionItem()
        {
            // Captured so the lambda can hand back this facet itself under the "implementation"
            // key.
            PreprocessFacet thisFacet = this;
            FunctionItem implementation = SchemaStructure.accessorFunction(
                new SimpleUnaryFunction.Lambda(arg => {
                    string propName = arg.head().getStringValue();
                    switch (propName)
                    {
                        case "class":
                            return new StringValue(getName());
                        case "implementation":
                            return new ObjectValue<PreprocessFacet>(thisFacet);
                        case "action":
                            return action.getComponentAsFunction();
                        case "reverse action":
                            return reverseAction.getComponentAsFunction();
                        case "fixed":
                            return BooleanValue.get(isFixed());
                        default:
                            return EmptySequence.INSTANCE;
                    }
                }));
            return implementation;
        }
    }
}
