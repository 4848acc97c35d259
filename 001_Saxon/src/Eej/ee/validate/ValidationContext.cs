using Saxon.Eej.ee.schema;
using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// The ValidationContext is a set of parameters and methods supplied to
    /// the stream of validators by the outermost validator.
    /// </summary>

    public class ValidationContext : ConversionRules
    {

        private PreparedSchema schema;

        private ValidationParams validationParams;

        private Controller controller;

        private InvalidityHandler invalidityHandler;

        /// <summary>
        /// With the default of int.MaxValue the error limit is never reached in practice, so every
        /// error is reported.
        /// </summary>
        private int errorLimit = int.MaxValue;

        private SchemaType xsiType = null;
        private AttributeInheritor attributeInheritor = null;
        private ConstraintChecker constraintChecker = null;

        private string errorCode = null;
        private int errorCount = 0;
        private Location initiatingLocation = null;
        private ValidationFailure firstFailure = null;
        private AssertionTreeBuilder assertionTreeBuilder = null;

        /// <summary>
        /// Create a ValidationContext, copying the conversion rules supplied
        /// </summary>
        /// <param name="rules">the rules from the configuration</param>

        public ValidationContext(ConversionRules rules)
        {
            // The conversion rules are copied into this object, so later changes to the
            // configuration's rules do not affect this context.
            rules.copyTo(this);
            
        }

        /// <summary>
        /// Set the schema to be used for validation
        /// </summary>
        /// <param name="ps">the schema to be used for validation</param>

        public void setSchema(PreparedSchema ps)
        {
            schema = ps;
        }

        /// <summary>
        /// Get the schema to be used for validation
        /// </summary>
        /// <returns>the schema to be used</returns>

        public Saxon.Eej.ee.schema.PreparedSchema getSchema()
        {
            return this.schema;
        }

        /// <summary>
        /// Get the Controller associated with this ValidationContext
        /// </summary>
        /// <returns>the Controller</returns>

        public Controller getController()
        {
            return controller;
        }

        /// <summary>
        /// Set the Controller associated with this ValidationContext
        /// </summary>
        /// <param name="controller">the Controller</param>

        public void setController(Controller controller)
        {
            this.controller = controller;
        }


        /// <summary>
        /// Set the InvalidityHandler to be used
        /// </summary>
        /// <param name="invalidityHandler">the invalidity handler; if this is null the validator assumes
        /// that it is to throw an exception on detecting an error</param>

        public void setInvalidityHandler(InvalidityHandler invalidityHandler)
        {
            this.invalidityHandler = invalidityHandler;
        }

        /// <summary>
        /// Get the InvalidityHandler to be used
        /// </summary>
        /// <returns>the invalidityHandler - or null if not known</returns>

        public InvalidityHandler getInvalidityHandler()
        {
            return invalidityHandler;
        }

        /// <summary>
        /// Set the AssertionTreeBuilder to be used
        /// </summary>
        /// <param name="assertionTreeBuilder">the AssertionTreeBuilder; if null, errors will not be repored
        /// to the tree under construction.</param>

        public void setAssertionTreeBuilder(AssertionTreeBuilder assertionTreeBuilder)
        {
            this.assertionTreeBuilder = assertionTreeBuilder;
        }

        /// <summary>
        /// Get the AssertionTreeBuilder to be used
        /// </summary>
        /// <returns>the AssertionTreeBuilder - or null if not known</returns>

        public AssertionTreeBuilder getAssertionTreeBuilder()
        {
            return assertionTreeBuilder;
        }



        /// <summary>
        /// The startValidation() method is called at the start of each separate
        /// document or element validation episode, to reset any information about the
        /// document being validated.
        /// </summary>
        /// <param name="systemId">The System ID of the document being validated.</param>

        public void startValidation(string systemId)
        {
            if (invalidityHandler != null)
            {
                try
                {
                    invalidityHandler.startReporting(systemId);
                }
                catch (XPathException e)
                {
                    // A handler that fails to start reporting is dropped; later errors then fall
                    // back to the pipeline's error reporter.
                    invalidityHandler = null;   // Too bad
                }
            }
        }

        /// <summary>
        /// Get an item which indicates how the validation error was handled. Normally the
        /// InvalidityHandler returns this object. Some special implementations of InvalidityHandler,
        /// however, do not. If no validation error has been notified, the method returns null.
        /// </summary>
        /// <returns>the item generated by the invalidity handler. This normally indicates what
        /// action was taken by the invalidity handler.</returns>

        public Sequence getValidationErrorObject()
        {
            Sequence error;
            if (invalidityHandler != null)
            {
                try
                {
                    error = invalidityHandler.endReporting();
                }
                catch (XPathException e)
                {
                    // If the handler fails while ending, an empty sequence is returned instead of
                    // null, so callers can still tell that a handler was present.
                    error = EmptySequence.INSTANCE; // Too bad.
                }
            }
            else
            {
                // Null here means no invalidity handler, not that no errors occurred.
                return null;
            }
            return error;
        }

        /// <summary>
        /// Get the validation parameters for use with the test,assert, and report instructions
        /// in XSD 1.1
        /// </summary>
        /// <returns>the validation parameters</returns>

        public ValidationParams getValidationParams()
        {
            return validationParams;
        }

        /// <summary>
        /// Test whether any validation parameters have been supplied
        /// </summary>
        /// <returns>true if there are any validation parameters</returns>

        public bool hasValidationParams()
        {
            // A params object that is present but empty counts as having no parameters.
            return validationParams != null && validationParams.Count != 0;
        }

        /// <summary>
        /// Set the validation parameters
        /// </summary>
        /// <param name="validationParams">the validation parameters</param>

        public void setValidationParams(ValidationParams validationParams)
        {
            this.validationParams = validationParams;
        }

        /// <summary>
        /// Supply a ConstraintChecker, which can be used to record the existence of typed values for
        /// subsequent evaluation, by implementations of key, keyref, or unique constraints, when
        /// these are evaluated at the end of the scope in which they are defined
        /// </summary>
        /// <param name="checker">the ConstraintChecker to be used</param>

        public void setConstraintChecker(ConstraintChecker checker)
        {
            constraintChecker = checker;
        }

        /// <summary>
        /// Get the ConstraintChecker, which can be used to record the existence of typed values for
        /// subsequent evaluation, by implementations of key, keyref, or unique constraints, when
        /// these are evaluated at the end of the scope in which they are defined
        /// </summary>
        /// <returns>checker the ConstraintChecker to be used (if one is in use)</returns>

        protected internal ConstraintChecker getConstraintChecker()
        {
            return constraintChecker;
        }

        /// <summary>
        /// Supply an AttributeInheritor, used to implement local overriding of xsi:type and xsi:nil
        /// on elements, and to ensure a schema-valid union of several namespace declarations
        /// </summary>
        /// <param name="inheritor">the AttributeInheritor to be used</param>

        public void setAttributeInheritor(AttributeInheritor inheritor)
        {
            attributeInheritor = inheritor;
        }

        /// <summary>
        /// Get the AttributeInheritor (if any), used to implement local overriding of xsi:type and xsi:nil
        /// on elements, and to ensure a schema-valid union of several namespace declarations
        /// </summary>
        /// <returns>inheritor the AttributeInheritor (if any) to be used</returns>

        public AttributeInheritor getAttributeInheritor()
        {
            return attributeInheritor;
        }

        /// <summary>
        /// Supply an xsi:type attribute, if one is present
        /// </summary>
        /// <param name="xsiType">the type identified in the xsi:type attribute, or null if
        /// there was no xsi:type attribute</param>

        public void setXSIType(SchemaType xsiType)
        {
            this.xsiType = xsiType;
        }

        /// <summary>
        /// Get the supplied xsi:type attribute, if any
        /// </summary>
        /// <returns>the type identified in the xsi:type attribute, or null if
        /// there was no xsi:type attribute</returns>

        public SchemaType getXSIType()
        {
            return xsiType;
        }

        /// <summary>
        /// Set the error code to be used for validity errors
        /// detected during this validation episode
        /// </summary>
        /// <param name="errorCode">The error code to be used</param>

        public void setErrorCode(string errorCode)
        {
            this.errorCode = errorCode;
        }

        /// <summary>
        /// Get the error code to be used for validity errors
        /// detected during this validation episode
        /// </summary>
        /// <returns>the error code to be used</returns>

        protected internal string getErrorCode()
        {
            return errorCode;
        }

        /// <summary>
        /// Set the maximum number of validity errors to be reported before terminating
        /// validation. This is not exact, since reporting is the responsibility of the
        /// caller.
        /// </summary>
        /// <param name="limit">The maximum number of validity errors to be reported before
        /// the validator throws an exception. Set to a large number to allow full reporting
        /// of all errors.</param>

        public void setErrorLimit(int limit)
        {
            errorLimit = limit;
        }

        /// <summary>
        /// Report a validation failure. The return indicates whether the
        /// error limit has been exceeded, in which case no more errors should be reported.
        /// </summary>
        /// <param name="failure">Information about the validation failure.</param>
        /// <returns>true if validation has failed; false if it can continue</returns>

        public bool incrementErrorCount(ValidationFailure failure)
        {
            // Only the first failure is kept; it supplies the message text and error code of the
            // final summary.
            if (firstFailure == null)
            {
                firstFailure = failure;
            }
            // The count is incremented before the comparison, so with a limit of 3 the third error
            // returns true; a limit of 0 or 1 stops at the first error.
            return ++errorCount >= errorLimit;
        }

        /// <summary>
        /// Get the first validation failure
        /// </summary>
        /// <returns>the first failure which occurred in the course of this validation episode</returns>

        public ValidationFailure getFirstFailure()
        {
            return firstFailure;
        }

        /// <summary>
        /// Get the number of validation failures
        /// </summary>
        /// <returns>the number of failures which occurred in the course of this validation episode</returns>

        public int getErrorCount()
        {
            return errorCount;
        }

        /// <summary>
        /// Get the location of the instruction or expression that invoked validation.
        /// The caller can save the location in this field to provide a location to association
        /// with a validation failure that does not have its own location information.
        /// </summary>
        /// <returns>the location of the instruction that initiated validation</returns>

        public Location getInitiatingLocation()
        {
            return initiatingLocation;
        }

        /// <summary>
        /// Set the location of the instruction or expression that invoked validation.
        /// The caller can save the location in this field to provide a location to associate
        /// with a validation failure that does not have its own location information.
        /// </summary>
        /// <param name="initiatingLocation">the location of the instruction that initiated validation</param>

        public void setInitiatingLocation(Location initiatingLocation)
        {
            this.initiatingLocation = initiatingLocation;
        }

    }
}
