using System.Collections.Generic;
using System.IO;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.regex;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Ejava.io;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej.expr.sort;
using TypeHierarchy = Saxon.Hej.type.TypeHierarchy;

namespace Saxon.Hej
{
    /// <summary>
    /// This class provides an interface used to isolate Saxon from platform dependencies.
    /// The interface is used to discover platform capabilities, and also provides access
    /// to platform services that might be implemented differently on different platforms.
    /// </summary>
    /// <remarks>
    /// The default implementation of this interface is for Java using JAXP. For .net
    /// there is a SaxonDotNet implementation that plugs in to Saxon-HE and identifies the platform
    /// as .NET.
    /// </remarks>
    public interface Platform
    {

        /// <summary>
        /// Initialize the config.
        /// </summary>
        void initialize(Configuration config);

        /// <summary>
        /// At most one of isJava and isDotNet is expected to be true.
        /// </summary>
        bool isJava();

        bool isDotNet();



        /// <summary>
        /// Get the platform version
        /// </summary>
        /// <returns>a string that forms part of the version string</returns>

        string getPlatformVersion();

        /// <summary>
        /// Get a string to use as a suffix in the product variant
        /// </summary>
        /// <returns>a string containing letters and digits, it may be empty</returns>
        string getPlatformSuffix();

        /// <summary>
        /// Used where path or line-ending handling differs on Windows.
        /// </summary>
        bool isWindows();

        /// <summary>
        /// Return an instance of DynamicLoader. This must be platform-appropriate: in an OSGi
        /// environment it must return an OSGiDynamicLoader; in a Java environment it must return
        /// either a default DynamicLoader, or a custom DynamicLoader selected on the basis of
        /// platform attributes.
        /// </summary>
        /// <returns></returns>

        IDynamicLoader getDefaultDynamicLoader();

        /// <summary>
        /// The default language and country come from the platform locale and are used by number
        /// formatting and collation.
        /// </summary>
        string getDefaultLanguage();

        string getDefaultCountry();

        /// <summary>
        /// Messages explaining failed lookups are added to messages; the result is null if the
        /// resource is not found.
        /// </summary>
        Stream locateResource(string filename, IList<string> messages);

        void showEmbeddedResources();

        /// <summary>
        /// Given a JAXP Source object, ascertain the absolute URI of the base resource represented
        /// by this Source object, bearing in mind that the source may be relative to a different
        /// base URI (this arises in the case of query modules, xsl:include, xsl:import, xsl:doc, etc.)
        /// </summary>
        /// <param name="source">the JAXP Source object. If null, the approach taken is platform dependent</param>
        /// <param name="options">parameters to use when parsing the source</param>
        /// <param name="config">the Saxon configuration</param>
        /// <returns>the ActiveSource, if an active source could be identified or constructed, else null</returns>

        ActiveSource resolveSource(Source source, ParseOptions options, Configuration config);

        /// <summary>
        /// The props hold the collation parameters taken from the URI.
        /// </summary>
        StringCollator makeCollation(Configuration config, Properties props, string uri);

        /// <summary>
        /// When false, comparisons must use the collator directly instead of collation keys.
        /// </summary>
        bool canReturnCollationKeys(StringCollator collation);

        bool hasICUCollator();

        bool hasICUNumberer();

        StringCollator makeUcaCollator(string uri, Configuration config);

        /// <summary>
        /// Warnings are appended to the supplied list instead of being thrown.
        /// </summary>
        RegularExpression compileRegularExpression(Configuration config, UnicodeString regex, string flags, string hostLanguage, IList<string> warnings);

        Saxon.Hej.type.ExternalObjectType getExternalObjectType(Configuration config, Saxon.Hej.om.NamespaceUri uri, string localName);

        string getInstallationDirectory(string edition, Configuration config);

        void registerAllBuiltInObjectModels(Configuration config);

        void setDefaultSAXParserFactory(Configuration config);

        /// <summary>
        /// Returns false if the static context is not acceptable for this platform.
        /// </summary>
        bool JAXPStaticContextCheck(RetainedStaticContext retainedStaticContext, StaticContext sc);

        ModuleURIResolver makeStandardModuleURIResolver(Configuration config);
    }
}
