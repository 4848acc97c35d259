using Saxon.Eej.config;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.linked;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.type;
using System;

namespace Saxon.Eej.ee.schema.sdoc;

/// <summary>
/// Class to read a source schema document and build the document tree
/// </summary>
public abstract class SchemaReader
{
    private SchemaReader()
    {
    }

    /// <summary>
    /// Get an XML Source object to use for a given schema document.  The Source
    /// identifies an XML document, its parser and the way in which it is to be parsed.
    /// The retrieval algorithm works as follows:
    /// <ul>
    /// <li>If the SchemaURIResolver returns a Source, this is used.</li>
    /// <li>If not, Saxon tries to dereference the URI of the schema document using the
    /// normal URI resolver</li>
    /// <li>If this fails, Saxon tries to dereference the schemaLocation as if it were
    /// an absolute URI.</li>
    /// <li>If this fails, and a ErrorListener is registered, the ErrorListener is called
    /// with a fatal error</li>
    /// <li>If this fails, and no ErrorListener is registered, an exception is thrown</li>
    /// </ul>
    /// </summary>
    /*@Nullable*/
    public static Source getSource(string baseURI,
                                   string relativeURI,
                                   SchemaCompiler compiler,
                                   NamespaceUri targetNamespaceUri)
    {

        try
        {
            string[] schemaLocationUris = new string[]{ relativeURI };

            Source[] sources = null;
            SchemaURIResolver resolver = compiler.getSchemaURIResolver();

            String tuns = targetNamespaceUri == null ? null : targetNamespaceUri.ToString();
            
            if (resolver != null) {
                sources = resolver.resolve(tuns, baseURI, schemaLocationUris);
            }
            
            // A resolver that returns null, or a single null entry, counts as having declined the
            // request, so the standard resolver is then tried.
            if (sources == null || (sources.Length == 1 && sources[0] == null)) {
                // use the default schema resolver
                resolver = new Saxon.Eej.ee.config.StandardSchemaResolver(compiler.getConfiguration());
                sources = resolver.resolve(tuns, baseURI, schemaLocationUris);
                
            }
            // An empty result, or a null first entry, yields null rather than an exception.
            if (sources.Length == 0 || sources[0] == null) {
                return null;
            }
            if (sources.Length == 1) {
                return sources[0];
            }
            // More than one source for a single location is rejected rather than silently
            // truncated.
            throw new Saxon.Ejava.lang.UnsupportedOperationException("SchemaURIResolver is currently restricted to return one source for each schemaLocation");

        } catch (XPathException e) {
            throw new SchemaException(e);
        }
    }
    
    /**
     * Get an XML Source object for each of a supplied list of schema locations, validating
     * that they are allowed according to the rules for imports and includes.
     *
     * @param baseURI                  the document or element URI against which relative schema locations should be
     *                                 resolved
     * @param relativeURIs             the relative schemaLocations (as written in the xs:import or xs:include
     *                                 element)
     * @param compiler                 the SchemaCompiler
     * @param targetNamespace          the target namespace requested
     * @return an array of Source objects corresponding one-to-one with the supplied schemaLocations. Array entries may
     * be null if a null value is supplied in the corresponding schemaLocation entry. An entry may also be a
     * dummy StreamSource corresponding to a schema held in the schema cache
     * @throws SchemaException if the schemaLocations are invalidly constructed, no source can be constructed for one
     * of them, or a schema read from one of the locations declares the wrong target namespace
     */
    /*@NotNull*/
    public static Source[] getSources(
            string baseURI,
            string[] relativeURIs,
            SchemaCompiler compiler,
            NamespaceUri targetNamespace) 
    {
        try {
            // The compiler's schema URI resolver is used only when one is set, and
            // targetNamespace must be non-null here, unlike in getSource.
            SchemaURIResolver resolver = compiler.getSchemaURIResolver();
            Source[] sources = resolver == null ? null :
                    resolver.resolve(targetNamespace.ToString(), baseURI, relativeURIs);
            // Only a null array triggers the fallback; individual null entries are returned to the
            // caller as they are.
            if (sources == null) {
                sources = new Saxon.Eej.ee.config.StandardSchemaResolver(compiler.getConfiguration()).resolve(targetNamespace.ToString(), baseURI, relativeURIs);
            }
            return sources;
        } catch (XPathException err) {
            throw new SchemaException(err);
        }
    }

    /// <summary>
    /// Read a source schema document, and build an XSDSchemaElement. This method is triggered off
    /// only if the top-level element in the supplied document is an xs:schema element
    /// </summary>
    /// <param name="source">the document to be read</param>
    /// <param name="compiler">a compiler instance</param>
    /// <param name="referrer">an element in the referring schema. Used for &lt;xsl:override&gt;</param>
    /// <returns>the schema document</returns>
    /*@NotNull*/
    public static SchemaDocument read(/*@NotNull*/ Source source,
                                      SchemaCompiler compiler,
                                      SchemaElement referrer) 
    {
        
        EnterpriseConfiguration config = compiler.getConfiguration();
        bool timing = config.isTiming();
        string systemId = source.getSystemId();
        if (systemId == null) {
            systemId = "(unknown URI)";
        }
        if (timing) {
            config.getLogger().info("Loading schema document " + systemId);
        }

        // A StreamSource carrying only a system id has no content to parse, so it is requested
        // again from the resource resolver; if that returns null, the original source is kept.
        if(compiler.getConfiguration().getResourceResolver() is JJ_ResourceResolver rr) {
            if (source is StreamSource ss && ss.getInputStream() == null && ss.getReader() == null) {
                // repair - request it from the ResourceResolver
                JJ_ResourceRequest request = new JJ_ResourceRequest();
                request.uri = systemId;
                try {
                    Source s = rr.resolve(request);
                    if (s != null) {
                        source = s;
                    }
                } catch (XPathException e) {
                    SchemaException se = new SchemaException(e);
                    se.setLocator(new Loc(source.getSystemId(), -1, -1));
                    compiler.getErrorReporter().report(new XmlProcessingException(se));
                    throw se;
                }
            }
        }

        SchemaDocument doc = buildSchemaDocument(source, compiler, referrer);

        // A compiled schema document is returned before the xs:schema checks and error counting,
        // which apply only to source documents.
        if (doc.isCompiledSchemaDocument()) {
            if (timing) {
                config.getLogger().info("Loaded compiled schema document " + systemId);
            }
            return doc;
        }

        XSDSchemaElement schemaElement = doc.getXSDSchemaElement();
        if (schemaElement == null) {
            // Can't happen: this path is triggered by xs:schema as outermost element
            SchemaException se = new SchemaException(
                    "Outermost element of schema document must be xs:schema");
            Loc loc = new Loc(source.getSystemId(), -1, -1);
            se.setLocator(loc);
            compiler.getErrorReporter().report(new XmlProcessingException(se));
            throw se;
        }

        // Populate the SchemaDocument object

        compiler.setBeingRead(doc.getTargetNamespace(), source.getSystemId());
        
        schemaElement.processAllAttributes();
        schemaElement.validateSubtree(compiler);

        compiler.markAsRead(source.getSystemId(), schemaElement);

        // Errors are collected during validation and thrown together afterwards, so one document
        // reports all of its errors at once.
        int errors = schemaElement.getErrorCount();
        if (errors > 0) {
            // For example, 3 gives "3 errors were found while processing the schema".
            throw new SchemaException((errors == 1 ? "One error was" : (errors + " errors were")) +
                    " found while processing the schema");
        }

        if (timing) {
            config.getLogger().info("Finished loading schema document " + source.getSystemId());
        }

        return doc;
    }

    /*@NotNull*/
    public static SchemaDocument buildSchemaDocument(
            /*@NotNull*/ Source source,
            SchemaCompiler compiler,
            SchemaElement referrer)  {

        PipelineConfiguration pipe = compiler.getPipelineConfiguration();

        String sid = source.getSystemId();

        SchemaNodeFactory nodeFactory = new SchemaNodeFactory(compiler, pipe, referrer);
        LinkedTreeBuilder builder = new LinkedTreeBuilder(pipe, Durability.LASTING);
        builder.setSystemId(sid);
        builder.setNodeFactory(nodeFactory);

        builder.setLineNumbering(true);
        // Pipeline order: the valve sends the input either to the TinyBuilder or to the comment
        // stripper, then the version filter, then whitespace stripping, and finally the
        // linked-tree builder.
        Stripper stripper = new Stripper(AllElementsSpaceStrippingRule.INSTANCE, builder);
        CommentStripper commentStripper = new CommentStripper(new VersionControlFilter(compiler, stripper));

        // if the source schema document is itself a NodeInfo, copy location information
        // to guard against it having come from a different rep of the schema being compiled
        if (source is NodeInfo) {
            String baseUri = ((NodeInfo)source).getBaseURI();
            // When the source is a tree node whose base URI differs from its system id, the base
            // URI is used so that relative references resolve correctly.
            if (!baseUri.Equals(source.getSystemId())) {
                builder.setSystemId(baseUri);
            }
            LocationCopier locationCopier = new LocationCopier(((NodeInfo)source).getNodeKind() == Saxon.Hej.type.Type.DOCUMENT, baseUri);
            pipe.setCopyInformee(locationCopier.notifyElementNode);
        }

        TinyBuilder sourceDocBuilder = new TinyBuilder(pipe);
        sourceDocBuilder.setSystemId(source.getSystemId());
        // Input in the NamespaceUri.SCM namespace is diverted to the tiny-tree builder; all other
        // input goes through the schema-element pipeline.
        Valve valve = new Valve(NamespaceUri.SCM, commentStripper, sourceDocBuilder);

        Configuration config = pipe.getConfiguration();
        ParseOptions options = config.getParseOptions()
                .withSchemaValidationMode(Validation.PRESERVE)
                .withErrorReporter(compiler.getErrorReporter());

        TreeInfo schemaTree;
        try {
            commentStripper.setPipelineConfiguration(pipe);
            sendSchemaSource(source, compiler, pipe, valve, config, options);

            // The tree is taken from whichever builder the valve actually fed.
            if(valve.wasDiverted()) {
                schemaTree = sourceDocBuilder.getTree();
            } else {
                schemaTree = builder.getCurrentRoot().getTreeInfo();
            }
            // The builder is reset only after the tree has been taken from it.
            builder.reset();
        } catch (XPathException e) {
            // The wrapped cause is preferred when there is one, so that a SchemaException raised
            // inside the pipeline reaches the caller unchanged.
            Exception err = e.getException();
            if (err != null) {
                if (isSAXException(err)) {
                    throw new SchemaException("Failed to parse schema document");
                }
                if (err is SchemaException)
                  throw (SchemaException) err;
                throw new SchemaException(err);
            }
            throw new SchemaException(e);
        } finally {
            // This runs on both success and failure, so a source the options say to close is not
            // left open.
            if (options.isPleaseCloseAfterUse()) {
                ParseOptions.close(source);
            }
        }

        // A document node with no element child, as with empty input, is rejected here before a
        // SchemaDocument is built.
        if (schemaTree.getRootNode().iterateChildAxis(Saxon.Hej.type.gnode.NodeKindType.ELEMENT).next() == null) {
            // the document node has no element children
            throw new SchemaException("Schema document is empty or absent");
        }

        return new SchemaDocument(schemaTree);
    }
    
    /**
     * Determine if an exception is a SAXParseException or an exception that wraps a SAXParseException
     * 
     * @param e the exception
     * @return always false
     */
    
    private static bool isSAXException(Exception e) {
        return false;
    }

    private static void sendSchemaSource(/*@NotNull*/ Source source, SchemaCompiler compiler, PipelineConfiguration pipe, Valve valve,
                                         Configuration config, ParseOptions options) {
        Sender.send(source, valve, options);
    }


}
