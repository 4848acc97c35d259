using System;
using System.IO;
using Saxon.Api.Support;
using Saxon.Ejava.util.function;
using Saxon.Ejavax.xml.stream;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.sax;
using Saxon.Ejavax.xml.transform.stax;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.serialize;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.tree.linked;
using Saxon.Hej.z;
using Saxon.Hej.lib;
using Saxon.Hej.style;
using FileNotFoundException = System.IO.FileNotFoundException;
using XmlReaderResource = Saxon.Api.Support.XmlReaderResource;

namespace Saxon.Api
{
    /// <summary>
    /// An <c>XsltTransformer</c> represents a compiled and loaded stylesheet ready for execution.
    /// The <c>XsltTransformer</c> holds details of the dynamic evaluation context for the stylesheet.
    /// </summary>
    /// <remarks>
    /// <para>An <c>XsltTransformer</c> must not be used concurrently in multiple threads. It is safe,
    /// however, to reuse the same <c>XsltTransformer</c> to perform multiple transformations.</para>
    /// <para>An <c>XsltTransformer</c> is always constructed by running the <c>Load</c> method of
    /// <see cref="XsltExecutable"/>.</para>
    /// </remarks>

    [Serializable]
    public class XsltTransformer : IDestination
    {
        private IDestination xmlDestination;
        private TextWriter traceFunctionDestination = null;
        private ResultDocumentHandler resultDocumentHandler;
        private QName initialTemplateName = null;
        private Saxon.Hej.s9api.XsltTransformer s9Transformer;
        private ResourceResolver textResolver;
        private ResourceResolver xmlDocumentResolver;
        private ErrorReporter errorReporter;
        private Action<Message> messageListener = null;

        internal XsltTransformer(Saxon.Hej.s9api.XsltTransformer transformer)
        {
            s9Transformer = transformer;
            // A standard handler bound to the controller's configuration is installed first. It is
            // then read back, so the listener below wraps exactly the handler now in effect.
            Saxon.Callbacks.StandardMessageHandler defaultMessageHandler =
                new Saxon.Callbacks.StandardMessageHandler(transformer.controller.getConfiguration());
            transformer.controller.setMessageHandler((msg) => { defaultMessageHandler.accept(msg); });
            Consumer<Message> newHandler = transformer.controller.getMessageHandler();
            // Until MessageListener is set, this getter returns a delegate that forwards to the
            // default handler, never null.
            messageListener = (msg) => { newHandler.Invoke(msg); };
        }

        /// <summary>
        /// Set the initial context node for the transformation.
        /// </summary>

        public XdmNode InitialContextNode
        {
            get { return s9Transformer.getInitialContextNode(); }
            set { s9Transformer.setInitialContextNode(value); }
        }

        /// <summary>
        /// Set the source document for the transformation from a Stream,
        /// with a given URI as the base URI of the stream.
        /// </summary>
        /// <remarks>Note: the method returns immediately, without waiting
        /// for any reading of the source document to take place. Reading takes
        /// place when the transformation is actually run.</remarks>
        /// <param name="input">The stream to be used as the principal source document
        /// for the transformation.</param>
        /// <param name="baseUri">The base URI to be used for resolving relative URIs within the document,
        /// for example as the target of the <c>document()</c> function.</param>

        public void SetInputStream(Stream input, Uri baseUri)
        {
            // Reading is deferred to the run, so the stream must stay open until then. A null
            // baseUri throws here.
            var ss = new StreamSource(input, baseUri.ToString());
            s9Transformer.setSource(ss);
        }

        /// <summary>
        /// Set the source document for the transformation from a TextReader,
        /// with a given URI as the base URI of the source.
        /// </summary>
        /// <remarks>Note: the method returns immediately, without waiting
        /// for any reading of the source document to take place. Reading takes
        /// place when the transformation is actually run.</remarks>
        /// <param name="input">The TextReader to be used as the principal source document
        /// for the transformation.</param>
        /// <param name="baseUri">The base URI to be used for
        /// resolving any relative URIs occurring within the source document
        /// (for example, as the target of the document() function)</param>

        public void SetInputTextReader(TextReader input, Uri baseUri)
        {
            var ss = new StreamSource(input, baseUri.ToString());
            s9Transformer.setSource(ss);
        }

        /// <summary>
        /// Set the name of the initial mode to be used when running the stylesheet.
        /// </summary>

        public QName InitialMode
        {
            get { return s9Transformer.getInitialMode(); }
            set { s9Transformer.setInitialMode(value); }
        }

        /// <summary>
        /// Set the name of the initial named template for the transformation.
        /// </summary>
        /// <remarks>
        /// <para>If no template of this name exists, or if this template has
        /// parameters that have not been supplied, then a dynamic error occurs.</para>
        /// </remarks>

        public QName InitialTemplate
        {
            get { return initialTemplateName; }
            set
            {
                // The QName is kept locally so the getter returns the same object that was set.
                initialTemplateName = value;
                s9Transformer.setInitialTemplate(initialTemplateName);
            }
        }

        /// <summary>
        /// Set the base output URI.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This is used as the base output URI when resolving the <c>href</c> attribute
        /// of <c>xsl:result-document</c>.
        /// </para>
        /// </remarks>

        public Uri BaseOutputUri
        {
            // A new Uri is built from the stored string on every read. If none was set, the null
            // string makes the Uri constructor throw ArgumentNullException.
            get { return new Uri(s9Transformer.getBaseOutputURI()); }
            set { s9Transformer.setBaseOutputURI(value.ToString()); }
        }

        /// <summary>
        /// Set the schema validation mode for the transformation.
        /// </summary>

        public SchemaValidationMode SchemaValidationMode
        {
            get
            {
                // None maps to STRIP in both directions. Any unrecognised underlying value reads
                // back as Unspecified.
                switch (s9Transformer.getUnderlyingController().getSchemaValidationMode())
                {
                    case Saxon.Hej.lib.Validation.STRICT:
                        return Api.SchemaValidationMode.Strict;
                    case Saxon.Hej.lib.Validation.LAX:
                        return Api.SchemaValidationMode.Lax;
                    case Saxon.Hej.lib.Validation.STRIP:
                        return Api.SchemaValidationMode.None;
                    case Saxon.Hej.lib.Validation.PRESERVE:
                        return Api.SchemaValidationMode.Preserve;
                    case Saxon.Hej.lib.Validation.DEFAULT:
                        return Api.SchemaValidationMode.Unspecified;
                    default:
                        return Api.SchemaValidationMode.Unspecified;
                }
            }
            set
            {
                switch (value)
                {
                    case Api.SchemaValidationMode.Strict:
                        s9Transformer.setSchemaValidationMode(ValidationMode.STRICT);
                        break;
                    case Api.SchemaValidationMode.Lax:
                        s9Transformer.setSchemaValidationMode(ValidationMode.LAX);
                        break;
                    case Api.SchemaValidationMode.None:
                        s9Transformer.setSchemaValidationMode(ValidationMode.STRIP);
                        break;
                    case Api.SchemaValidationMode.Preserve:
                        s9Transformer.setSchemaValidationMode(ValidationMode.PRESERVE);
                        break;
                    case Api.SchemaValidationMode.Unspecified:
                        s9Transformer.setSchemaValidationMode(ValidationMode.DEFAULT);
                        break;
                    default:
                        s9Transformer.setSchemaValidationMode(ValidationMode.DEFAULT);

                        break;
                }
            }
        }

        /// <summary>
        /// Set an object that will be used to handle result documents written by
        /// <c>xsl:result-document</c> instructions.
        /// </summary>

        public ResultDocumentHandler ResultDocumentHandler
        {
            get { return resultDocumentHandler; }
            set
            {
                resultDocumentHandler = value;
                // The wrapper gets a pipeline configuration made now from this transformer's
                // controller, not one from the later run.
                s9Transformer.getUnderlyingController().setResultDocumentResolver(new ResultDocumentHandlerWrapper(
                    value,
                    s9Transformer.getUnderlyingController().makePipelineConfiguration()));
            }
        }


        /// <summary>
        /// Set the message listener. This receives xsl:message output
        /// generated by the transformation.
        /// </summary>
        public Action<Message> MessageListener
        {
            get { return messageListener; }
            set
            {
                Action<Message> newListener =
                    value;

                // This replaces the controller's handler, including the default installed by the
                // constructor. The lambda captures this value, so later changes to the field do
                // not affect it.
                Implementation.setMessageHandler(msg =>
                {
                    newListener.Invoke(msg);
                });

                messageListener = newListener;
            }
        }



        /// <summary>
        /// Set the destination to be used for trace output.
        /// </summary>
        /// <remarks>
        /// <para>The <c>TextWriter</c> that is supplied should not be closed by the application
        /// while further trace output may occur.</para>
        /// </remarks>

        public TextWriter TraceFunctionDestination
        {
            get { return traceFunctionDestination; }
            set
            {
                traceFunctionDestination = value;
                // The logger writes to the supplied writer for the rest of the transformer's use.
                // Closing the writer early affects later trace output.
                s9Transformer.setTraceFunctionDestination(Saxon.Callbacks.StandardLogger.makeLogger(value));
            }
        }

        /// <summary>
        /// Set the error reporter to be notified of dynamic errors detected during the transformation.
        /// </summary>
        public ErrorReporter ErrorReporter
        {
            get { return errorReporter; }
            set
            {
                errorReporter = value;
                s9Transformer.setErrorReporter(new ErrorReporterWrapper(value));
            }
        }

        /// <summary>
        /// Set the value of a stylesheet parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>


        public void SetParameter(QName name, XdmValue value)
        {
            s9Transformer.setParameter(name, value);
        }


        /// <summary>
        /// Get the underlying Saxon Destination object representing the destination
        /// to which the results will be sent.
        /// </summary>
        /// <remarks>This method is intended for internal use. The Saxon API,
        /// particularly the Destination classes, are subject to change, and there is
        /// no guarantee that the interface will be stable.
        /// </remarks>

        public Saxon.Hej.s9api.Destination UnderlyingDestination
        {
            // The transformer itself is the destination. This lets an XsltTransformer be the
            // output of another transformation, through IDestination.
            get { return s9Transformer; }
        }

        /// <summary>
        /// The destination to which the results of the transformation will be sent.
        /// </summary>

        public IDestination Destination
        {
            get { return xmlDestination; }
            set
            {
                xmlDestination = value;
                // The field is assigned before value.UnderlyingDestination is read, so a null
                // value is stored even though this line then throws.
                s9Transformer.setDestination(value.UnderlyingDestination);
            }
        }

        /// <summary>
        /// Set an object that will be used to resolve URIs used in
        /// fn:unparsed-text() and fn:unparsed-text-lines().
        /// </summary>
        public ResourceResolver TextResolver
        {
            get { return textResolver; }
            set
            {
                textResolver = value;
                s9Transformer.setUnparsedTextResolver(WrapTextResolver(value));
            }
        }


        /// <summary>
        /// This is shared with Xslt30Transformer, so both transformer kinds resolve unparsed text
        /// the same way.
        /// </summary>
        protected internal static UnparsedTextURIResolver WrapTextResolver(ResourceResolver value)
        {
            return new Xslt30Transformer.WrappedTextResolver(value);
        }

        /// <summary>
        /// Set the resolver to be used at run time to resolve URIs of XML documents
        /// read by the transformation.
        /// </summary>
        public ResourceResolver XmlDocumentResolver
        {
            get { return xmlDocumentResolver; }
            set
            {
                xmlDocumentResolver = value;
                // The wrapper uses the controller's configuration as it is when the resolver is
                // set.
                s9Transformer.setResourceResolver(
                    new JResourceResolverWrappingCS(value, s9Transformer.getUnderlyingController().getConfiguration()));
            }
        }


        /// <summary>
        /// Close any resources associated with this Transformer.
        /// </summary>
        public void Close()
        {
            s9Transformer.close();
        }

        /// <summary>
        /// Register a handler for some action to be performed when the Transformer is closed.
        /// </summary>
        /// <param name="action">the action to be performed when the Transformer is closed.</param>
        public void OnClose(System.Action action)
        {
            s9Transformer.onClose(new Saxon.Hej.s9api.Action(action.Invoke));
        }

        internal Receiver GetDestinationReceiver(IDestination destination)
        {
            Controller controller = s9Transformer.getUnderlyingController();
            // The same pipe is given to getReceiver and then has the controller attached. The
            // receiver is built with the stylesheet's primary serialization properties.
            PipelineConfiguration pipe = makePipelineConfiguration();
            Receiver receiver =
                destination.UnderlyingDestination.getReceiver(pipe,
                    controller.getExecutable().getPrimarySerializationProperties());
            pipe.setController(controller);
            return receiver;
        }

        internal PipelineConfiguration makePipelineConfiguration()
        {
            return s9Transformer.getUnderlyingController().getConfiguration().makePipelineConfiguration();
        }


        /// <summary>
        /// Run the transformation and send the result to the specified destination.
        /// </summary>
        /// <param name="destination">The destination for the result. The destination may be an XdmDestination,
        /// a Serializer, or a user-defined destination. It must not be null.</param>

        public void Run(IDestination destination)
        {
            if (destination == null)
            {
                throw new SaxonApiException("Destination is null");
            }
            // This replaces the underlying destination but leaves the Destination property
            // unchanged. A later Run() switches back to the property's value.
            s9Transformer.setDestination(destination.UnderlyingDestination);
            s9Transformer.transform();
        }

        /// <summary>
        /// Run the transformation and send the result to the destination set using <see cref="Destination"/>.
        /// </summary>

        public void Run()
        {
            // Run() needs Destination set beforehand; it does not reuse the destination of an
            // earlier Run(IDestination).
            if (xmlDestination == null)
            {
                throw new SaxonApiException("Destination has not been set");
            }
            s9Transformer.setDestination(xmlDestination.UnderlyingDestination);
            s9Transformer.transform();
        }




        /// <summary>
        /// Get the underlying Saxon XsltController object, which holds non-stable implementation-specific
        /// information about the controller (transformation) being used.
        /// </summary>
        /// <remarks>This method is provided for the benefit of applications that need to interface
        /// directly with Saxon internals. It provides access to internal methods whose interface
        /// may change from time to time.
        /// </remarks>

        public XsltController Implementation
        {
            // The MessageListener setter installs its handler through this controller.
            get { return s9Transformer.getUnderlyingController(); }
        }
    }
}
