using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.number;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.tree;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.tree.util;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// This class performs validation of an element or attribute against a user-defined simple type. 
    /// It also verifies that the start and end tags are properly balanced.
    /// It is used on the push pipeline.
    /// </summary>

    public class ValidatingFilter : ProxyReceiver
    {


        private ValidationContext validationContext;

        internal bool locallyInvalid = false;

        /// <summary>
        /// Create a validating filter
        /// </summary>
        /// <param name="next">the next receiver in the pipeline</param>

        internal ValidatingFilter(Receiver next)
            : base(next)
        {

        }

        /// <summary>
        /// Get the validation context
        /// </summary>
        /// <returns>the validation context</returns>

        public ValidationContext getValidationContext()
        {
            return validationContext;
        }

        /// <summary>
        /// Set the validation context.
        /// </summary>
        /// <param name="validationContext">the validation context</param>

        public void setValidationContext(ValidationContext validationContext)
        {
            this.validationContext = validationContext;
        }

        /// <summary>
        /// Set the ConstraintChecker to be used by this ValidationFilter
        /// </summary>
        /// <param name="checker">the constraint checker</param>

        public void setConstraintChecker(ConstraintChecker checker)
        {
            validationContext.setConstraintChecker(checker);
        }

        /// <summary>
        /// Get the ConstraintChecker (if any) used by this ValidationFilter
        /// </summary>
        /// <returns>the constraint checker</returns>

        protected internal virtual ConstraintChecker getConstraintChecker()
        {
            return validationContext.getConstraintChecker();
        }

        /// <summary>
        /// Set an AttributeInheritor, which performs the function of ensuring that inherited
        /// xsi:* attributes in result trees, particularly xsi:type and xsi:nil, have higher priority
        /// than xsi:* attributes appearing explicitly in a source document.
        /// </summary>
        /// <param name="startTag">the object that provides attribute inheritance</param>

        public void setStartTagBuffer(AttributeInheritor startTag)
        {
            validationContext.setAttributeInheritor(startTag);
        }

        /// <summary>
        /// Get the AttributeInheritor, if there is one
        /// </summary>
        /// <returns>the AttributeInheritor, or null if there is none</returns>

        public AttributeInheritor getAttributeInheritor()
        {
            return validationContext.getAttributeInheritor();
        }

        /// <summary>
        /// Indicate whether the schema processor is to use the type annotations present in the input
        /// to this ValidationFilter, or whether it should ignore any type annotations that are present.
        /// </summary>
        /// <returns>true if type annotations in the source document are to be used as input to the validation process;
        /// false if they are to be ignored and treated as if absent</returns>

        public override bool usesTypeAnnotations()
        {
            return false; // EE test group xsi10/Error019 expects type annotations to be ignored
        }

        /// <summary>
        /// Append an arbitrary item (node or atomic value) to the output
        /// <para>We need to intercept this version of the method in order to redirect it to decompose(),
        /// which in turn will call the relevant XML-specific methods like startElement(), characters(), etc.</para>
        /// </summary>
        /// <param name="item">the item to be appended</param>
        /// <param name="locationId">If non-negative, identifies the location of the instruction in the stylesheet</param>
        /// <param name="copyNamespaces">if the item is an element node, this indicates whether its namespaces
        /// need to be copied. Values are {@link #ALL_NAMESPACES} or <see cref="NamespaceMap.EMPTY"/>
        /// . Ignored if the item is not an element node.</param>     

        public override void append(Item item, Location locationId, int copyNamespaces)
        {
            decompose(item, locationId, copyNamespaces);
        }

        /// <summary>
        /// Report a validation error, including the element in the source document
        /// where the error occurred
        /// </summary>
        /// <param name="err">Exception containing details of the validity failure</param>
        /// <param name="issueComment">true if a comment should be generated in the tree to show the validation error directly</param>
        /// <param name="locationId">Content with the line number</param>
        /// <exception cref="XPathException">if this ValidatingFilter is configured for "strict" validation</exception>

        protected internal void reportValidationError(ValidationFailure err, bool issueComment, Location locationId)
        {
            // A failure already passed to a handler is returned unchanged, so the same error is
            // never counted, commented or reported twice.
            if (err.hasBeenReported())
            {
                return;
            }
            PipelineConfiguration pipe = getPipelineConfiguration();

            // An unknown event location is replaced by the location the caller stored on the
            // validation context, so the report still points at the start tag being validated.
            if (Loc.isUnknown(locationId))
            {
                // Location was not available in an event. Include the source location of the start tag
                // being validated, which the caller will have set on the validation context
                err.setSourceLocator(validationContext.getInitiatingLocation());
            }
            else
            {
                err.setSourceLocator(locationId);
            }

            // An error code set on the failure itself takes precedence; the episode-wide code only
            // fills a gap.
            if (err.getErrorCodeQName() == null)
            {
                err.setErrorCode(validationContext.getErrorCode());
            }

            // With a PathMaintainer in the pipeline, the path of the current element is attached,
            // extended by the attribute name when the error lies in an attribute.
            PathMaintainer path = (PathMaintainer) pipe.getComponent("net.sf.saxon.event.PathMaintainer");
            if (path != null)
            {
                AbsolutePath pathNow = path.getAbsolutePath();

                // add the attribute, if any, that contains the problem (possibly the attribute value?)

                if (locationId is AttributeLocation)
                {
                    NodeName attName = new FingerprintedQName(((AttributeLocation) locationId).getAttributeName(),
                            getNamePool());
                    pathNow.appendAttributeName(attName);
                }
                err.setPath(pathNow);
            }
            else if (locationId is AttributeLocation)
            {
                // if we don't have the full path, at least mention the attribute
                // in the message text

                string msg =  "@" + ((AttributeLocation) locationId).getAttributeName().getDisplayName();
                StructuredQName elemName = ((AttributeLocation) locationId).getElementName();
                if (elemName != null)
                {
                    msg =  elemName.getDisplayName() + "/" + msg;
                }
                string newMessage = "At " + msg + ": " + err.getMessage();
                err.setMessage(newMessage);
            }

            // The caller chain is walked outward until a context item that is a node is found;
            // only the innermost such node is recorded as the context path.
            XPathContext context = pipe.getXPathContext();
            while (context != null)
            {
                Item contextItem = context.getContextItem();
                if (contextItem is NodeInfo)
                {
                    err.setContextPath(Navigator.getAbsolutePath((NodeInfo) contextItem));
                    break;
                }
                context = context.getCaller();
            }

            // When no invalidity handler is configured, errors go to the pipeline's error
            // reporter.
            InvalidityHandler handler = validationContext.getInvalidityHandler();
            if (handler == null)
            {
                handler = new InvalidityHandlerWrappingErrorReporter(pipe.getErrorReporter());
            }

            handler.reportInvalidity(err);
            // The failure is marked as reported only after the handler has accepted it; if the
            // handler throws, the flag stays clear.
            err.setHasBeenReported(true);

            // Ancestors in a buffered assertion tree are marked untyped because an element
            // containing an invalid descendant cannot carry its declared type.
            AssertionTreeBuilder ab = validationContext.getAssertionTreeBuilder();
            if (ab != null)
            {
                ab.markAncestorNodesUntyped();
            }

            // Counting happens after reporting, so the error that reaches the limit is still
            // passed to the handler before validation is terminated.
            if (validationContext.incrementErrorCount(err))
            {
                throw new XPathException("Validation terminated - too many errors");
            }

            // The comment is only written into the output when both the caller asks for it and the
            // parse options enable it.
            if (issueComment && pipe.getParseOptions().isAddCommentsAfterValidationErrors())
            {
                comment(StringView.of("\nVALIDATION ERROR: " + err.getMessage() + "\n"), locationId, 0);
            }
        }


        /// <summary>
        /// On end of input, if validation has failed and ErrorListener.fatalError() did not
        /// throw an exception, we throw it now
        /// </summary>

        protected internal void reportIfInvalid()
        {
            // Nothing is thrown when no error was counted or when the pipeline is set to recover
            // from validation errors.
            if (validationContext != null && validationContext.getErrorCount() > 0 &&
                !getPipelineConfiguration().isRecoverFromValidationErrors())
            {
                string message;
                // The count is spelled out in English words for the summary message, with a
                // separate phrasing for exactly one error.
                if (validationContext.getErrorCount() == 1)
                {
                    message = "One validation error was reported: ";
                }
                else
                {
                    message = new Numberer_en().toWords("", validationContext.getErrorCount()) + " validation errors were reported. First error: ";
                }

                message += validationContext.getFirstFailure().getMessage();
                ValidationFailure failure = new ValidationFailure(message);
                string errorCode = validationContext.getFirstFailure().getErrorCode();
                // Error codes beginning with "FO" are not carried over to the summary; the episode
                // code, or otherwise the language default (XTTE1510 for XSLT, XQDY0027 otherwise),
                // is used instead.
                if (errorCode != null && !errorCode.StartsWith("FO"))
                {
                    failure.setErrorCode(errorCode);
                }
                else if (validationContext.getErrorCode() != null)
                {
                    failure.setErrorCode(validationContext.getErrorCode());
                }
                else
                {
                    failure.setErrorCode(getPipelineConfiguration().isXSLT() ? "XTTE1510" : "XQDY0027");
                }
                ValidationException err = failure.makeException();
                // The summary is marked as reported so that outer layers do not send it to the
                // invalidity handler again.
                err.setHasBeenReported(true);
                // Asking for the error object calls endReporting on the handler, so it ends the
                // reporting episode.
                err.setErrorObject(validationContext.getValidationErrorObject());
                throw err;
            }
        }


    }
}
