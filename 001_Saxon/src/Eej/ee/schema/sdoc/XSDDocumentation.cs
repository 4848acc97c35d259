/*
 * Handles xs:documentation, and through the fingerprint test in processAllAttributes also
 * xs:appinfo. It checks the source and xml:lang attributes and leaves the content unvalidated.
 */
using Saxon.Eej.ee.schema.sdoc;

using QNameTest = Saxon.Hej.pattern.qname.QNameTest;

using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.str;
using Saxon.Hej.trans.rules;
using Saxon.Hej.tree.linked;
using Saxon.Hej.tree.wrapper;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;


namespace Saxon.Eej.ee.schema.sdoc {
	/**
	 * A <b>xs:documentation</b> element in the schema document.
	 */
	public class XSDDocumentation : SchemaElement {

		public XSDDocumentation() { }
		
		/// <summary>
		/// For xs:appinfo, only SaxonParam children have their attributes processed; all other
		/// children are left as they are.
		/// </summary>
		public override void processAllAttributes() {
			prepareAttributes();
			if (getFingerprint() == StandardNames.XS_APP_INFO) {
				foreach (NodeInfo child in children()) {
					if (child is SaxonParam) {
						((SchemaElement) child).processAllAttributes();
					}
				}
			}
		}

		protected internal override void prepareAttributes() {

			Saxon.Hej.om.AttributeMap atts = attributes();

			string[] attNames = { "source" };
			allowAttributes(atts, attNames);
			string value = atts.getValue(NamespaceUri.NULL, "source");
			// The source value is checked as an anyURI only under XSD 1.0.
			if (getXSDSchemaElement().getSchemaCompiler().getLanguageVersion() == Configuration.XSD10) {
				if (value != null && !StandardURIChecker.getInstance().isValidURI(value)) {
					error("Value of source attribute must be a valid anyURI value");
				}
			}
			string lang = atts.getValue(NamespaceUri.XML, "lang");
			// The value is tidied and checked as a language code; a non-null result from validate
			// means it is invalid.
			if (lang != null && StringConverter.StringToLanguage.INSTANCE.validate(StringView.tidy(lang)) != null) {
				error("Value of xml:lang attribute is not a valid language code");
			}
		}

		/// <summary>
		/// Both methods are empty, so the free-form content of these elements is never checked
		/// against schema rules.
		/// </summary>
		public override void validateSubtree(SchemaCompiler compiler) {
		}

		public override void validate(SchemaCompiler compiler) {
		}
	}
}
