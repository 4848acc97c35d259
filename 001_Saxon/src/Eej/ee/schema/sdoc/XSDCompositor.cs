/*
 * Compiles xs:sequence, xs:choice and xs:all into a ModelGroup of the matching kind, wrapped in a
 * ModelGroupParticle that holds minOccurs and maxOccurs. prepareAttributes builds the group and
 * the particle, then checks the occurrence limits, including the stricter ones for xs:all.
 * validate checks which child elements are allowed. postValidate adds each child's particle to the
 * group in document order. Enclosing elements such as XSDComplexType fetch the result through
 * getModelGroupParticle.
 */
using Saxon.Eej.config;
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
using Saxon.Hej.trans;
using Saxon.Hej.trans.rules;
using Saxon.Hej.tree.linked;
using Saxon.Hej.tree.wrapper;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;


namespace Saxon.Eej.ee.schema.sdoc {
	/**
	 * A <b>compositor</b> element in the schema document (xs:sequence, xs:choice, or xs:all). <br>
	 * Corresponds to a ModelGroup at run-time.
	 */
	public class XSDCompositor : SchemaElement {

		/*@Nullable*/
		private ModelGroup modelGroup;
		/// <summary>
		/// Carries the occurrence bounds; its target is modelGroup.
		/// </summary>
		private ModelGroupParticle particle;

		public XSDCompositor() { }
		
		protected internal override void prepareAttributes() {

			AttributeMap atts = attributes();
			string[] attNames = { "id", "maxOccurs", "minOccurs" };
			allowAttributes(atts, attNames);

			// Any other element name is reported, and the method returns, leaving modelGroup and
			// particle null.
			switch (getFingerprint()) {
			case StandardNames.XS_ALL:
				modelGroup = new AllModelGroup();
				break;
			case StandardNames.XS_CHOICE:
				modelGroup = new ChoiceModelGroup();
				break;
			case StandardNames.XS_SEQUENCE:
				modelGroup = new SequenceModelGroup();
				break;
			default:
				error("Invalid compositor element name: " + Err.wrap(getLocalPart(), Err.ELEMENT) + "(fp = " + getFingerprint() + ")");
				return;
			}
			modelGroup.setLocator(this);
			modelGroup.setConfiguration((EnterpriseConfiguration) getSchema().getConfiguration());

			particle = new ModelGroupParticle((EnterpriseConfiguration) getSchema().getConfiguration(), this);
			particle.setTarget(modelGroup);

			Saxon.Hej.tree.linked.NodeImpl anc = (Saxon.Hej.tree.linked.NodeImpl) getParent();

			string valueAtt = atts.getValue(NamespaceUri.NULL, "maxOccurs");
			if (valueAtt != null) {
				// Directly inside xs:group, minOccurs and maxOccurs are reported as errors, but
				// the values are still applied to the particle.
				if (anc.getFingerprint() == StandardNames.XS_GROUP) {
					error("Cannot specify 'maxOccurs' on a top-level '" + getLocalPart() + "' compositor within a named group");
				}
				int max = processMaxOccurs(valueAtt);
				particle.setMaxOccurs(max);
			}
			valueAtt = atts.getValue(NamespaceUri.NULL, "minOccurs");
			if (valueAtt != null) {
				if (anc.getFingerprint() == StandardNames.XS_GROUP) {
					error("Cannot specify 'minOccurs' on a top-level '" + getLocalPart() + "' compositor within a named group");
				}
				int min = processMinOccurs(valueAtt);
				particle.setMinOccurs(min);
			}

			// A maxOccurs of -1 means unbounded, so the comparison is skipped in that case. For
			// example, minOccurs="3" with maxOccurs="2" is reported.
			int maxOccurs = particle.getMaxOccurs();
			if (maxOccurs != -1) {
				if (particle.getMinOccurs() > maxOccurs) {
					error("maxOccurs must not be less than minOccurs");
				}
			}
			// For xs:all, maxOccurs must be 1 under XSD 1.0, or 0 or 1 under XSD 1.1, and
			// minOccurs must be at most 1. Each early return skips processId.
			if (modelGroup is AllModelGroup) {
				if (getXSDSchemaElement().getSchemaCompiler().getLanguageVersion() == Configuration.XSD10) {
					if (maxOccurs != 1) {
						invalidAttributeValue("maxOccurs", maxOccurs == -1 ? "unbounded" : "" + maxOccurs, "Must be \"1\"");
						return;
					}
				} else {
					if (maxOccurs < 0 || maxOccurs > 1) {
						invalidAttributeValue("maxOccurs", maxOccurs == -1 ? "unbounded" : "" + maxOccurs, "Must be \"0\" or \"1\"");
						return;
					}
				}
				if (particle.getMinOccurs() > 1) {
					invalidAttributeValue("minOccurs", "" + particle.getMinOccurs(), "Must be \"0\" or \"1\"");
					return;
				}
			}
			processId();
		}

		/*@Nullable*/
		public ModelGroup getModelGroup() {
			return modelGroup;
		}

		public ModelGroupParticle getModelGroupParticle() {
			return particle;
		}

		/// <summary>
		/// Checks the kinds of child allowed. An annotation must come first and appear only once.
		/// choice and sequence are never allowed inside xs:all. group and any are rejected inside
		/// xs:all only under XSD 1.0.
		/// </summary>
		public override void validate(SchemaCompiler compiler) {
			bool foundParticle = false;
			bool foundNonAnnotation = false;
			bool foundGroup = false;
			bool foundAnnotation = false;

			foreach (NodeInfo child in children()) {
				switch (child.getFingerprint()) {
				case StandardNames.XS_ANNOTATION:
					if (foundParticle || foundNonAnnotation || foundGroup) {
						mustBeFirstElement("annotation");
					}
					if (foundAnnotation) {
						duplicateElement("annotation");
					}
					foundAnnotation = true;
					break;
				case StandardNames.XS_ELEMENT:
					foundParticle = true;
					break;
				case StandardNames.XS_GROUP:
					if (modelGroup is AllModelGroup && compiler.getLanguageVersion() == Configuration.XSD10) {
						illegalElement(child);
					}
					foundGroup = true;
					break;
				case StandardNames.XS_CHOICE:
				case StandardNames.XS_SEQUENCE:
					if (modelGroup is AllModelGroup) {
						illegalElement(child);
					}
					foundNonAnnotation = true;
					break;
				case StandardNames.XS_ANY:
					if (modelGroup is AllModelGroup && compiler.getLanguageVersion() == Configuration.XSD10) {
						illegalElement(child);
					}
					break;
				// Any other child element, such as xs:attribute, is reported as illegal.
				default:
					illegalElement(child);
					break;
				}
			}
		}

		/// <summary>
		/// Adds the child particles in document order, which a sequence depends on. Annotations add
		/// nothing.
		/// </summary>
		public override void postValidate(SchemaCompiler compiler) {
			foreach (NodeInfo child in children()) {
				switch (child.getFingerprint()) {
				case StandardNames.XS_ALL:
				case StandardNames.XS_CHOICE:
				case StandardNames.XS_SEQUENCE:
					ModelGroupParticle mgp = ((XSDCompositor)child).getModelGroupParticle();
					modelGroup.addParticle(mgp);
					break;
				case StandardNames.XS_ANY:
					ElementWildcard wild = ((XSDAny)child).getElementWildcard();
					modelGroup.addParticle(wild);
					break;
				case StandardNames.XS_ELEMENT:
					ElementParticle ep = ((XSDElement)child).getElementParticle();
					// Under XSD 1.0, elements inside xs:all may occur at most once. For example,
					// maxOccurs="unbounded" arrives as -1 and is reported. The particle is added
					// even after an error.
					if (modelGroup is AllModelGroup && compiler.getLanguageVersion() == Configuration.XSD10) {
						if (ep.getMinOccurs() > 1) {
							error("Within <xs:all>, an <xs:element> must have @minOccurs equal to 0 or 1");
						}
						if (ep.getMaxOccurs() > 1 || ep.getMaxOccurs() == -1) {
							error("Within <xs:all>, an <xs:element> must have @maxOccurs equal to 0 or 1");
						}
					}
					modelGroup.addParticle(ep);
					break;
				case StandardNames.XS_GROUP:
					ModelGroupParticle mg = ((XSDGroup)child).getGroupReference();
					modelGroup.addParticle(mg);
					break;
				}
			}
		}
	}
}
