using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Saxon.Eej.config;
using Saxon.Eej.expr;
using Saxon.Hej;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.query;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.optim;

/// <summary>
/// A StaticQueryContext is an object that holds information that is used while parsing
/// a user query - specifically an XQuery query (but the class is also used when parsing
/// XPath expressions in a non-XSLT context, for example in the XML Schema processor).
/// A StaticQueryContext can be created by the user and supplied to the Query object created
/// by the query Compile methods in <see cref="XQueryCompiler"/>.
///
/// </summary>
public class StaticQueryContextEE : StaticQueryContextPE
{

    /// <summary>
    /// These default to false. copyFrom transfers both flags only from another
    /// StaticQueryContextEE.
    /// </summary>
    private bool schemaAware;
    private bool streaming;
    /// <summary>
    /// Maps a module namespace to its compiled library. Compiling a second library with the same
    /// namespace replaces the earlier entry.
    /// </summary>
    private readonly IDictionary<NamespaceUri, QueryLibrary> compiledLibraries = new ConcurrentDictionary<NamespaceUri, QueryLibrary>();

    /// <summary>
    /// Create a StaticQueryContext using a specific <see cref="EnterpriseConfiguration"/>
    /// </summary>
    /// <param name="config">the Saxon Configuration</param>
    public StaticQueryContextEE(Configuration config) : base(config) { }



    /// <summary>
    /// Create a StaticQueryContext using a specific <see cref="EnterpriseConfiguration"/>
    /// </summary>
    /// <param name="config">the Saxon Configuration</param>
    /// <param name="initialize">if true, initialize the built-in namespaces</param>
    public StaticQueryContextEE(/*@NotNull*/ EnterpriseConfiguration config, bool initialize)
        : base(config, initialize) { }


    /// <summary>
    /// Copy the information from another StaticQueryContext
    /// </summary>
    /// <param name="c">the StaticQueryContext to be copied</param>
    public override void copyFrom(StaticQueryContext c)
    {
        // The base copy runs first. The EE-only flags are then copied only when the source is also
        // an EE context, and otherwise they keep their current values.
        base.copyFrom(c);
        if (c is StaticQueryContextEE ec) // Saxon-EE version of the StaticQueryContext
        {
            schemaAware = ec.schemaAware;   // should the query be schema-aware?
            streaming = ec.streaming;   // is this for streaming?
        }
    }

    /// <summary>
    /// Determine whether the query is to be schema-aware. In practice no such option exists (you can request a
    /// schema-aware query, but not the reverse).
    /// </summary>
    /// <param name="aware">setting this to false has no effect</param>

    public override void setSchemaAware(bool aware)
    {
        // The licence check runs only when enabling the feature; disabling it is always accepted.
        // If the check throws, the flag is left unchanged.
        if (aware)
        {
            getConfiguration().checkLicensedFeature(
                                4, "schema-awareness", -1);
        }
        schemaAware = aware;
    }

    /// <summary>
    /// Ask whether schema-awareness is enabled
    /// </summary>
    /// <returns>true if schema-awareness is enabled, false if not</returns>

    public override bool isSchemaAware()
    {
        return schemaAware;
    }

    /**
     * Say whether this query is to be streamable
     *
     * @param option true if the query is known to be streamable, false if the query is known to be unstreamable.
     *               Setting this option has no effect - the query will only be treated as streaming if 
     *               <see cref="setRequiredContextItemType(ItemType)"/> is set to <see cref="NodeKindType.DOCUMENT"/>
     */

    public override void setStreaming(bool option)
    {
        // The flag is assigned before the licence check, so it stays set even if the check throws.
        streaming = option;
        if (option)
        {
            getConfiguration().checkLicensedFeature(
                    4, "streaming", -1);
            // check this after the previous check, so an error will be produced on Saxon-HE
            this.setRequiredContextItemType(NodeKindType.DOCUMENT);
        }
    }

    /// <summary>
    /// Determine whether streaming is enabled for this query
    /// </summary>
    /// <returns>true if streaming is enabled, false if not</returns>

    public override bool isStreaming()
    {
        return streaming;
    }

    /// <summary>
    ///  Compile a library module to create an executable that can be added to the configuration, used
    /// within this StaticQueryContext, and passed to other StaticQueryContexts.
    /// </summary>
    /// <param name="query">An XQuery library module notionally conforming to the XQuery grammar but
    /// with the body of each function option replaced by curly braces</param>
    public override void compileLibrary(string query)
    {
        // The licence check comes before any parsing work, so an unlicensed call fails before a
        // module is compiled.
        try
        {
            Configuration config = getConfiguration();
            getConfiguration().checkLicensedFeature(
                    4, "separate XQuery compilation", -1);

            Executable exec = makeExecutable();
            // The executable is given a function library list holding an
            // ExecutableFunctionLibrary, which lets calls in the module be bound against functions
            // of the executable.
            var list = new FunctionLibraryList();
            list.addFunctionLibrary(new ExecutableFunctionLibrary(config));
            exec.setFunctionLibrary(list);

            QueryLibrary lib = new QueryLibraryImpl(this);
            exec.setTopLevelPackage(lib.getPackageData());
            lib.setExecutable(exec);
            lib.setIsMainModule(false);
            // The library is parsed as an XQuery library module ("XQ"), with updating mode taken
            // from this context.
            var qp = (XQueryParser)config.newExpressionParser("XQ", isUpdating(), lib);
            var ci = getCodeInjector();
            if (ci != null) {
                qp.setCodeInjector(ci);
            }

            qp.parseLibraryModule(query, lib);
            // Function calls and variable references left unresolved during parsing are bound only
            // after the whole module has been read. This allows forward references.
            lib.bindUnboundFunctionCalls();
            lib.bindUnboundVariables();
            // The library is registered before the executable is fixed up, so it is visible
            // through getCompiledLibrary from this point on.
            compiledLibraries[lib.getModuleNamespace()] = lib;

            exec.fixupQueryModules(lib);
            exec.addQueryLibraryModule(lib);
        }
        catch (UncheckedXPathException ex)
        {
            // Unchecked exceptions raised during compilation are surfaced as the checked
            // XPathException.
            throw ex.getXPathException();
        }

    }


    /// <summary>
    ///  Compile a library module to create an executable that can be added to the configuration, used
    /// within this StaticQueryContext, and passed to other StaticQueryContexts.
    /// </summary>
    /// <param name="source">A Reader. This will be consumed completely (but not closed) by this method</param>

    public override void compileLibrary(TextReader source)
    {
        var buffer = new char[4096];
        var sb = new Ejava.lang.StringBuilder(4096);
        while (true)
        {
            // Reads in 4096-character chunks until the reader reports the end of the input. The
            // reader is not closed.
            int charRead = source.Read(buffer, 0, buffer.Length);
            if (isFinished(charRead))
            {
                break;
            }

            sb.append(buffer, 0, charRead);
        }

        compileLibrary(sb.ToString());
    }

    private bool isFinished(int indicator)
    {
        // TextReader.Read returns 0 at end of input; it does not return -1.
        return indicator == 0;
    }


    /// <summary>
    ///  Compile a library module to create an executable that can be added to the configuration, used
    /// within this StaticQueryContext, and passed to other StaticQueryContexts.
    /// </summary>
    /// <param name="source">An InputStream containing the source text of a query library module. The InputStream is consumed by this method but not closed.</param>
    /// <param name="encoding">The character set encoding of the file. May be null, in which case UTF-8 is assumed unless overridden by
    /// an encoding declaration in the query prolog. If specified, this encoding name overrides any
    /// encoding declaration in the query prolog.</param>
    public override void compileLibrary(Stream source, String encoding)
    {
        // When encoding is null, the reader falls back to UTF-8 or the prolog declaration.
        // Characters are checked against the configuration's validity rules.
        String q = QueryReader.readInputStream(source, encoding, getConfiguration().getValidCharacterChecker());
        compileLibrary(q);
    }

    public override QueryLibrary getCompiledLibrary(/*@Nullable*/ NamespaceUri @namespace) {
        // Returns null when no library has been compiled for the namespace.
        return MapUtils.Get(compiledLibraries, @namespace);
    }

    public override IEnumerable<QueryLibrary> getCompiledLibraries() {
        return compiledLibraries.Values;
    }
}
