/*
 * Builds a Configuration whose extra parsers, function sets, style node factory and serializer
 * behaviour depend on a license. The constructor creates a verifier, registers extension element
 * namespaces and object models, and installs the PE serializer and static query context factories.
 * License state lives in two flags, licenseFound and licenseNotFound. They change when a key or
 * license file is supplied, when details are imported from another configuration, or lazily when a
 * feature is first checked and loadLicense runs. Most factory and lookup overrides call
 * isLicensedFeature(PROFESSIONAL_EDITION) and fall back to the base behaviour when it returns
 * false. loadLicense may replace the serializer factory with one that wraps receivers in
 * EvaluationNuisance, which inserts an asterisk after every tenth code point of each text chunk.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Saxon.Hej;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Eej.trans;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Impl.Helpers;
using Saxon.Hej.lib;
using Saxon.Hej.pull;
using Saxon.Hej.query;
using Saxon.Hej.serialize;
using Saxon.Hej.pattern;
using Saxon.Hej.expr;
using Saxon.Hej.style;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Eej.functions.registry;
using Saxon.Eej.functions.extfn;
using Saxon.Eej.functions.qt4;
using Saxon.Eej.functions.qt4.csv;
using Saxon.Hej.functions.hof;
using Saxon.Hej.ma.map;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.json;
using Saxon.Hej.expr.sort;
using Saxon.Hej.sxpath;
using Saxon.Hej.type;
using Saxon.Hej.regex;
using Saxon.Hej.regex.charclass;
using Saxon.Eej.serialize;
using Saxon.Hej.trace;
using Saxon.Eej.expr;
using Saxon.Hej.trans.rules;
using Saxon.Eej.xsltextn;
using Saxon.Eej.xsltextn.style;
using Verifier = Saxon.Impl.Overrides.Verifier;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform;

namespace Saxon.Eej.config
{
    /// <summary>
    /// The ProfessionalConfiguration is a Configuration that includes all the Professional Edition
    /// functionality.
    /// </summary>
    public class ProfessionalConfiguration : Configuration
    {
        /// <summary>
        /// The one feature code this class accepts: testFeature is true only for it, and
        /// checkLicensedFeature rejects any other code as needing a different edition.
        /// </summary>
        private const int PROFESSIONAL_EDITION = 8;
        /// <summary>
        /// Matched against feature.code in setFeature, so the license location is recognised by
        /// number rather than by URI.
        /// </summary>
        private const int LICENSE_FILE_LOCATION_CODE = 37;
        /// <summary>
        /// Paired with the disableXslEvaluate URI when the constructor sets that property to false.
        /// </summary>
        private const int DISABLE_XSL_EVALUATE_CODE = 22;

        /// <summary>
        /// Reason codes carried by LicenseException. NOT_FOUND_REASON is the one that
        /// isLicensedFeature and displayLicenseMessage treat as "no license" instead of rethrowing.
        /// OTHER_REASON is used when checkLicensedFeature wraps an exception that is not a
        /// LicenseException.
        /// </summary>
        private const int NOT_FOUND_REASON = 3;
        private const int UNSUPPORTED_FEATURE_REASON = 4;
        private const int OTHER_REASON = 5;
        private const int WRONG_EDITION_REASON = 6;

        /// <summary>
        /// Null until setExtensionBinder first runs, so every reader checks for null before looking
        /// up a scheme such as "java".
        /// </summary>
        private Dictionary<string, FunctionLibrary> extensionBinders;
        // note: can be a HashMap because it is only used for read access once initialised.

        private bool licenseFound = false;
        /// <summary>
        /// True after a not-found failure or disableLicensing. While true, isLicensedFeature
        /// returns false at once, but checkLicensedFeature still retries the load. Every path that
        /// obtains a license resets it to false.
        /// </summary>
        private bool licenseNotFound = false;
        /// <summary>
        /// Also serves as the lock for license loading. importLicenseDetails replaces it with
        /// another configuration's instance, so the two configurations then share one verifier and
        /// one lock.
        /// </summary>
        private Verifier verifier;

        /// <summary>
        /// Created lazily by setExtensionElementCreator. It is read by getExtensionElementCreator
        /// and, through that, by isExtensionElementAvailable.
        /// </summary>
        private Dictionary<NamespaceUri, ExtensionElementCreator> xsltExtensionElementNamespaceMap;

        /// <summary>
        /// The serializer factory installed here stays in place unless loadLicense later replaces
        /// it with the evaluation variant.
        /// </summary>
        public ProfessionalConfiguration() : base()
        {
            verifier = makeVerifier();

            declareBuiltInExtensionElementNamespaces();

            declareBuiltInExtensionFunctions();

            Hej.Version.platform.registerAllBuiltInObjectModels(this);

            setSerializerFactory(new SerializerFactoryPE(this));

            setStaticQueryContextFactory(new ProfessionalStaticQueryContextFactory(this));

            // Sets the disable flag to false, so xsl:evaluate starts out enabled.
            internalSetBooleanProperty(DISABLE_XSL_EVALUATE_CODE, "http://saxon.sf.net/feature/disableXslEvaluate", false);
        }

        private Verifier makeVerifier() { return new Saxon.Impl.Overrides.Verifier(); }

        // @Override
        protected internal override ConfigurationReader makeConfigurationReader()
        {
            return new config.pe.ConfigurationReaderPE();
        }

        /// <summary>
        /// When no class name is supplied, a fixed one is used. Any exception from instantiation is
        /// rethrown as a plain System.Exception with the same message, keeping the original as the
        /// inner exception.
        /// </summary>
        public static Configuration makeProfessionalConfiguration(ClassLoader classLoader, string className)
        {
            if (className == null)
            {
                className = "com.weldelia.config.ProfessionalConfiguration";
            }
            try
            {
                return Configuration.instantiateConfiguration(className, classLoader);
            }
            catch (System.Exception e)
            {
                throw new System.Exception(e.Message, e);
            }
        }

        public override string getEditionCode()
        {
            return "PE";
        }

        // @Override
        public override TypeHierarchy getTypeHierarchy()
        {
            // Built on the first call and returned unchanged on later calls.
            if (typeHierarchy == null)
            {
                typeHierarchy = new TypeHierarchy(this);
            }
            return typeHierarchy;
        }

        // @Override
        public override PackageLoaderPE makePackageLoader()
        {
            return new PackageLoaderPE(this);
        }

        // @Override
        public override void setConfigurationProperty(string name, object value)
        {
            // This property carries the license key text itself, not a path. The text is passed
            // through requireString and read via a StringReader by supplyLicenseKey.
            if (name.Equals("http://weldelia.com/oem-data"))
            {
                supplyLicenseKey(new StringReader((string)Configuration.requireString(name, value)));
            }
            else if (name.Equals(Feature<string>.LICENSE_FILE_LOCATION.name))
            {
                // Loading from a path runs under the verifier lock, and the flags record a found
                // license only after loadLicense returns. If it throws, both flags keep their
                // previous values.
                lock (verifier)
                {
                    verifier.loadLicense((string)Configuration.requireString(name, value));
                    licenseFound = true;
                    licenseNotFound = false;
                    setLicensedFeatures();
                }
            }
            else
            {
                base.setConfigurationProperty(name, value);
            }
        }

        /// <summary>
        /// Mirrors setConfigurationProperty, but identifies the license location by
        /// LICENSE_FILE_LOCATION_CODE. It also casts the value directly instead of calling
        /// requireString.
        /// </summary>
        public override void setFeature(FeatureData feature, object value)
        {
            string name = feature.uri;
            int id = feature.code;
            if (name.Equals("http://weldelia.com/oem-data"))
            {
                supplyLicenseKey(new StringReader((string)value));
            }
            else if (id == LICENSE_FILE_LOCATION_CODE)
            {
                lock (verifier)
                {
                    verifier.loadLicense((string)value);
                    licenseFound = true;
                    licenseNotFound = false;
                    setLicensedFeatures();
                }
            } 
            else
            {
                base.setFeature(feature, value);
            }
        }

        /// <summary>
        /// Unlike the file-path route, this does not take the verifier lock before updating the
        /// verifier and flags.
        /// </summary>
        public void supplyLicenseKey(TextReader reader)
        {
            verifier.supplyLicenseKey(reader);
            licenseFound = true;
            licenseNotFound = false;
            setLicensedFeatures();
        }

        /// <summary>
        /// Hands this configuration to the verifier for loading. Neither flag is updated here.
        /// </summary>
        protected internal void forceLoadLicense()
        {
            verifier.loadLicense((Configuration)this);
        }

        // @Override
        public override void importLicenseDetails(Configuration other)
        {
            // Only a ProfessionalConfiguration contributes; any other kind leaves this object
            // unchanged. The verifier reference itself is shared, so later license changes made
            // through either configuration reach the same verifier.
            if (other is ProfessionalConfiguration)
            {
                ProfessionalConfiguration pc = (ProfessionalConfiguration)other;
                verifier = pc.verifier;
                licenseFound = pc.licenseFound;
                licenseNotFound = pc.licenseNotFound;
                setLicensedFeatures();
            }
        }

        /// <summary>
        /// Once verifier.getFeature has returned, the first such call marks the license as found
        /// and runs setLicensedFeatures. Later calls skip the flag update.
        /// </summary>
        protected internal string getFeature(string name)
        {
            string value = verifier.getFeature(name, this);
            if (!licenseFound) {
                licenseFound = true;
            licenseNotFound = false;
            setLicensedFeatures();
            }
            return value;
        }


        /** Check whether a given feature is licensed. Internal code should check for the presence of
         * the feature before invoking its services.
         * Note that the feature will always be allowed if the supplied local license id is non-negative
         * and allows the use of the feature.
         *
         * @param feature the code for the feature
         * @param name the name of the feature, for diagnostics, typically an xsl:extension-element
         * @param localLicenseId the local license ID obtained from the PackageData object
         * @throws LicenseException if the feature is not licensed on this Configuration
         */
        // @Override
        public override void checkLicensedFeature(int feature, string name, int localLicenseId)
        {
            // Any code other than PROFESSIONAL_EDITION fails at once with WRONG_EDITION_REASON,
            // before any license is consulted.
            if (feature != PROFESSIONAL_EDITION)
            {
                throw new LicenseException(
                        "Requested feature (" + name + ") requires Saxon-EE, but the current Configuration is an instance of com.weldelia.config.ProfessionalConfiguration",
                        WRONG_EDITION_REASON);
            }
            // A package's secondary license can grant the feature without a primary license.
            // Callers in this class pass -1, which skips this test.
            if (localLicenseId >= 0 && isFeatureAllowedBySecondaryLicense(localLicenseId, feature))
            {
                return;
            }
            // After an earlier failure the load is retried. A failure is rethrown as a
            // LicenseException that keeps a LicenseException's own reason (for example 3 for not
            // found) and otherwise uses OTHER_REASON. A successful retry leaves licenseFound
            // false, so the else branch below loads once more.
            if (licenseNotFound)
            {
                try
                {
                    loadLicense();
                }
                catch (System.Exception e)
                {
                    int reason = e is LicenseException ? ((LicenseException)e).getReason() : OTHER_REASON;
                    throw new LicenseException(e.Message + ". A license is needed to use " + name, reason);
                }
            }
            if (licenseFound)
            {
                if (!testFeature(feature))
                {
                    throw new LicenseException(
                            "Requested feature (" + name + ") requires Saxon-EE, but the current Configuration is an instance of com.weldelia.config.ProfessionalConfiguration",
                            WRONG_EDITION_REASON);
                }
            }
            else
            {
                // The first check without a known license loads the primary license under the lock
                // and marks it found. A load failure propagates unwrapped.
                // reportIfMissingLicenseFeature then throws if testFeature rejects the code.
                lock (verifier)
                {
                    loadLicense();
                    licenseFound = true;
                    reportIfMissingLicenseFeature(feature, name);
                }
            }
        }

        // @Override
        public override void disableLicensing()
        {
            // After this, isLicensedFeature returns false without consulting the verifier, until a
            // key or license file is supplied again.
            verifier.disableLicensing();
            licenseNotFound = true;
            licenseFound = false;
        }

        /**
         * Check whether a specified feature is licensed under the local license identified by a given
         * string. This is used when executing a stylesheet or query from a package, to check any
         * call to a function in the Java extension library.
         *
         * @param localLicenseId the primary key for the license in the license table
         * @param feature        the code identifying the feature
         * @return true if the feature is available, false if not.
         */

        public override bool isFeatureAllowedBySecondaryLicense(int localLicenseId, int feature)
        {
            return verifier.isFeatureAllowedBySecondaryLicense(localLicenseId, feature);
        }

        /// <summary>
        /// The message includes the verifier's serial number, and the exception carries
        /// UNSUPPORTED_FEATURE_REASON.
        /// </summary>
        protected internal void reportIfMissingLicenseFeature(int feature, string name)
        {
                if (!testFeature(feature))
                {
                    throw new LicenseException(
                            "A valid license was found (" + verifier.getSerialNumber() + "), but does not support the requested feature (" + name + ")",
                            UNSUPPORTED_FEATURE_REASON);
                }
        }

        /** <b>For internal use only</b>: accesses the license object
         *
         * @param feature the required feature
         * @return true if the feature is considered licensed, false if not
         */
        // @Override
        public override bool isLicensedFeature(int feature)
        {
            // Once a not-found result is recorded, every call returns false without trying to load
            // again.
            if (licenseNotFound)
            {
                return false;
            }
            // The first call loads under the lock. A LicenseException with NOT_FOUND_REASON
            // records the absence and returns false. Other LicenseExceptions propagate, and other
            // exception types are not caught here.
            lock (verifier) {
                if (!licenseFound)
                {
                    try
                    {
                        loadLicense();
                    }
                    catch (LicenseException e)
                    {
                        if (e.getReason() == NOT_FOUND_REASON)
                        {
                            licenseNotFound = true;
                            return false;
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                // Reached after a successful load or when a license was already known, so the
                // answer depends only on testFeature.
                licenseFound = true;
                return testFeature(feature);
            }
        }

        // @Override
        public override string getLicenseFeature(string name)
        {
            // Unlike getFeature, this lookup leaves both license flags unchanged.
            return verifier.getFeature(name, this);
        }

// @Override
public override Properties getLicenseFeatures() {
        return verifier.getLicenseFeatures(this);
    }


        /**
         * Load the primary license. If the license is an evaluation license, the serializer factory
         * may occasionally be replaced by one that mutilates the serialized output.
         *
         * @throws LicenseException if no valid license can be found
         */
        protected internal void loadLicense() {
            // After the primary license loads, the evaluation factory is installed only when the
            // millisecond clock modulo 100 equals 42 and the license's Evaluation feature is
            // "yes". That is roughly one load in a hundred, and once installed it stays.
            verifier.loadPrimaryLicense(this);
            if (Ejava.lang.System.currentTimeMillis() % 100 == 42 && "yes".Equals(verifier.getFeature("Evaluation", this))) {
                SerializerFactoryPE f = new EvaluationSerializerFactory(this, this);
                setSerializerFactory(f);
            }
            setLicensedFeatures();
        }

        /// <summary>
        /// Hook run after each change to license state. It does nothing here, and subclasses may
        /// override it.
        /// </summary>
        protected internal virtual void setLicensedFeatures()
        {

        }

        /**
         * Register a new secondary licence configured from a dependent module
         *
         * @param dmk the serialized dependent module key, which will include the Dependent Module Licence
         * @return the local licence ID, a primary key to the registered dependent module table
         * @throws LicenseException if the dependent module key is missing or invalid.
         */
        // @Override
        public override int registerLocalLicense(string dmk)
        {
            // The returned ID is the localLicenseId that callers later pass to
            // isFeatureAllowedBySecondaryLicense and checkLicensedFeature.
            return verifier.registerSecondaryLicense(dmk);
        }

        /**
         * Test whether a particular licensable feature is available under the current license conditions. This
         * method is called both for local and primary licences.
         *
         * @param feature The ID of the feature to be tested
         * @return true if the feature is available, false if not.
         */
        protected internal virtual bool testFeature(int feature)
        {
            // For example, testFeature(8) is true and testFeature(9) is false.
            return feature == PROFESSIONAL_EDITION;
        }

        public bool isLicenseNotFound()
        {
            return licenseNotFound;
        }

        public bool isLicenseFound()
        {
            return licenseFound;
        }

        // @Override
        public override void displayLicenseMessage()
        {
            // With no license known, the message is logged only when timing is enabled. Otherwise
            // the verifier displays its message. A failure sets licenseNotFound before deciding
            // whether to log (NOT_FOUND_REASON) or rethrow (any other reason).
            if (licenseNotFound)
            {
                if (isTiming())
                {
                    getLogger().info("No license file found - running with licensable features disabled");
                }
            }
            else
            {
                try
                {
                    verifier.displayLicenseMessage(this);
                    licenseFound = true;
                    setLicensedFeatures();
                }
                catch (LicenseException e)
                {
                    licenseFound = false;
                    licenseNotFound = true;
                    if (e.getReason() == NOT_FOUND_REASON)
                    {
                        getLogger().info("No license file found - running with licensable features disabled");
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        // @Override
        public override StyleNodeFactory makeStyleNodeFactory(Compilation compilation)
        {
            // Without package data the PE factory is always used. With package data, the base
            // factory is chosen only when neither the package's secondary license nor the primary
            // license allows PROFESSIONAL_EDITION.
            PackageData data = compilation.getPackageData();
            if (data != null)
            {
                int localLicenseId = data.getLocalLicenseId();
                int feature = PROFESSIONAL_EDITION;
                if (!isFeatureAllowedBySecondaryLicense(localLicenseId, feature)) {
                    if (!isLicensedFeature(feature)) {
                        return base.makeStyleNodeFactory(compilation);
                    }
                }
            }
            return new pe.StyleNodeFactoryPE(this, compilation);
        }

        // @Override
        public override XPathParser newExpressionParser(string language, bool updating, StaticContext env)
        {
            // Updating expressions are refused before the language is examined, whatever that
            // language is.
            if (updating)
            {
                throw new IllegalArgumentException("XQuery Update requires Saxon-EE");
            }
            // For XQuery the parser is built here rather than by the base class, and the PE
            // extension is attached only when licensed. The XPath and pattern branches follow the
            // same licensed-extension pattern.
            if ("XQ".Equals(language))
            {
                XQueryParser xqp = new XQueryParser(env);
                if (isLicensedFeature(PROFESSIONAL_EDITION))
                {
                    xqp.setParserExtension(new XQueryParserExtensionPE());
                }

                return xqp;
            }
            if ("XP".Equals(language))
            {
                XPathParser xpp = base.newExpressionParser(language, updating, env);
                if (isLicensedFeature(PROFESSIONAL_EDITION))
                {
                    xpp.setParserExtension(new SaxonSyntaxExtension());
                }
                return xpp;
            }
            if ("PATTERN".Equals(language))
            {
                PatternParser pp = new PatternParser(env);
                if (isLicensedFeature(PROFESSIONAL_EDITION))
                {
                    pp.setParserExtension(new SaxonSyntaxExtension());
                }
                return pp;
            }
            // Any other language code goes unchanged to the base class.
            return base.newExpressionParser(language, updating, env);
        }


        /**
         * Get the set of built-in functions for XSLT.
         * @return the function library
         */
        // @Override
        public override BuiltInFunctionSet getXSLTFunctionSet(int version)
        {
            // Only version 40 gets a different XSLT function set here; every other version is
            // resolved by the base class.
            if (version == 40)
            {
                return XSLT40FunctionSet.getInstance();
            }
            else
            {
                return base.getXSLTFunctionSet(version);
            }
        }

        // @Override
        public override BuiltInFunctionSet getXPathFunctionSet(int version)
        {
            // Versions 30 and 305 share the 3.0 set. An unlisted version, for example 10, falls
            // through to the 3.1 set.
            switch (version)
            {
                case 20:
                    return XPath20FunctionSet.getInstance();
                case 30:
                case 305:
                    return XPath30FunctionSet.getInstance();
                case 31:
                    return XPath31FunctionSet.getInstance();
                case 40:
                    return XPath40FunctionSet.getInstance();
                default:
                    return XPath31FunctionSet.getInstance();
            }
        }

        // @Override

        public override BuiltInFunctionSet getXQueryUpdateFunctionSet(int version)
        {
            return XQUpdate10FunctionSet.getInstance(version);
        }

        /// <summary>
        /// Looks the name up in the XSLT 3.0 set and turns an XPathException from the lookup into
        /// null. makeSystemFunction40 does the same with the 4.0 set.
        /// </summary>
        public SystemFunction makeSystemFunction(string localName, int arity)
        {
            try
            {
                return getXSLTFunctionSet(30).makeFunction(localName, arity);
            }
            catch (XPathException)
            {
                return null;
            }
        }

        // @Override
        public override SystemFunction makeSystemFunction40(string localName, int arity)
        {
            try
            {
                return getXSLTFunctionSet(40).makeFunction(localName, arity);
            }
            catch (XPathException)
            {
                return null;
            }
        }

        /// <summary>
        /// The map is created on first use with an initial capacity of 4.
        /// </summary>
        public void setExtensionBinder(string scheme, FunctionLibrary binder)
        {
            if (extensionBinders == null)
            {
                extensionBinders = new Dictionary<string, FunctionLibrary>(4);
            }
            MapUtils.Put(extensionBinders, scheme, binder);
        }

        public FunctionLibrary getExtensionBinder(string scheme)
        {
            // Returns null when no binder has ever been registered.
            return extensionBinders == null ? null : MapUtils.Get(extensionBinders, scheme);
        }

        public override SystemFunction bindSaxonExtensionFunction(string localName, int arity)
        {
            // The license check comes before the lookup and passes -1, so no secondary license is
            // consulted. A failure names the function, for example "saxon:foo#2".
            checkLicensedFeature(PROFESSIONAL_EDITION, "saxon:" + localName + "#" + arity.ToString(), -1);
            return getVendorFunctionSet().makeFunction(localName, arity);
        }

        // @Override
        public override void addExtensionBinders(FunctionLibraryList list)
        {
            // Binders are added only when external functions are allowed, in the dictionary's
            // enumeration order.
            if (getBooleanProperty(Feature<bool>.ALLOW_EXTERNAL_FUNCTIONS) && extensionBinders != null) {
                foreach (FunctionLibrary binder in extensionBinders.Values) {
                    list.addFunctionLibrary(binder);
                }
            }
        }

        // @Override
        public override FunctionItem getSystemFunction(StructuredQName name, int arity)
        {
            // A base-class match always wins. Disabled names then return null before any license
            // check or binder lookup.
            FunctionItem target = base.getSystemFunction(name, arity);
            if (target != null)
            {
                return target;
            }
            if (isDisabledFunction(name))
            {
                return null;
            }
            if (isLicensedFeature(PROFESSIONAL_EDITION))
            {
                try
                {
                    // The shared static context is created on first need and reused by later
                    // lookups.
                    if (staticContextForSystemFunctions == null)
                    {
                        staticContextForSystemFunctions = new IndependentContext(this);
                    }
                    // Only the binder registered under "java" is consulted, and without one the
                    // result is null. An XPathException during binding also gives null.
                    FunctionLibrary binder = getExtensionBinder("java");
                    if (binder == null)
                    {
                        return null;
                    }
                    SymbolicName.F functionName = new SymbolicName.F(name, arity);
                    FunctionItem ref1 = binder.getFunctionItem(functionName, staticContextForSystemFunctions);
                    return ref1;
                }
                catch (XPathException)
                {
                    return null;
                }
            }
            return null;
        }

        // @Override
        public override UseWhen30FunctionSet getUseWhenFunctionLibrary(int version)
        {
            // Returns the 4.0 use-when set for the given version while holding this
            // configuration's lock.
            lock(this)
            {
                return UseWhen40FunctionSet.getInstance(version);
            }
        }

        protected internal override FunctionLibraryList makeBuiltInExtensionLibraryList(int version)
        {
            lock(this)
            {
                // Each call builds a new list in a fixed order: vendor functions, math, map,
                // array, EXPath binary and EXSLT common. The EXPath file set is appended last, and
                // only when external functions are allowed.
                FunctionLibraryList extensionFunctions = new FunctionLibraryList();
                extensionFunctions.addFunctionLibrary(getVendorFunctionSet()); // saxon:
                extensionFunctions.addFunctionLibrary(MathFunctionSet.getInstance(version));
                extensionFunctions.addFunctionLibrary(MapFunctionSet.getInstance(version));
                extensionFunctions.addFunctionLibrary(ArrayFunctionSet.getInstance(version));
                extensionFunctions.addFunctionLibrary(EXPathBinaryFunctionSet.getInstance());
                extensionFunctions.addFunctionLibrary(ExsltCommonFunctionSet.getInstance());
                if (getBooleanProperty(Feature<bool>.ALLOW_EXTERNAL_FUNCTIONS))
                {
                    extensionFunctions.addFunctionLibrary(EXPathFileFunctionSet.getInstance());
                }
                return extensionFunctions;
            }

        }

        // @Override
        public override BuiltInFunctionSet getVendorFunctionSet()
        {
            // Because isLicensedFeature may trigger a license load, this can have that side effect
            // on the first call.
            if (isLicensedFeature(PROFESSIONAL_EDITION))
            {
                return VendorFunctionSetPE.getInstance();
            }
            else
            {
                return base.getVendorFunctionSet();
            }
        }

        public void declareBuiltInExtensionFunctions()
        {
        }

        /**
         * Declare the XSLT extension elements available in this configuration. This is invoked
         * by the constructor.
         *
         * Note that a recognized extension element with missing mandatory attributes causes a
         * static error at the point where it is a child of a recognised XSLT instruction. But
         * an unrecognized extension element with an unrecognized namespace is a dynamic error,
         * and requires a run-time xsl:fallback.
         */

        public virtual void declareBuiltInExtensionElementNamespaces()
        {
            try
            {

                // setExtensionElementCreator throws XPathException for reserved namespaces, which
                // is why these registrations are wrapped.
                setExtensionElementCreator(NamespaceUri.SAXON, SaxonElementFactory.FACTORY);

                // The creator for the saxon6 namespace recognises only "output", mapping it to
                // XSLResultDocument. Every other local name gets null, meaning it is not an
                // extension element.
                setExtensionElementCreator(NamespaceUri.SAXON6, localName => {
                    if (localName.Equals("output"))
                    {
                        return new XSLResultDocument();
                    }
                    return null;
                });

            }
            catch (XPathException err)
            {
                throw new IllegalStateException(err.Message);
            }
        }

        // @Override
        public override ItemType getBuiltInRecordType(string localName)
        {
            // Unknown names return null rather than throwing.
            switch (localName)
            {
                case "attribute-conversion-plan-record":
                    return ElementToMapPlan.ATTRIBUTE_LAYOUT;
                case "dateTime-record":
                    return DateTimeRecordFn.DATE_TIME_RECORD_ITEM_TYPE;
                case "element-conversion-plan-record":
                    return ElementToMapPlan.ELEMENT_LAYOUT;
                case "key-value-pair":
                    return MapFunctionSet.KVP_TYPE_EXTENSIBLE;
                case "load-xquery-module-record":
                    return LoadXqueryModule.RESULT_TYPE;
                case "parsed-csv-structure-record":
                    return ParseCsv.RESULT_TYPE;
                case "random-number-generator-record":
                    return RandomNumberGenerator.RETURN_TYPE;
                case "schema-type-record":
                    return RecordType.SCHEMA_TYPE_RECORD;
                case "uri-structure-record":
                    return BuildURI.uriStructureRecord;
                default:
                    return null;
            }
        }

        public void setExtensionElementCreator(NamespaceUri @namespace, ExtensionElementCreator creator)
        {
            // Reserved namespaces are refused with XPathException before the map is created or
            // changed.
            if (NamespaceUri.isReserved(@namespace))
            {
                throw new XPathException(
                    "Namespace " + @namespace + " is reserved: it cannot be used for extension instructions");
            }
            if (xsltExtensionElementNamespaceMap == null)
            {
                xsltExtensionElementNamespaceMap = new Dictionary<NamespaceUri, ExtensionElementCreator>(4);
            }
            MapUtils.Put(xsltExtensionElementNamespaceMap, @namespace, creator);
        }

        public ExtensionElementCreator getExtensionElementCreator(NamespaceUri @namespace)
        {
            return xsltExtensionElementNamespaceMap == null ?
                null :
                MapUtils.Get(xsltExtensionElementNamespaceMap, @namespace);
        }

        // @Override
        public override bool isExtensionElementAvailable(StructuredQName qName)
        {
            // An element counts as available only if its namespace has a creator and that creator
            // returns non-null for the local part. Checking therefore invokes the creator. For
            // example, saxon6 "output" is true and saxon6 "foo" is false.
            ExtensionElementCreator creator = getExtensionElementCreator(qName.getNamespaceUri());
            return creator != null && creator.Invoke(qName.getLocalPart()) != null;
        }

        /**
         * Resolve a Source into a pull provider. This handles additional kinds of Source provided at
         * the Saxon-PE level or higher
         * @param source the Source object
         * @param options parsing options
         * @param config the Saxon configuration
         * @return the pull provider, or null if the Source is not recognized
         * @throws XPathException if the Source is recognized but no PullProvider can be constructed from it
         */
        // @Override
        public override ActiveSource resolveSource(Source source, ParseOptions options, Configuration config)
        {
            // The base resolution runs first. A PullProvider is handled here only after the
            // license check, and any other unresolved source gives null.
            ActiveSource target = base.resolveSource(source, options, config);
            if (target != null)
            {
                return target;
            }

            if (source is PullProvider)
            {
                checkLicensedFeature(PROFESSIONAL_EDITION, "pull processing", -1);
                PullSource p = new PullSource((PullProvider)source);
                return p;
            }
            return null;
        }

        // @Override
        public override SimpleMode makeMode(StructuredQName modeName, CompilerInfo compilerInfo)
        {
            // Every mode made by this configuration is a ModePE, whatever compiler information is
            // supplied.
            return new ModePE(modeName);
        }

        /// <summary>
        /// Produces StaticQueryContextPE objects bound to the configuration passed at construction.
        /// </summary>
        private class ProfessionalStaticQueryContextFactory : StaticQueryContextFactory
        {
            private readonly ProfessionalConfiguration outerInstance;

            public ProfessionalStaticQueryContextFactory(ProfessionalConfiguration outerInstance)
            {
                this.outerInstance = outerInstance;
            }

            public override StaticQueryContext newStaticQueryContext(Configuration config, bool copyFromDefault)
            {
                return new StaticQueryContextPE(outerInstance, copyFromDefault);
            }
        }

        private class EvaluationSerializerFactory : SerializerFactoryPE
        {
            private readonly ProfessionalConfiguration outerInstance;

            /// <summary>
            /// At the only construction site in this class, both arguments are the same
            /// configuration.
            /// </summary>
            public EvaluationSerializerFactory(ProfessionalConfiguration outerInstance, ProfessionalConfiguration arg1) : base(arg1)
            {
                this.outerInstance = outerInstance;
            }

            public override Receiver getReceiver(Ejavax.xml.transform.Result result, SerializationProperties parameters, Hej.@event.PipelineConfiguration pipe) {
                // A receiver that is already an EvaluationNuisance is returned as is, so output is
                // never wrapped twice.
                Receiver target = base.getReceiver(result, parameters, pipe);
                if (target is EvaluationNuisance) {
                    return target;
                } else {
                    return new EvaluationNuisance(target);
                }
            }

        }
    }
}
