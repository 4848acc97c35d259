/*
 * Reads an xs:defaultOpenContent element, which is an XSD 1.1 feature. It takes appliesToEmpty
 * (default false) and mode (default interleave, otherwise suffix). validate hands the wildcard of
 * its xs:any child to the enclosing schema element, and XSDComplexType.assembleParticles later
 * applies that default to types that declare no open content of their own.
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
	 * An <b>xs:defaultOpenContent</b> element in the schema document.
	 * <br>
	 */
	public class XSDDefaultOpenContent : AnnotationParent {

		private bool appliesToEmpty;
		/*@NotNull*/
		private string mode = "interleave";

		public XSDDefaultOpenContent() { }

		protected internal override void prepareAttributes() {

			// Under XSD 1.0 the error is reported, but the attributes are still processed.
			if (getXSDSchemaElement().getSchemaCompiler().getLanguageVersion() == Configuration.XSD10) {
				error("The xs:defaultOpenContent element requires XSD 1.1 to be enabled");
			}

			Saxon.Hej.om.AttributeMap atts = attributes();

			string[] attNames = { "appliesToEmpty", "id", "mode" };
			allowAttributes(atts, attNames);

			processId();

			string value = atts.getValue(NamespaceUri.NULL, "appliesToEmpty");
			if (value != null) {
				appliesToEmpty = parseBooleanAttribute("appliesToEmpty", value);
			}

			value = Whitespace.trim(atts.getValue(NamespaceUri.NULL, "mode"));
			if (value != null) {
				// Only interleave and suffix are accepted here. An invalid value is reported, and
				// mode stays "interleave".
				if (value.Equals("interleave") || value.Equals("suffix")) {
					mode = value;
				} else {
					invalidAttributeValue("mode", value, "Must be 'interleave' or 'suffix'");
				}
			}
		}

		public override void validate(SchemaCompiler compiler) {
			// The content model is checked first; the wildcard is then registered for each xs:any
			// child.
			checkContentModel(stateTerms, stateTargets, false);
			foreach (NodeInfo child in children()) {
				if (child.getFingerprint() == StandardNames.XS_ANY) {
					XSDAny any = (XSDAny) child;
					Wildcard wildcard = any.getElementWildcard().getWildcard();
					getXSDSchemaElement().setDefaultOpenContent(wildcard, mode, appliesToEmpty);
				}
			}
		}

		/// <summary>
		/// State 0 accepts xs:any (leading to 1) or xs:annotation (leading to 2). State 2 accepts
		/// only xs:any, and state 1 accepts nothing. Since only state 1 is final, exactly one
		/// xs:any is required, optionally preceded by a single annotation.
		/// </summary>
		private static readonly int[] state0terms = { StandardNames.XS_ANY, StandardNames.XS_ANNOTATION };
		private static readonly int[] state0targets = { 1, 2};
		private static readonly int[] state1terms = { };
		private static readonly int[] state1targets = { };
		private static readonly int[] state2terms = { StandardNames.XS_ANY};
		private static readonly int[] state2targets = { 1};
		private static readonly int[][] stateTerms = {state0terms, state1terms, state2terms};
		private static readonly int[][] stateTargets = {state0targets, state1targets, state2targets};

		protected internal override bool isFinalState(int state) {
			return state == 1;
		}
	}
}
