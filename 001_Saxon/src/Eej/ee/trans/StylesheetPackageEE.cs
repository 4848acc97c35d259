/*
 * Extends a stylesheet package with a switch that turns off streaming, a just-in-time compilation
 * flag, and export of the package as a package element. The public export checks the license,
 * creates fresh id maps for components and packages, and calls the private recursive export. That
 * export writes attributes, then each used package not yet numbered, then schemas, components,
 * keys, accumulators, output definitions, character maps, whitespace rules and decimal formats.
 * Finally the presenter is closed. A message recorded by markNonExportable makes every later
 * export fail.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.extfn.js;
using Saxon.Eej.ee.schema;
using Saxon.Ejava.util;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.accum;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.serialize;
using Saxon.Hej.style;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Version = Saxon.Hej.Version;

namespace Saxon.Eej.ee.trans
{

    /**
     * An EE-specific implementation of a stylesheet package
     */

    public class StylesheetPackageEE : StylesheetPackage
    {

        /// <summary>
        /// Set by setFallbackToNonStreaming and never cleared by this class.
        /// </summary>
        private bool fallbackToNonStreaming = false;
        private bool justInTimeCompilation = false;
        /// <summary>
        /// When non-null, export refuses to run and reports this message with errorCodeOnExport.
        /// </summary>
        private string errorMessageOnExport = null;
        private string errorCodeOnExport = null;

        public StylesheetPackageEE(Configuration config)
            : base(config)
        {
            
        }

        public override void setFallbackToNonStreaming()
        {
            // Only modes and accumulators present at the time of the call are switched off; the
            // flag is set last so that isFallbackToNonStreaming reports the switch.
            foreach (Mode mode in getRuleManager().getAllNamedModes()) {
                mode.setStreamable(false);
            }
            getRuleManager().getUnnamedMode().setStreamable(false);
            foreach (Accumulator acc in getAccumulatorRegistry().getAllAccumulators()) {
                acc.setDeclaredStreamable(false);
            }
            fallbackToNonStreaming = true;
        }

        /**
         * Ask whether streaming has been switched off for this package, so that modes and
         * accumulators are processed without streaming.
         *
         * @return true if fallback to non-streaming execution has been requested
         */
        public override bool isFallbackToNonStreaming()
        {
            return fallbackToNonStreaming;
        }

        /**
         * Ask whether template rules in this package are compiled just in time, that is,
         * when they are first needed.
         *
         * @return true if just-in-time compilation is enabled
         */
        public override bool isJustInTimeCompilation()
        {
            return justInTimeCompilation;
        }
        public override void setJustInTimeCompilation(bool justInTimeCompilation)
        {
            this.justInTimeCompilation = justInTimeCompilation;
        }
        /// <summary>
        /// A later call replaces the earlier message and code; the check happens at the start of
        /// each package export, nested dependency exports included.
        /// </summary>
        public override void markNonExportable(string message, string errorCode)
        {
            errorMessageOnExport = message;
            errorCodeOnExport = errorCode;
        }

        /**
         * Export a stylesheet package to a destination defined by an ExpressionPresenter.
         *
         * @param presenter the ExpressionPresenter. The destination output destination must have been opened
         *                  by the caller
         * @throws Saxon.Hej.trans.XPathException if writing the file fails for any reason
         */

        public override void export(ExpressionPresenter presenter)
        {
            // The license check comes before anything is written, so an unlicensed call leaves the
            // presenter untouched.
            if (!config.isLicensedFeature(Configuration.LicenseFeature.ENTERPRISE_XSLT))
            {
                throw new XPathException(
                        "Exporting a package requires a Saxon-EE license");
            }

            presenter.setDefaultNamespace(NamespaceUri.SAXON_XSLT_EXPORT);
            ExpressionPresenter.ExportOptions options = presenter.getOptions();
            // New maps are made on each call, so numbering restarts with every export; the top
            // package gets id 0, and the recursive export relies on finding itself in packageMap.
            options.componentMap = new Dictionary<Component, int>();
            options.packageMap = new Dictionary<StylesheetPackage, int>();
            options.packageMap.Put(this, 0);
            export(presenter, true);
            // This method closes the presenter, so the caller opens it but must not write to it
            // after the call.
            presenter.close();
        }

        protected internal override void addIxslFunctionLibrary(FunctionLibraryList functionLibrary)
        {
            functionLibrary.addFunctionLibrary(IXSLFunctionSet.getInstance());
            // Each IXSL variant is paired with a JavaScript function library in the same list.
            functionLibrary.addFunctionLibrary(new JSFunctionLibrary());
        }

        protected internal override void addIxsl3FunctionLibrary(FunctionLibraryList functionLibrary)
        {
            functionLibrary.addFunctionLibrary(IXSL3FunctionSet.getInstance());
            functionLibrary.addFunctionLibrary(new JSFunctionLibrary());
        }

        protected internal override void addStubFunctionLibrary(FunctionLibrary stubFunctions)
        {
            // Stub functions go into the package's own function library, not into a list supplied
            // by the caller.
            getFunctionLibrary().addFunctionLibrary(stubFunctions);
        }

        private void export(ExpressionPresenter presenter, bool topLevel)
        {
            if (errorMessageOnExport != null)
            {
                throw new XPathException("Stylesheet package cannot be exported: " + errorMessageOnExport, errorCodeOnExport);
            }
            ExpressionPresenter.ExportOptions options = presenter.getOptions();
            IDictionary<Component, int> componentIdMap = options.componentMap;
            IDictionary<StylesheetPackage, int> packageIdMap = options.packageMap;
            presenter.startElement("package");
            // The id was put in the map before this call: 0 by the public export, or the next free
            // number by the parent package's loop.
            int thisPackageNumber = packageIdMap.Get(this);
            // The timestamp, namespace declarations and license-related attributes appear only on
            // the outermost package element.
            if (topLevel) {
                presenter.emitAttribute("when", DateTimeValue.now().getStringValue());
                presenter.@namespace("fn", NamespaceUri.FN);
                presenter.@namespace("xs", NamespaceUri.SCHEMA);
                presenter.@namespace("vv", NamespaceUri.SAXON_GENERATED_VARIABLE);
                presenter.@namespace("java-type", NamespaceUri.JAVA_TYPE);
                string dmk = getConfiguration().getLicenseFeature("DMK");
                if (dmk != null) {
                    presenter.emitAttribute("dmk", dmk);
                }
                string expires = getConfiguration().getLicenseFeature("Expiration");
                string eval = getConfiguration().getLicenseFeature("Evaluation");
                // An expiry attribute is written only when an expiration is recorded, it is not
                // "never", and the evaluation feature is not "no".
                if (expires != null && !expires.Equals("never") && !eval.Equals("no")) {
                    presenter.emitAttribute("expiry", expires);
                }
            }

            presenter.emitAttribute("id", thisPackageNumber.ToString() + "");
            if (getPackageName() != null) {
                presenter.emitAttribute("name", getPackageName());
            }
            presenter.emitAttribute("version", getHostLanguageVersion() + "");
            // The default mode is written only when it is a named mode; the unnamed mode is taken
            // as the default otherwise.
            if (getDefaultMode() != null && !getDefaultMode().getStructuredQName().Equals(Mode.UNNAMED_MODE_NAME)) {
                presenter.emitAttribute("defaultMode", getDefaultMode().getStructuredQName());
            }
            if (isDeclaredModes()) {
                presenter.emitAttribute("declaredModes", "1");
            }
            if (isStripsTypeAnnotations()) {
                presenter.emitAttribute("stripType", "1");
            }
            if (getPackageVersion() != null) {
                presenter.emitAttribute("packageVersion", getPackageVersion().ToString());
            }
            if (isSchemaAware()) {
                presenter.emitAttribute("schemaAware", "1");
            }
            presenter.emitAttribute("saxonProduct", Version.getProductName() + "-" + config.getEditionCode());
            presenter.emitAttribute("saxonVersion", Version.getProductVersion());
            // Unlike "when", this timestamp is written on every package element, nested ones
            // included.
            presenter.emitAttribute("buildDateTime", DateTimeValue.now().getStringValue());
            presenter.emitAttribute("target", presenter.getOptions().target);
            presenter.emitAttribute("targetVersion", presenter.getOptions().targetVersion + "");
            presenter.emitAttribute("relocatable", isRelocatable() ? "true" : "false");
            presenter.emitAttribute("implicit", isImplicitPackage() ? "true" : "false");
            presenter.emitAttribute("edition", "EE");

            // export any packages on which this package depends

            foreach (StylesheetPackage pack in getUsedPackages()) {
                // Each dependency is exported once, nested inside the first package that uses it;
                // a package reached again through another path is already in the map and is
                // skipped. Used packages must be StylesheetPackageEE instances for the cast below.
                if (!packageIdMap.ContainsKey(pack)) {
                    // The next id is the current map size: with only the top package present (id
                    // 0), the first new dependency gets 1 and the next gets 2, since entries are
                    // never removed.
                    packageIdMap.Put(pack, packageIdMap.Count);
                    ((StylesheetPackageEE)pack).export(presenter, false);
                }
            }

            // export the global context requirement

            if (topLevel && globalContextRequirement != null) {
                // The global context requirement is written only for the top-level package.
                globalContextRequirement.export(presenter);
            }

            // export the schemas

            if (isSchemaAware()) {
                foreach (KeyValuePair<string, Schema> entry in getImportedSchemata()) {
                    string key = entry.Key;
                    // Only schemas of type PreparedSchema are serialized; other entries are
                    // skipped.
                    if (entry.Value is PreparedSchema) {
                        SchemaModelSerializer serializer = new SchemaModelSerializer((PreparedSchema )entry.Value, presenter, false);
                        serializer.serialize(key);
                    }
                }
            }

            // export the components

            foreach (Component c in getComponentIndex().Values) {
                // Indexed components are filtered by needToExport, whereas the overridden
                // components below are all written.
                if (needToExport(c)) {
                    c.export(presenter, componentIdMap, packageIdMap);
                }
            }

            // export hidden components (only those that are used)

            foreach (Component c in hiddenComponents) {
                // Hidden components go through the same filter, which follows each one to the
                // component it hides.
                if (needToExport(c)) {
                    c.export(presenter, componentIdMap, packageIdMap);
                }
            }

            // export the overridden components

            presenter.startElement("overridden");
            // All overridden components share one overridden element, which is written even when
            // empty.
            foreach (Component overridden in overriddenComponents.Values) {
                 overridden.export(presenter, componentIdMap, packageIdMap);
            }
            presenter.endElement();

            // export the keys
            keyManager.exportKeys(presenter, componentIdMap);

            // export the accumulator definitions
            exportAccumulators(presenter, componentIdMap);

            // export the output properties

            exportOutputProperties(presenter);

            // export the character maps

            exportCharacterMaps(presenter);

            // export the whitespace stripping rules

            if (stripperRules != null)
            {
                // Whitespace stripping rules are written only when the package has any.
                stripperRules.export(presenter);
            }

            // export the decimal formats

            exportDecimalFormats(presenter);

            // Closes the package element opened at the start, after the decimal formats.
            presenter.endElement();
        }

        /**
         * Ask whether a component should be exported
         * @param c the component that we might want to export
         * @return true if it is needed for this export
         */

        private bool needToExport(Component c)
        {
            // A hidden component is exported only if it has a base component that itself passes
            // this test; with no base component the answer is false.
            if (c.getVisibility() == Visibility.HIDDEN)
            {
                // if the component is hidden, then we need to export the component
                // which it hides.
                return c.getBaseComponent() != null && needToExport(c.getBaseComponent());
            }
            else if (overriddenComponents.ContainsKey(c.getActor().getSymbolicName()))
            {
                // A component whose symbolic name is overridden is kept even when it is private
                // and not exportable.
                return true;
            }
            else if (c.getVisibility() == Visibility.PRIVATE && !c.getActor().isExportable())
            {
                // private components are only needed if they are actually used
                return false;
            }
            else
            {
                // A component reaches this branch when it is not hidden, not overridden, and not a
                // private non-exportable one.
                return true;
            }
        }

        private void exportOutputProperties(ExpressionPresenter presenter)
        {
            presenter.startElement("output");
            // The default output definition is written first, without a name; each named one
            // follows with a name attribute.
            exportOutputDefinition(defaultOutputProperties, presenter);
            presenter.endElement();
            foreach (KeyValuePair<StructuredQName, Properties> entry in namedOutputProperties)
            {
                StructuredQName name = entry.Key;
                presenter.startElement("output");
                presenter.emitAttribute("name", name);
                exportOutputDefinition(entry.Value, presenter);
                presenter.endElement();
            }
        }

        private void exportCharacterMaps(ExpressionPresenter presenter)
        {
            foreach (CharacterMap map in getCharacterMapIndex())
            {
                map.export(presenter);
            }
        }

        private void exportOutputDefinition(Properties properties, ExpressionPresenter presenter)
        {
            foreach (string name in properties.stringPropertyNames())
            {
                presenter.startElement("property");
                // Names in the brace form "{ns}local" gain a leading Q and become "Q{ns}local";
                // plain names pass unchanged.
                string pname = name.StartsWith("{") ? ("Q" + name) : name;
                presenter.emitAttribute("name", pname);
                string val = properties.getProperty(name);
                if (pname.Equals("use-character-maps"))
                {
                    // Each brace in a use-character-maps list is rewritten the same way, so "{ns}a
                    // {ns}b" becomes "Q{ns}a Q{ns}b".
                    val = val.Replace("{", "Q{");
                }
                presenter.emitAttribute("value", val);
                presenter.endElement();
            }
        }

        private void exportDecimalFormats(ExpressionPresenter presenter)
        {
            DecimalFormatManager dfm = getDecimalFormatManager();
            // The default decimal format is written with a null name; the named formats follow
            // with their names.
            dfm.getDefaultDecimalFormat().export(null, presenter);
            foreach (StructuredQName name in dfm.getDecimalFormatNames())
            {
                DecimalSymbols symbols = dfm.getNamedDecimalFormat(name);
                symbols.export(name, presenter);
            }
        }

        private void exportAccumulators(ExpressionPresenter presenter, IDictionary<Component, int> componentIdMap)
        {
            // Every registered accumulator is written, with no needToExport filter.
            foreach (Accumulator acc in getAccumulatorRegistry().getAllAccumulators()) {
                acc.export(presenter, componentIdMap);
            }
        }
    }
}
