using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.serialize;
using Saxon.Hej.style;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Saxon.Eej.config;

using StringTokenizer = Saxon.Ejava.util.StringTokenizer;
using Properties = Saxon.Ejava.util.Properties;
using DirectResourceResolver = Saxon.Callbacks.DirectResourceResolver;
using ResourceResolver = Saxon.Hej.lib.JJ_ResourceResolver;
using ResourceRequest = Saxon.Hej.lib.JJ_ResourceRequest;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.functions;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.serialize.charcode;
using Saxon.Hej.trans.rules;

namespace Saxon.Eej.serialize
{

	/// <summary>
	/// This class was originally part of the serializer; it is used for handling saxon:output elements
	/// in stylesheets.
	/// </summary>
	public class SerializerFactoryPE : SerializerFactory
	{

		/// <summary>
		/// Create a SerializerFactory
		/// </summary>
		/// <param name="config"> the Saxon configuration </param>
		/// 
		public SerializerFactoryPE(ProfessionalConfiguration config) : base(config)
		{
        }

		/// <summary>
		/// Create a serialization method object that represents standard methods such as xml, xhtml, html,
		/// and text, and whose behaviour is determined by the properties.
		/// Also allows (in Saxon-SA) a character map to be applied.
		/// </summary>
		/// <param name="method">          the serialization method </param>
		/// <param name="serProps"></param>
		/// <param name="pipe">             the pipeline configuration </param>
		/// <param name="characterMapExpander">
		///                       An expander used to expand xsl:use-character-map declarations </param>
		/// <param name="normalizer">
		///                       A ProxyReceiver that gets inserted at the start of the serialization pipeline </param>
		/// <param name="expandedResult">  </param>
		/// <param name="result">
		///                       original result </param>
		/// <returns> SequenceReceiver      a sequence receiver for the appropriate method </returns>
		/// <exception cref="XPathException">   If an error occurs while initializing this instance of the
		///                       Serializer </exception>
		/// <seealso cref="SequenceReceiver"/>
		/// 

		protected internal override SequenceReceiver createSaxonSerializationMethod(string method, SerializationProperties serProps, PipelineConfiguration pipe, CharacterMapExpander characterMapExpander, ProxyReceiver normalizer, ExpandedStreamResult expandedResult, Result result)
		{

            Properties details = serProps.getProperties();
            // Check the configuration is licensed to support this.
            pipe.getConfiguration().checkLicensedFeature(8, "custom serialization", -1);
            // The licence check above runs before the method name is examined, so an unlicensed
            // configuration fails even for an unknown method. Names are matched exactly and
            // case-sensitively.
            if ("Q{http://saxon.sf.net/}xquery".Equals(method))
			{
				XQueryEmitter xq = new XQueryEmitter();
				xq.setPipelineConfiguration(pipe);
                // A UnicodeWriterResult supplies its own writer. Otherwise the writer comes from
                // the expanded result, which also decides whether it is closed after use.
                if (result is UnicodeWriterResult)
                {
                    xq.setUnicodeWriter(((UnicodeWriterResult)result).getUnicodeWriter());
                }
                else
                {
                    xq.setUnicodeWriter(expandedResult.obtainUnicodeWriter());
                    xq.setMustClose(expandedResult.isMustCloseAfterUse());
                }
				// Overwrites whatever the stylesheet requested before the emitter reads the
				// properties, so this method never writes an XML declaration.
				details.setProperty("omit-xml-declaration", "yes");
				xq.setOutputProperties(details);
				// Only this branch goes through createXMLSerializer. The binary and JSON branches
				// return the emitter itself as the receiver.
				return createXMLSerializer(xq, serProps);
			}
			else if ("Q{http://saxon.sf.net/}base64Binary".Equals(method))
			{
				// The cast requires a StreamResult; any other Result type fails with
				// InvalidCastException.
				Emitter e = new Base64BinaryEmitter((StreamResult) result, pipe);
				details.setProperty("omit-xml-declaration", "yes");
				e.setOutputProperties(details);
				return e;
			}
			else if ("Q{http://saxon.sf.net/}hexBinary".Equals(method))
			{
				Emitter e = new HexBinaryEmitter((StreamResult) result, pipe);
				e.setPipelineConfiguration(pipe);
				details.setProperty("omit-xml-declaration", "yes");
				e.setOutputProperties(details);
				return e;
			}
			else if ("Q{http://saxon.sf.net/}xml-to-json".Equals(method))
			{
				// Obtains its writer the same way as the XQuery branch.
				Emitter tx = new TEXTEmitter();
				tx.setPipelineConfiguration(pipe);
                if (result is UnicodeWriterResult)
                {
                    tx.setUnicodeWriter(((UnicodeWriterResult)result).getUnicodeWriter());
                }
                else
                {
                    tx.setUnicodeWriter(expandedResult.obtainUnicodeWriter());
                    tx.setMustClose(expandedResult.isMustCloseAfterUse());
                }

				details.setProperty("omit-xml-declaration", "yes");
				tx.setOutputProperties(details);
				return tx;
			}
			else
			{
				// Reached for any method name not listed above.
				throw new XPathException("Unknown serialization method " + method).withErrorCode("SXCH0004");
			}
		}

		/// <summary>
		/// Make an HTML indenter (used on the emitter side of the serializer)
		/// </summary>
		/// <param name="next">           the next receiver in the pipeline </param>
		/// <param name="outputProperties">
		///                       the output properties </param>
		/// <returns> either an HTMLIndenter (if indent=yes) or a pass-through
		///         IdentityReceiver (otherwise) </returns>

		protected internal override ProxyReceiver newHTMLIndenter(Receiver next, Properties outputProperties)
		{
			// Always builds an indenter, whatever the indent setting. Properties are applied after
			// construction so that indent-spaces and line-length take effect.
			ProxyReceiver r = new HTMLIndenterPE(next, "html");
			r.setOutputProperties(outputProperties);
			return r;
		}

		/// <summary>
		/// Make an XHTML indenter (used on the emitter side of the serializer)
		/// </summary>
		/// <param name="next">           the next receiver in the pipeline </param>
		/// <param name="outputProperties">
		///                       the output properties </param>
		/// <returns> an HTMLIndenterPE </returns>

		protected internal override ProxyReceiver newXHTMLIndenter(Receiver next, Properties outputProperties)
		{
			string defaultMethod = "xhtml";
			string version = outputProperties.getProperty(SaxonOutputKeys.HTML_VERSION);
			// Any html-version starting with "5", such as "5" or "5.0", selects xhtml5. A null or
			// other value keeps xhtml.
			if (version != null && version.StartsWith("5", System.StringComparison.Ordinal))
			{
				defaultMethod = "xhtml5";
			}
			ProxyReceiver r = new HTMLIndenterPE(next, defaultMethod);
			r.setOutputProperties(outputProperties);
			return r;
		}

		/// <summary>
		/// Make an XML indenter (used on the emitter side of the serializer)
		/// </summary>
		/// <param name="next">           the next receiver in the pipeline </param>
		/// <param name="outputProperties">
		///                       the output properties </param>
		/// <returns> either an XMLIndenterPE or, for canonical output, an OuterNewlineInserter </returns>

		protected internal override ProxyReceiver newXMLIndenter(XMLEmitter next, Properties outputProperties)
		{
			string canonic = outputProperties.getProperty(SaxonOutputKeys.CANONICAL);
			// Only the exact untrimmed value "yes" matches. Canonical output gets no indentation,
			// only the newlines around top-level comments and PIs, and no output properties are
			// applied to that receiver.
			if ("yes".Equals(canonic))
			{
				return new OuterNewlineInserter(next);
			}
			ProxyReceiver r = new XMLIndenterPE(next);
			r.setOutputProperties(outputProperties);
			return r;
		}

		/// <summary>
		/// Make an XML Emitter, used on the output side of the pipeline
		/// </summary>
		/// <param name="properties"> serialization properties for the XML Emitter </param>
		/// <returns> the created emitter </returns>

		protected internal override Emitter newXMLEmitter(Properties properties)
		{
			XMLEmitter emitter = new XMLEmitter();
			string charRep = properties.getProperty(SaxonOutputKeys.CHARACTER_REPRESENTATION);
			// Trimmed so " decimal " still matches. Any other value leaves the emitter's own
			// generator in place, and escaping of non-ASCII is not turned on here.
			charRep = Whitespace.trim(charRep);
			if ("decimal".Equals(charRep))
			{
				emitter.setCharacterReferenceGenerator(DecimalCharacterReferenceGenerator.THE_INSTANCE);
			}
			return emitter;
		}

		/// <summary>
		/// Make an HTML emitter, used on the output side of the pipeline
		/// </summary>
		/// <param name="properties"> serialization properties for the HTML Emitter </param>
		/// <returns> the created emitter </returns>

		protected internal override Emitter newHTMLEmitter(Properties properties)
		{
			HTMLEmitter emitter;
			if (SaxonOutputKeys.isHtmlVersion5(properties))
			{
				emitter = new HTML50Emitter();
			}
			else
			{
				emitter = new HTML40Emitter();
			}
            setCharacterRepresention(emitter, properties);
            return emitter;
		}


		/// <summary>
		/// Make an attribute sorter (used on the emitter side of the serializer)
		/// </summary>
		/// <param name="next">           the next receiver in the pipeline </param>
		/// <param name="outputProperties">
		///                       the output properties </param>
		/// <returns> an AttributeSorter </returns>
		/// <exception cref="XPathException"> in a serialization error arises </exception>

		protected internal override ProxyReceiver newAttributeSorter(Receiver next, Properties outputProperties)
		{
			AttributeSorter sorter = new AttributeSorter(next);
			sorter.setOutputProperties(outputProperties);
			return sorter;
		}


		/// <summary>
		/// Make a namespace sorter (used on the emitter side of the serializer)
		/// </summary>
		/// <param name="next">           the next receiver in the pipeline </param>
		/// <param name="outputProperties">
		///                       the output properties </param>
		/// <returns> the next receiver, unchanged </returns>
		/// <exception cref="XPathException"> in a serialization error arises </exception>

		protected internal override Receiver newNamespaceSorter(Receiver next, Properties outputProperties)
		{
			// No namespace sorting stage is inserted; next is returned as is.
			return next;
		}

        /// <summary>
        /// The value is either "first;second" or a single token used for both parts. The first
        /// token chooses the character-reference style. The second matters only when the first is
        /// "entity", where it chooses the DECIMAL or HEX variant of HTMLEntityReferenceGenerator.
        /// </summary>
        private void setCharacterRepresention(XMLEmitter emitter, Properties properties)
        {
            string charRep = properties.getProperty(SaxonOutputKeys.CHARACTER_REPRESENTATION);
            // An absent property leaves the emitter's defaults untouched.
            if (charRep != null)
            {
                string arg0, arg1;
                int semicolon = charRep.IndexOf(';');
                if (semicolon < 0)
                {
                    arg0 = Whitespace.trim(charRep);
                    // With no semicolon, "decimal" gives arg0 = arg1 = "decimal".
                    arg1 = arg0;
                }
                else
                {
                    arg0 = Whitespace.trim(charRep.Substring(0, semicolon));
                    arg1 = Whitespace.trim(charRep.Substring(semicolon + 1));
                }
                // "native" in the second position becomes "entity". That is not "decimal", so with
                // a first token of "entity" the HEX variant is chosen.
                if ("native".Equals(arg1))
                {
                    arg1 = "entity";
                }
                // Any first token other than "native" turns on escaping of non-ASCII characters.
                if (!"native".Equals(arg0))
                {
                    emitter.setEscapeNonAscii(true);
                    if ("entity".Equals(arg0))
                    {
                        if ("decimal".Equals(arg1))
                        {
                            emitter.setCharacterReferenceGenerator(HTMLEntityReferenceGenerator.DECIMAL);
                        }
                        else
                        {
                            emitter.setCharacterReferenceGenerator(HTMLEntityReferenceGenerator.HEX);
                        }
                    }
                    else if ("decimal".Equals(arg0))
                    {
                        emitter.setCharacterReferenceGenerator(DecimalCharacterReferenceGenerator.THE_INSTANCE);
                    }
                    else
                    {
                        // Any unrecognised first token, such as "hex" or a misspelling, selects
                        // hexadecimal references.
                        emitter.setCharacterReferenceGenerator(HexCharacterReferenceGenerator.THE_INSTANCE);
                    }
                }
            }
        }


        /// <summary>
        /// Make an XHTML emitter, used on the output side of the pipeline
        /// </summary>
        /// <param name="properties"> serialization properties for the XHTML Emitter </param>
        /// <returns> the created emitter </returns>

        protected internal override Emitter newXHTMLEmitter(Properties properties)
		{

			XMLEmitter emitter;
			if (SaxonOutputKeys.isXhtmlHtmlVersion5(properties))
			{
				emitter = new XHTML5Emitter();
			}
			else
			{
				emitter = new XHTML1Emitter();
			}
            // HTML and XHTML share this parsing; the XML emitter handles only a plain "decimal"
            // value.
            setCharacterRepresention(emitter, properties);
			return emitter;
		}

		/// <summary>
		/// If a saxon:recognize-binary option is present in the serialization properties,
		/// wrap the ultimate receiver in a BinaryTextDecoder. Otherwise, return the receiver
		/// unchanged.
		/// </summary>
		/// <param name="next">      the Receiver to which the output should be sent. </param>
		/// <param name="properties"> the output serialization properties </param>
		/// <returns> either next or a new BinaryTextDecoder </returns>

		public override Receiver addTextOutputFilter(Receiver next, Properties properties)
		{
			// Only the exact value "yes" adds the decoder.
			if ("yes".Equals(properties.getProperty(SaxonOutputKeys.RECOGNIZE_BINARY)))
			{
				return new BinaryTextDecoder(next, properties);
			}
			return next;
		}

        /// <summary>
        /// Prepare another stylesheet for immediate application to the principal result destination.
        /// This is called only if the saxon:next-in-chain extension is present.
        /// 
        /// <para>This method is called before any output is produced to the current result output destination.
        /// It causes the following behaviour:</para>
        /// 
        /// <list type="number">
        /// <item><description>The external stylesheet is compiled immediately; but any static errors it contains
        /// will be notified on the error channel at the time the transformation is executed, not at the
        /// time prepareNextStylesheet is called.</description></item>
        /// 
        /// <item><description>A virtual output file is created corresponding to the principal output
        /// file that this serializer would otherwise write to. This is not physically written
        /// anywhere; it simply temporarily holds any data written to this principal output file.</description></item>
        /// 
        /// <item><description>The stylesheet is executed, taking its principal source and the principal
        /// output of this transformation as its inputs. The first output from this transformation
        /// will be serialized according to the rules of this transformation (the one from which
        /// saxon:next-in-chain was called), not the later one.</description></item>
        /// 
        /// <item><description>At the time the transformation completes, any temporary output written
        /// to the virtual output file will be discarded.</description></item>
        /// </list>
        /// </summary>
        /// <param name="pipe">    Pipeline configuration </param>
        /// <param name="href">    The URI of the secondary stylesheet, as written (unresolved). Note that in the serialization
        ///                environment we do not have access to the static base URI. The absolutized next-in-chain URI was passed to the <seealso cref="SerializerFactory#makeSerializer"/> method by
        ///                the run-time code of the next-in-chain instruction. </param>
        /// <param name="baseURI"> a URI that when resolved against href gives the absolute URI of the next stylesheet to be applied. This is typically the
        ///                static base URI of the next-in-chain instruction, but that information is not directly available to the serialization code. It may
        ///                be used for two purposes: firstly, for resolving the href, and secondly, for use as a key to index a cache of compiled stylesheets.
        ///                For the latter purpose, note that in a simple case the same chain of stylesheets may be run many times. The stylesheets at the end of the chain
        ///                are compiled afresh for each transformation, but any stylesheets defined earlier in the chain are cached, keyed
        ///                by their absolute URI. </param>
        /// <param name="result">  The result destination for the secondary transformation. That is, where this method writes its output. </param>
        /// <returns> a receiver to which the output of this transformation should subsequently be sent. </returns>
        /// <exception cref="XPathException"> if any failures occur </exception>
        /// <seealso cref="SerializerFactory#prepareNextStylesheet"/>
        public override SequenceReceiver prepareNextStylesheet(PipelineConfiguration pipe, string href, string baseURI, Result result)
        {
            Configuration config = pipe.getConfiguration();
            // The licence check comes before the cache lookup, so a cached stylesheet is never
            // reached without it.
            config.checkLicensedFeature(8, "saxon:next-in-chain", -1);
            PreparedStylesheet oldSheet = (PreparedStylesheet)pipe.getController().getExecutable();
            // A hit skips URI resolution and compilation entirely. A miss compiles and stores the
            // result under the same href and baseURI pair.
            PreparedStylesheet sheet = oldSheet.getCachedStylesheet(href, baseURI);

            if (sheet == null)
            {
                Source source;
                try
                {
                    ResourceRequest request = new ResourceRequest();
                    request.relativeUri = href;
                    try
                    {
                        // With no base URI the href is used unchanged, so a relative href stays
                        // relative when resolved.
                        if (baseURI == null)
                        {
                            request.uri = href;
                        }
                        else
                        {
                            request.baseUri = baseURI;
                            request.uri = ResolveURI.makeAbsolute(href, baseURI).ToString();
                        }
                    }
                    catch (System.UriFormatException e)
                    {
                        throw new XPathException("Cannot resolve URI supplied for next-in-chain", e);
                    }
                    // A TransformerException from resolution is converted to XPathException below.
                    source = request.resolve(new ResourceResolver[] { config.getResourceResolver(), new DirectResourceResolver(config) });
                }
                catch (Saxon.Ejavax.xml.transform.TransformerException err)
                {
                    throw XPathException.makeXPathException(err);
                }
                // The compiler settings start from the configuration's XSLT defaults, then take
                // its edition code and JIT setting.
                CompilerInfo info = new CompilerInfo(config.getDefaultXsltCompilerInfo());
                info.setTargetEdition(config.getEditionCode());
                info.setJustInTimeCompilation(config.isJITEnabled());
                sheet = Compilation.compileSingletonPackage(config, info, source);
                // Runs only after compilation succeeds, so a stylesheet that fails to compile is
                // never cached.
                oldSheet.putCachedStylesheet(href, baseURI, sheet);
            }
            // The result is written using the serialization properties declared by the chained
            // stylesheet, not those of the calling one.
            Receiver target = sheet.getConfiguration().getSerializerFactory()
                    .getReceiver(result, sheet.getDeclaredSerializationProperties(), pipe);
            Controller controller2 = sheet.newController();
            TransformerReceiver tr = new TransformerReceiver(controller2);
            // Initialised with a new, empty parameter set, so no stylesheet parameters are passed
            // on to the chained transformation.
            controller2.initializeController(new GlobalParameterSet());
            // The chained transformation sees the first transformation's base output URI as the
            // system ID of its input.
            tr.setSystemId(pipe.getController().getBaseOutputURI());
            // A separate PipelineConfiguration is built from pipe rather than sharing pipe itself.
            tr.setPipelineConfiguration(new PipelineConfiguration(pipe));
            tr.setDestination(target);
            // The caller writes into this normalizer, which sits in front of the
            // TransformerReceiver.
            return new SequenceNormalizerWithSpaceSeparator(tr);
        }

        /// <summary>
        /// Keys in the Saxon namespace are validated here and all other keys by the base class. An
        /// unlisted Saxon-namespace key is an error rather than being ignored. The returned value
        /// replaces the one supplied, so normalised forms take effect.
        /// </summary>
        public override string checkOutputProperty(string key, string value)
        {
            if (key.StartsWith("{http://saxon.sf.net/}", System.StringComparison.Ordinal))
            {
                switch (key)
                {
                    // Accepted without any value check or licence check.
                    case "{http://saxon.sf.net/}spec-version":
                    case "{http://saxon.sf.net/}parameter-document-base-uri":
                        // do nothing
                        break;

                    // The value is checked as yes/no, but no licence check is made.
                    case "{http://saxon.sf.net/}supply-source-locator":
                    case "{http://saxon.sf.net/}unfailing":
                        if (value != null)
                            value = checkYesOrNo(key, value);
                        break;

                    // A licence check only; the value itself is not validated.
                    case "{http://saxon.sf.net/}newline":
                    case "{http://saxon.sf.net/}next-in-chain":
                    case "{http://saxon.sf.net/}character-representation":
                    case "{http://saxon.sf.net/}next-in-chain-base-uri":
                    case "{http://saxon.sf.net/}property-order":
                    case "{http://saxon.sf.net/}internal-dtd-subset":
                        if (value != null)
                        {
                            checkExtensions(key);
                        }
                        break;

                    // A list of EQNames that may include "*".
                    case "{http://saxon.sf.net/}attribute-order":
                        if (value != null)
                        {
                            checkExtensions(key);
                            value = checkListOfEQNamesAllowingStar(key, value);
                        }
                        break;

                    case "{http://saxon.sf.net/}single-quotes":
                    case "{http://saxon.sf.net/}require-well-formed":
                    case "{http://saxon.sf.net/}recognize-binary":
                    case "{http://saxon.sf.net/}wrap-result-sequence":
                    case "{http://saxon.sf.net/}conditional-cdata":
                        if (value != null)
                        {
                            checkExtensions(key);
                            value = checkYesOrNo(key, value);
                        }
                        break;

                    case "{http://saxon.sf.net/}indent-spaces":
                    case "{http://saxon.sf.net/}line-length":
                        if (value != null)
                        {
                            checkExtensions(key);
                            // The check's result is discarded, so the value is returned exactly as
                            // supplied.
                            checkNonNegativeInteger(key, value);
                        }
                        break;

                    case "{http://saxon.sf.net/}double-space":
                        if (value != null)
                        {
                            checkExtensions(key);
                            // Unlike attribute-order, "*" is not allowed here; the check's result
                            // is likewise discarded.
                            checkListOfEQNames(key, value);
                        }
                        break;

                    default:
                        throw new XPathException("Unknown serialization parameter " + Err.wrap(key), "XQST0109");
                }
            }
            else
            {
                value = base.checkOutputProperty(key, value);
            }
            return value;
        }

        protected internal override void checkExtensions(string key)
        {
            // The key is included in the feature name so that a licence failure names the property
            // concerned.
            getConfiguration().checkLicensedFeature(8, "custom serialization " + key, -1);
        }

        /// <summary>
        /// The PropertyComparator class is used to compare two property elements
        /// with respect to the sort order required in accordance with the properties
        /// in the separator. See method <seealso cref="#getPropertySorter"/>
        /// </summary>
        private class PropertyComparator : Comparer<AtomicValue>
        {
            /// <summary>
            /// Position given to unlisted keys. Keys before the first "*" get 0, 1, 2 and so on;
            /// each "*" pushes later keys past this value.
            /// </summary>
            public const int MIDDLE_GROUND = 10000000;

            private IDictionary<string, int> knownKeys;

            public PropertyComparator(IDictionary<string, int> knownKeys)
            {
                this.knownKeys = knownKeys;
            }

            public int compare(AtomicValue n0, AtomicValue n1)
            {
                // Positions are never negative, so -1 marks a key absent from the list.
                int k0 = MapUtils.GetOrDefault(knownKeys, n0.getStringValue(), -1);
                int k1 = MapUtils.GetOrDefault(knownKeys, n1.getStringValue(), -1);
                if (k0 != -1)
                {
                    if (k1 == -1)
                    {
                        // keys with a defined order come first, in declaration order, then other keys in Unicode order
                        return k0.CompareTo(MIDDLE_GROUND);
                    }
                    return k0.CompareTo(k1);
                }
                else
                {
                    if (k1 != -1)
                    {
                        return MIDDLE_GROUND.CompareTo(k1);
                    }
                    // Two unlisted keys are ordered by ordinal string comparison, not by culture.
                    return string.Compare(n0.getStringValue(), n1.getStringValue(), System.StringComparison.Ordinal);
                }
            }

            public override int Compare(AtomicValue a, AtomicValue b) => compare(a, b);
        }

        protected internal override Comparer<AtomicValue> getPropertySorter(string propertyOrder)
        {
            int middleGround = PropertyComparator.MIDDLE_GROUND;
            IDictionary<string, int> orderedKeys = new Dictionary<string, int>();
            int order = 0;
            // Tokens are separated by space, tab, newline or carriage return, and the separators
            // are not returned.
            StringTokenizer tok = new StringTokenizer(propertyOrder, " \t\n\r", false);
            while (tok.hasMoreTokens())
            {
                string s = tok.nextToken();
                if (s.Equals("*"))
                {
                    // For "a b * z": a=0, b=1, z=10000002. Unlisted keys compare as 10000000, so
                    // they sort after b and before z.
                    order += middleGround;
                }
                else
                {
                    MapUtils.Put(orderedKeys, s, order++);
                }
            }
            return new PropertyComparator(orderedKeys);
        }
    }

}
