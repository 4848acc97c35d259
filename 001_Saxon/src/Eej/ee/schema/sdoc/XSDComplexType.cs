/*
 * Compiles an xs:complexType element into a UserComplexType in three phases. prepareAttributes
 * creates the type object and records its name and its mixed, abstract, block, final,
 * defaultAttributesApply and saxon:debug settings. validate checks the order of child elements
 * against a state table and decides the content variety. postValidate then either links a
 * redefinition to the original type or defaults the base type to xs:anyType, and finishes by
 * copying the children's compiled particles, attributes, assertions and open content into the
 * type. The complexType field is only assigned in prepareAttributes, so the later phases depend on
 * it having run first. The internal fields mixed and defaultAttributesApply carry attribute values
 * from the first phase into the later ones.
 */
using System;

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
	 * An <b>xs:complexType</b> element in the schema document.
	 * <br>
	 * Corresponds to a UserComplexType at run-time.
	 */
	public class XSDComplexType : SchemaElement {

		/// <summary>
		/// True when the parent is xs:redefine. It selects the redefinition checks in validate and
		/// the renaming branch in postValidate.
		/// </summary>
		private bool isRedefinition;
		/*@Nullable*/
		private UserComplexType complexType;
		/// <summary>
		/// Empty when the attribute is absent. This lets validate tell "not specified" apart from
		/// mixed="false" when comparing against complexContent's own mixed setting.
		/// </summary>
		internal Optional<bool> mixed = Optional<bool>.empty();
		/// <summary>
		/// Defaults to true. When false, assembleParticles does not add the schema's default
		/// attribute group to this type.
		/// </summary>
		internal bool defaultAttributesApply = true;

		public XSDComplexType() { }

		
		protected internal override void prepareAttributes() {

			PreparedSchema schema = getSchema();
			// The type object is created before any attribute is checked. Later errors in this
			// method therefore still leave a type for validate and postValidate to work on.
			complexType = new UserComplexType((EnterpriseConfiguration) schema.getConfiguration(), this);
			complexType.setSchemaDocumentURI(getParent().getSystemId());
			isRedefinition = (getParent() is XSDRedefine);

			Saxon.Hej.om.AttributeMap atts = attributes();

			// Top-level definitions may also carry abstract, block, final and name, and must have
			// a name. Local (anonymous) definitions accept only defaultAttributesApply, id and
			// mixed.
			if (isTopLevel()) {
				string[] attNames = { "abstract", "block", "defaultAttributesApply", "final", "id", "mixed", "name" };
				allowAttributes(atts, attNames);
				requireAttribute(atts, "name");
			} else {
				string[] attNames2 = { "defaultAttributesApply", "id", "mixed" };
				allowAttributes(atts, attNames2);
			}

			// saxon:debug is honoured only for "true" or "1" after trimming. Any other value is
			// ignored without an error.
			string value = atts.getValue(NamespaceUri.SAXON, "debug");
			if (value != null) {
				value = Whitespace.trim(value);
				if ("true".Equals(value) || "1".Equals(value)) {
					complexType.setSaxonDebug(true);
				}
			}

			processId();

			string nameAtt = Whitespace.trim(atts.getValue(NamespaceUri.NULL, "name"));
			// A missing name leads to the else branch, which gives the type a generated anonymous
			// name.
			if (nameAtt != null) {
				StructuredQName qName;
				try {
					qName = getComponentName(nameAtt, 1);
				} catch (SchemaException e) {
					// After reporting a bad name, a placeholder name is used so that compilation
					// can go on and collect further errors.
					qName = StandardNames.SQ_XS_INVALID_NAME;
					nameAtt = "invalid-complex-type-definition-" + GetHashCode();
					error(e.Message);
				}
				int fp = getNamePool().allocateFingerprint(qName.getNamespaceUri(), qName.getLocalPart());
				complexType.setTypeName(qName, fp);
				// Redefinitions are skipped because they deliberately reuse an existing type's
				// name. The check also fires only when the fingerprint is above 1023, so a clash
				// on a fingerprint of 1023 or less is not reported here.
				if (!isRedefinition && schema.getSchemaType(complexType.getTypeName()) != null && fp > 1023) {
					duplicate("type", qName);
				}
			} else {
				// Anonymous types get a generated name and are registered separately with the
				// schema through addAnonymousType.
				NodeName nn = allocateAnonymousTypeCode();
				complexType.setTypeName(nn.getStructuredQName(), nn.getFingerprint());
				schema.addAnonymousType(complexType);
			}

			string mixedAtt = Whitespace.trim(atts.getValue(NamespaceUri.NULL, "mixed"));
			if (mixedAtt != null) {
				// Only the value is stored here; validate later turns it into a content variety.
				mixed = Optional<bool>.of(parseBooleanAttribute("mixed", mixedAtt));
			}

			// nameAtt is reused as a scratch variable for each remaining attribute value.
			nameAtt = atts.getValue(NamespaceUri.NULL, "abstract");
			if (nameAtt != null) {
				bool abstractx = parseBooleanAttribute("abstract", nameAtt);
				complexType.setAbstract(abstractx);
			}

			nameAtt = atts.getValue(NamespaceUri.NULL, "block");
			// When block is absent, the blockDefault of the enclosing xs:schema is used; final
			// (below) falls back to finalDefault in the same way.
			if (nameAtt == null) {
				complexType.setBlock(getXSDSchemaElement().getBlockDefault());
			} else {
				int block = parseFinalOrBlock("block", nameAtt, 3);
				complexType.setBlock(block);
			}

			nameAtt = atts.getValue(NamespaceUri.NULL, "final");
			if (nameAtt == null) {
				complexType.setFinalProhibitions(getXSDSchemaElement().getFinalDefault());
			} else {
				int ffinal = parseFinalOrBlock("final", nameAtt, 3);
				complexType.setFinalProhibitions(ffinal);
			}

			// Accepts true/1 or false/0 after trimming. Any other value is reported as an error,
			// and the field keeps its default of true.
			nameAtt = Whitespace.trim(atts.getValue(NamespaceUri.NULL, "defaultAttributesApply"));
			if (nameAtt != null) {
				if (nameAtt.Equals("true") || nameAtt.Equals("1")) {
					defaultAttributesApply = true;
				} else if (nameAtt.Equals("false") || nameAtt.Equals("0")) {
					defaultAttributesApply = false;
				} else {
					invalidAttributeValue("defaultAttributesApply", nameAtt, "Must be true or false");
				}
			}
		}

		public UserComplexType getComplexType() {
			return complexType;
		}

		/// <summary>
		/// Checks the children against the state table, then sets the variety. The starting variety
		/// is MIXED when mixed="true" and ELEMENT_ONLY otherwise. A simpleContent child overrides
		/// this to SIMPLE. A complexContent child gives MIXED if either element says true. For
		/// example, complexType with no mixed attribute plus complexContent mixed="true" gives
		/// MIXED.
		/// </summary>
		public override void validate(SchemaCompiler compiler) {

			checkContentModel(stateTerms, stateTargets, false);

			bool foundContent = false;
			bool foundContent2 = false;
			bool hasMixedAttribute = mixed.isPresent() && mixed.get();
			complexType.setVariety(hasMixedAttribute ? ComplexVariety.MIXED : ComplexVariety.ELEMENT_ONLY);

			foreach (NodeInfo child in children()) {
				int childFingerprint = child.getFingerprint();
				if (childFingerprint == StandardNames.XS_SIMPLE_CONTENT) {
					foundContent = true;
					complexType.setVariety(ComplexVariety.SIMPLE);
					// Under XSD 1.1, mixed="true" together with simpleContent is an error. Under
					// 1.0 it passes, and the variety stays SIMPLE.
					if (hasMixedAttribute && compiler.getLanguageVersion() == Configuration.XSD11) {
						error("The <complexType> must not specify mixed='true' when <simpleContent> is present");
					}
				} else if (childFingerprint == StandardNames.XS_COMPLEX_CONTENT) {
					foundContent2 = true;
					Optional<bool> mixedContent = ((XSDComplexContent)child).getMixedAttribute();
					// The two mixed settings are compared only under XSD 1.1 and only when both
					// are present. For example, mixed="false" on complexType with mixed="true" on
					// complexContent is reported, yet isMixed still comes out true.
					if (compiler.getLanguageVersion() == Configuration.XSD11 && mixed.isPresent() && mixedContent.isPresent() && !mixed.Equals(mixedContent)) {
						error("If mixed is specified on both <complexType> and <complexContent>, they must agree");
					}
					bool isMixed = hasMixedAttribute || (mixedContent.isPresent() && (bool)mixedContent.get());
					complexType.setVariety(isMixed ? ComplexVariety.MIXED : ComplexVariety.ELEMENT_ONLY);
				}
				// Assertions and open content are accepted only under XSD 1.1. Under 1.0 each
				// occurrence is reported as an error.
				if (childFingerprint == StandardNames.XS_ASSERT) {
					if (compiler.getLanguageVersion() == Configuration.XSD10) {
						error("Assertions require XSD 1.1 to be enabled");
					}
				}
				if (childFingerprint == StandardNames.XS_OPEN_CONTENT) {
					if (compiler.getLanguageVersion() == Configuration.XSD10) {
						error("Open content requires XSD 1.1 to be enabled");
					}
				}
			}

			// A redefinition must have a simpleContent or complexContent child, because that is
			// where the same-named base type is named.
			if (isRedefinition && !(foundContent || foundContent2)) {
				error("A redefined complex type must be derived by extension or restriction");
			}
		}

		/// <summary>
		/// Transition table used by checkContentModel. Row N lists the child fingerprints allowed
		/// in state N, and the matching targets row gives the next state at the same index. Example
		/// trace: annotation takes state 0 to 6, sequence takes 6 to 3, attribute takes 3 to 1,
		/// assert takes 1 to 7, and state 7 accepts only more asserts. simpleContent or
		/// complexContent leads to state 2, which lists no terms at all.
		/// </summary>
		private static readonly int[] state0terms = { StandardNames.XS_CHOICE, StandardNames.XS_SEQUENCE, StandardNames.XS_ASSERT, StandardNames.XS_OPEN_CONTENT,
			StandardNames.XS_ANNOTATION, StandardNames.XS_ATTRIBUTE_GROUP, StandardNames.XS_ANY_ATTRIBUTE, StandardNames.XS_SIMPLE_CONTENT, StandardNames.XS_ALL,
			StandardNames.XS_ATTRIBUTE, StandardNames.XS_GROUP, StandardNames.XS_COMPLEX_CONTENT};
		private static readonly int[] state0targets = { 3, 3, 7, 5, 6, 1, 4, 2, 3, 1, 3, 2};
		private static readonly int[] state1terms = { StandardNames.XS_ATTRIBUTE, StandardNames.XS_ATTRIBUTE_GROUP, StandardNames.XS_ANY_ATTRIBUTE,
			StandardNames.XS_ASSERT};
		private static readonly int[] state1targets = { 1, 1, 4, 7};
		private static readonly int[] state2terms = { };
		private static readonly int[] state2targets = { };
		private static readonly int[] state3terms = { StandardNames.XS_ATTRIBUTE, StandardNames.XS_ATTRIBUTE_GROUP, StandardNames.XS_ANY_ATTRIBUTE,
			StandardNames.XS_ASSERT};
		private static readonly int[] state3targets = { 1, 1, 4, 7};
		private static readonly int[] state4terms = { StandardNames.XS_ASSERT};
		private static readonly int[] state4targets = { 7};
		/// <summary>
		/// State 5 is reached after openContent. It allows a compositor, attributes and assertions,
		/// but no second openContent and no simpleContent or complexContent.
		/// </summary>
		private static readonly int[] state5terms = { StandardNames.XS_ATTRIBUTE, StandardNames.XS_GROUP, StandardNames.XS_CHOICE, StandardNames.XS_ATTRIBUTE_GROUP,
			StandardNames.XS_ALL, StandardNames.XS_ANY_ATTRIBUTE, StandardNames.XS_SEQUENCE, StandardNames.XS_ASSERT};
		private static readonly int[] state5targets = { 1, 3, 3, 1, 3, 4, 3, 7};
		private static readonly int[] state6terms = { StandardNames.XS_CHOICE, StandardNames.XS_SEQUENCE, StandardNames.XS_ASSERT, StandardNames.XS_OPEN_CONTENT,
			StandardNames.XS_ATTRIBUTE_GROUP, StandardNames.XS_ANY_ATTRIBUTE, StandardNames.XS_SIMPLE_CONTENT, StandardNames.XS_ALL, StandardNames.XS_ATTRIBUTE,
			StandardNames.XS_GROUP, StandardNames.XS_COMPLEX_CONTENT};
		private static readonly int[] state6targets = { 3, 3, 7, 5, 1, 4, 2, 3, 1, 3, 2};
		private static readonly int[] state7terms = { StandardNames.XS_ASSERT};
		private static readonly int[] state7targets = { 7};
		/// <summary>
		/// Indexed by state number; the two arrays must stay the same length and in the same order.
		/// </summary>
		private static readonly int[][] stateTerms = {state0terms, state1terms, state2terms, state3terms, state4terms, state5terms, state6terms, state7terms};
		private static readonly int[][] stateTargets = {state0targets, state1targets, state2targets, state3targets, state4targets, state5targets, state6targets, state7targets};

		/// <summary>
		/// Every state counts as final, so a complexType with no children, or one that stops after
		/// any accepted child, is valid.
		/// </summary>
		protected internal override bool isFinalState(int state) {
			return true;
		}

		public override void postValidate(SchemaCompiler compiler) {

			if (isRedefinition) {
				PreparedSchema externalSchema = ((XSDRedefine) getParent()).getExternalSchema();
				PreparedSchema redefinedSchema = ((XSDRedefine) getParent()).getRedefinedSchema();
				// A redefinition must derive from the type it redefines, so its base fingerprint
				// has to equal its own fingerprint.
				if (complexType.getBaseTypeFingerprint() != complexType.getFingerprint()) {
					error("A redefined complex type must be based on the type with the same name");
				}
				// Without an external schema, the method returns here, before assembleParticles
				// runs.
				if (externalSchema == null) {
					return;
				}
		        UserDefinedType annotatedType = (UserDefinedType) externalSchema.getSchemaType(complexType.getTypeName());
		        if (annotatedType == null) {
					error("Cannot redefine complex type " + Err.wrap(complexType.getName()) + " because it is not present in the redefined schema");
					return;
				}
		        if (annotatedType is SimpleType) {
					error("Cannot redefine a simple type " + Err.wrap(complexType.getName()) + " as a complex type");
				}
				// A mismatched document is only a warning (SXSD1016), and processing continues.
				if (!((XSDRedefine) getParent()).getExternalSchemaDocumentURI().Equals(annotatedType.getSchemaDocumentURI())) {
					compiler.warning(
                    "The redefined complex type was found, but not in the schema document referenced by the " +
                    "schemaLocation attribute of the containing <xs:redefine> element. This is not allowed by the " +
                    "XSD specification. However, Saxon does not currently enforce this rule.",
						"SXSD1016", this);
				}
				// Each redefinition of the same type sits one level above the version it replaces.
				complexType.setRedefinitionLevel(annotatedType.getRedefinitionLevel() + 1);
				NamespaceUri uri = getXSDSchemaElement().getTargetNamespace();
				NamePool pool = getNamePool();
				// The original type is renamed so that the new type can keep the public name. The
				// new local name is the original local name plus "_" plus this type object's hash
				// code, in the target namespace, with the prefix kept. For example, "address"
				// could become "address_4711". The new type's base reference then points at that
				// renamed original.
				string local = pool.getLocalName(complexType.getFingerprint()) + "_" + complexType.GetHashCode();
				string prefix = complexType.getTypeName().getPrefix();
				int fp = pool.allocateFingerprint(uri, local);
				annotatedType.setTypeName(new StructuredQName(prefix, uri, local), fp);
				TypeReference annotatedRef = new TypeReference(fp, complexType.getConfiguration(), this);
				complexType.setBaseTypeReference(annotatedRef);
				// Both the renamed original and the new definition are registered in the redefined
				// schema.
				redefinedSchema.addType(annotatedType);
				redefinedSchema.addType(complexType);
				// With simple content, the simple content type, when it is a SimpleTypeDefinition,
				// is also re-based on the renamed original and registered.
				if (complexType.isSimpleContent()) {
					SimpleType defn = (SimpleType) complexType.getSimpleContentTypeReference().getTarget();
					if (defn is SimpleTypeDefinition) {
						((SimpleTypeDefinition) defn).setBaseTypeReference(annotatedRef);
						redefinedSchema.addType(defn);
					}
				}
			} else {
				// With no base type set, xs:anyType is used, and its target is bound directly to
				// AnyType.INSTANCE.
				if (complexType.getBaseTypeReference() == null) {
					TypeReference anyType = new TypeReference(StandardNames.XS_ANY_TYPE, complexType.getConfiguration(), this);
					anyType.setTarget(AnyType.INSTANCE);
					complexType.setBaseTypeReference(anyType);
				}
				// A type may not be its own base; xs:anyType is the only exception.
				if (complexType.getBaseTypeFingerprint() == complexType.getFingerprint() && complexType.getFingerprint() != StandardNames.XS_ANY_TYPE) {
					error("A complex type must not be based on itself");
				}
			}
			assembleParticles();
		}

		/// <summary>
		/// Copies the compiled components of each child into the type, then settles open content.
		/// Under xs:override, the default attribute group and the default open content come from
		/// the overridden document's schema element, not from the overriding one.
		/// </summary>
		private void assembleParticles() {
			Wildcard wildcard = null;
			string mode = null;
			XSDSchemaElement root;
			if (getParent() is XSDOverride) {
				root = ((XSDOverride)getParent()).getOriginalSchemaDocument().getXSDSchemaElement();
			} else {
				root = getXSDSchemaElement();
			}
			AttributeGroupReference defaultGroup = root.getDefaultAttributeGroupReference();
			// The default attribute group is added before any attribute group declared on this
			// type.
			if (defaultGroup != null && defaultAttributesApply) {
				complexType.addAttributeGroupReference(defaultGroup);
			}
			foreach (NodeInfo child in children()) {

				switch (child.getFingerprint()) {
				case StandardNames.XS_ALL:
				case StandardNames.XS_CHOICE:
				case StandardNames.XS_SEQUENCE:
					// The state table admits only one of all, choice, sequence or group, so at
					// most one setParticle call here takes effect.
					complexType.setParticle(((XSDCompositor)child).getModelGroupParticle());
					break;
				case StandardNames.XS_ANY_ATTRIBUTE:
					AttributeWildcard attributeWildcard = ((XSDAnyAttribute)child).getWildcard();
					complexType.setAnyAttribute(attributeWildcard);
					break;
				case StandardNames.XS_ASSERT:
					complexType.addAssertion(((XSDAssert)child).getAssertion());
					break;
				case StandardNames.XS_ATTRIBUTE:
					AttributeUse attributeUse = ((XSDAttribute)child).getAttributeUse();
					complexType.addAttributeUse(attributeUse);
					break;
				case StandardNames.XS_ATTRIBUTE_GROUP:
					AttributeGroupReference attributeGroup = ((XSDAttributeGroup)child).getAttributeGroupReference();
					complexType.addAttributeGroupReference(attributeGroup);
					break;
				case StandardNames.XS_ELEMENT:
					ElementParticle elementParticle = ((XSDElement)child).getElementParticle();
					complexType.setParticle(elementParticle);
					break;
				case StandardNames.XS_GROUP:
					ModelGroupParticle groupParticle = ((XSDGroup) child).getGroupReference();
					complexType.setParticle(groupParticle);
					break;
				case StandardNames.XS_OPEN_CONTENT:
					// The wildcard is null when xs:openContent has no xs:any child, but its mode
					// is still recorded.
					wildcard = ((XSDOpenContent)child).getElementWildcard()?.getWildcard();
					mode = ((XSDOpenContent)child).getMode();
					break;
				case StandardNames.XS_COMPLEX_CONTENT:
					// For complexContent, this reads back whatever open content the type already
					// holds.
					wildcard = complexType.getOpenContentWildcard();
					mode = complexType.getOpenContentModeString();
					break;
				}
			}
			// Open content found on the type is applied with appliesToEmpty true. Otherwise the
			// schema's default open content applies, unless mode is "none". For example,
			// xs:openContent mode="none" with no xs:any leaves the wildcard null and the mode
			// "none", so the default is suppressed.
			if (wildcard != null) {
				complexType.setOpenContentWildcard(wildcard, mode, true);
			} else {
				if (root.getDefaultOpenContentWildcard() != null && !"none".Equals(mode)) {
					complexType.setOpenContentWildcard(root.getDefaultOpenContentWildcard(), root.getDefaultOpenContentMode(), root.defaultOpenContentAppliesToEmpty());
				}
			}
		}
	}
}
