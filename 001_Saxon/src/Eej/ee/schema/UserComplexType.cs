/*
 * Models one user-defined complex type while a schema is being compiled. It keeps the type's local
 * attribute group, particle, content variety, open-content wildcard and assertions. From these it
 * builds derived views that merge in the base type: a combined attribute group and an extended
 * particle. Compilation runs fixup to resolve references, then validate. Validate checks the base
 * type first, settles any simple content type, builds the combined attribute group, applies the
 * extension or restriction rules, and finally asks the prepared schema to compile the content
 * model into a state machine. Most later queries, and serialization, delegate to that compiled
 * form, so they work only after compilation.
 */
using Saxon.Eej.config;
using Saxon.Eej.ee.schema;
using Saxon.Eej.ee.schema.fsa;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Eej.ee.stream;
using Saxon.Eej;
using Saxon.Hej.expr.sort;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Hej;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejava.lang;
namespace Saxon.Eej.ee.schema
{






	/// <summary>
	/// Represents a user-defined complex type.
	/// </summary>
	public class UserComplexType : UserDefinedType, ComplexType, UserSchemaComponent, SerializableSchemaComponent
	{

		/// <summary>
		/// Shared string values that getComponentAsFunction returns as property values; each is
		/// built once and reused by every accessor call.
		/// </summary>
		private static readonly StringValue SV_COMPLEX_TYPE_DEFINITION = new StringValue(Latin1.of("Complex Type Definition"));
		private static readonly StringValue SV_RESTRICTION = new StringValue(Latin1.of("restriction"));
		private static readonly StringValue SV_EXTENSION = new StringValue(Latin1.of("extension"));
		private static readonly StringValue SV_CONTENT_TYPE = new StringValue(Latin1.of("Content Type"));
		private static readonly StringValue SV_ELEMENT_ONLY = new StringValue(Latin1.of("element-only"));
		private static readonly StringValue SV_EMPTY = new StringValue(Latin1.of("empty"));
		private static readonly StringValue SV_MIXED = new StringValue(Latin1.of("mixed"));
		private static readonly StringValue SV_SIMPLE = new StringValue(Latin1.of("simple"));
		private static readonly StringValue SV_OPEN_CONTENT = new StringValue(Latin1.of("Open Content"));

		/// <summary>
		/// These codes serve both as derivation methods and as bits in the block and final masks.
		/// For example, a mask of 3 means both extension and restriction are prohibited.
		/// </summary>
		private const int DERIVATION_RESTRICTION = 1;
		private const int DERIVATION_EXTENSION = 2;
		/// <summary>
		/// A maxOccurs of this value has no upper bound. subsumesAll treats any negative maxOccurs
		/// on the wildcard as unbounded and skips its upper-limit check.
		/// </summary>
		private const int UNBOUNDED = -1;

		private bool debug = false;

		/// <summary>
		/// The variety is not fixed after parsing. validateExtension, validateRestriction and
		/// makeExtendedParticle can turn ELEMENT_ONLY into EMPTY, or switch it to SIMPLE or MIXED,
		/// so read it only after validation.
		/// </summary>
		private ComplexVariety variety;
		private bool _abstract = false;
		/// <summary>
		/// Cached by computeIsAllContent and read by isAllContent. isAllContent returns false until
		/// the cache has been computed.
		/// </summary>
		private bool allContent = false;
		/// <summary>
		/// Holds only the attributes and wildcard declared on this type. The merged view with the
		/// base type lives in extendedAttributes.
		/// </summary>
		private AttributeGroupDecl attributes;
		/// <summary>
		/// Stays null until makeCombinedAttributeGroup or setEmptyCombinedAttributeGroup sets it.
		/// While it is null, getCombinedAttributeGroup throws and the non-inherited setters fail.
		/// </summary>
		private AttributeGroupDecl extendedAttributes;
		private int block = 0;
		/// <summary>
		/// If this is not set explicitly, getSimpleContentTypeReference or validateSimpleContent
		/// fills it lazily from the base type.
		/// </summary>
		private TypeReference simpleContentTypeRef = null;
		private Particle particle = null;         // defines the content model
		/// <summary>
		/// getParticle returns this field, not the local particle. It is therefore null until
		/// makeExtendedParticle or elaborate has set it.
		/// </summary>
		private Particle extendedParticle = null; // extended content model combining base and derived content
		private bool restricted = false;
		/// <summary>
		/// Created on the first addAssertion call. validate also copies a complex base type's
		/// assertions in here, so after validation the set covers inherited assertions as well.
		/// </summary>
		private ISet<Assertion> assertions = null;
		private Wildcard openContentWildcard = null;
		/// <summary>
		/// Stays ABSENT until setOpenContentWildcard is called or validateExtension copies the base
		/// type's mode.
		/// </summary>
		private OpenContentVariety openContentMode = OpenContentVariety.ABSENT;
		private bool openContentAppliesToEmpty = false;

		/// <summary>
		/// Creates an empty local attribute group that shares this type's locator. No type name is
		/// set by this constructor.
		/// </summary>
		public UserComplexType(EnterpriseConfiguration config, Ejavax.xml.transform.SourceLocator locator)
		{
			setConfiguration(config);
			setLocator(locator);
			attributes = new AttributeGroupDecl(config);
			attributes.setLocator(locator);
		}

		public UserComplexType(EnterpriseConfiguration config, StructuredQName name, Ejavax.xml.transform.SourceLocator locator)
			: this(config, locator)
		{
			// The name is registered in the name pool, and the fingerprint obtained is what
			// apparentlyEquals and the name-keyed lookups compare.
			int fp = config.getNamePool().allocateFingerprint(name.getNamespaceUri(), name.getLocalPart());
			setTypeName(name, fp);
		}

		public void setSaxonDebug(bool debug)
		{
			this.debug = debug;
		}

		public ComplexVariety getVariety()
		{
			return variety;
		}

		public override string getEQName()
		{
			// Builds the expanded name form. For example, namespace "urn:x" with local name "t"
			// gives "Q{urn:x}t", and an empty namespace gives "Q{}t".
			return "Q{" + getTargetNamespace() + "}" + getName();
		}

		public void addAttributeUse(AttributeUse use)
		{
			attributes.addAttributeUse(use);
		}

		public void setEmptyCombinedAttributeGroup()
		{
			// Call this before addNonInheritedAttributeUse or setNonInheritedAnyAttribute, which
			// write to this group. Once it is set, makeCombinedAttributeGroup returns early, so
			// base-type attributes are never merged into it.
			extendedAttributes = new AttributeGroupDecl(getConfiguration());
		}

		public void addNonInheritedAttributeUse(AttributeUse use)
		{
			// The use goes into both the local and the combined group, so it is visible without
			// taking part in any inheritance merge.
			attributes.addAttributeUse(use);
			extendedAttributes.addAttributeUse(use);
		}

		public void addAttributeGroupReference(AttributeGroupReference attrGroupRef)
		{
			attributes.addAttributeGroupReference(attrGroupRef);
		}

		public AttributeGroupDecl getAttributeGroup()
		{
			return attributes;
		}




		/// <summary>
		/// Get the attribute group containing the combined effect of the attribute declarations
		/// in this type and all its base types
		/// </summary>
		/// <returns>the combined attribute group</returns>
		public AttributeGroupDecl getCombinedAttributeGroup()
		{
			if (extendedAttributes == null)
			{
				// this can happen if a type named as a base type is in error
				throw new IllegalStateException("Extended attribute group for complex type " + getDescription() + " has not been computed");
			}
			return extendedAttributes;
		}

		/// <returns>true if all is well. False if a missing or invalid base type is detected</returns>
		public bool makeCombinedAttributeGroup()
		{
			// The result is computed once. Later calls return true at once, so attributes added to
			// the local group afterwards never reach the combined group.
			if (extendedAttributes != null)
			{
				return true;
			}
			// Extension: the combined group is the local uses followed by the base type's combined
			// uses, with the two wildcards merged.
			if (getDerivationMethod() == DERIVATION_EXTENSION)
			{
				SchemaType baseType = getBaseType();
				if (baseType.isSimpleType())
				{
					// A simple base type contributes no attributes. The local group object is
					// reused as is, so later local additions also show up in the combined view.
					extendedAttributes = attributes;
					return true;
				}
				else if (baseType is UserComplexType)
				{
					// Recursing up the base chain makes each ancestor build its own combined group
					// first. A failure anywhere in the chain is reported as false.
					if (!((UserComplexType)baseType).makeCombinedAttributeGroup())
					{
						return false;
					}
					extendedAttributes = new AttributeGroupDecl(getConfiguration());
					extendedAttributes.setLocator(this);
					foreach (AttributeUse use in getAttributeGroup().getAttributeUses())
					{
						extendedAttributes.addAttributeUse(use);
					}
					AttributeGroupDecl b = ((UserComplexType)baseType).getCombinedAttributeGroup();
					foreach (AttributeUse use in b.getAttributeUses())
					{
						extendedAttributes.addAttributeUse(use);
					}
					AttributeWildcard baseWildcard = b.getAttributeWildcard();
					AttributeWildcard wildcard = attributes.getAttributeWildcard();
					// Wildcard merge rules. If both types have a wildcard, their union is used,
					// unless the union is inexpressible, in which case the local wildcard is kept.
					// If only the base has one, the base's is used. Otherwise the local one is
					// set, which may be null.
					if (baseWildcard != null)
					{
						if (wildcard != null)
						{
							Wildcard union = Wildcard.makeUnion(wildcard.getWildcard(), baseWildcard.getWildcard(), getNamePool());
							AttributeWildcard uw = union.isInexpressible() ? wildcard : new AttributeWildcard(union);
							extendedAttributes.setAnyAttribute(uw);
						}
						else
						{
							extendedAttributes.setAnyAttribute(baseWildcard);
						}
					}
					else
					{
						extendedAttributes.setAnyAttribute(wildcard);
					}
				}
				else
				{
					// Any other kind of base type contributes nothing, and the local group is used
					// directly.
					extendedAttributes = attributes;
				}
				return true;
			}
			else
			{
				// Every method other than extension takes this branch. Local attribute uses
				// override inherited ones by attribute fingerprint.
				SchemaType baseType = getBaseType();
				extendedAttributes = new AttributeGroupDecl(getConfiguration());
				extendedAttributes.setLocator(this);
				IntHashMap<AttributeUse> map = new IntHashMap<AttributeUse>(20);
				if (baseType is UserComplexType)
				{
					((UserComplexType)baseType).makeCombinedAttributeGroup();
					foreach (AttributeUse use in ((UserComplexType)baseType).getCombinedAttributeGroup().getAttributeUses())
					{
						// Uses that the base type prohibits are not inherited.
						if (!use.isProhibited())
						{
							map.put(use.getAttributeDeclaration().getFingerprint(), use);
						}
					}
					// Example: the base has a and b, and the local type redeclares a and prohibits
					// b. The map ends with only the local a. A local use with no inherited
					// counterpart is added as it stands, even when it is prohibited.
					foreach (AttributeUse use in getAttributeGroup().getAttributeUses())
					{
						int fp = use.getAttributeDeclaration().getFingerprint();
						if (map.get(fp) != null)
						{
							if (use.isProhibited())
							{
								map.remove(fp);
							}
							else
							{
								map.put(fp, use);
							}
						}
						else
						{
							map.put(fp, use);
						}
					}
					IEnumerator<AttributeUse> values = map.valueIterator();
					while (values.MoveNext())
					{
						extendedAttributes.addAttributeUse(values.Current);
					}
					// In a restriction only the local wildcard is carried over; the base type's
					// wildcard is not inherited.
					AttributeWildcard wildcard = getAttributeGroup().getAttributeWildcard();
					if (wildcard != null)
					{
						extendedAttributes.setAnyAttribute(wildcard);
					}
				}
				else
				{
					// A base that is not a user complex type has no combined group to inherit, so
					// the local group is used.
					extendedAttributes = attributes;
				}

				return true;
			}
		}

		public override int getBlock()
		{
			return block;
		}

		public bool isAbstract()
		{
			return _abstract;
		}

		public bool isComplexContent()
		{
			// Every variety other than SIMPLE counts as complex content, including EMPTY and
			// MIXED.
			return !(variety == ComplexVariety.SIMPLE);
		}

		public bool isSimpleContent()
		{
			return variety == ComplexVariety.SIMPLE;
		}

		/// <summary>
		/// Determine if the type uses xs:all compositor
		/// </summary>
		/// <returns>true if the content model uses xs:all</returns>
		public bool isAllContent()
		{
			return allContent;
		}

		/// <summary>
		/// Determine if the type uses xs:all compositor
		/// </summary>
		/// <returns>true if the content model uses xs:all</returns>
		public bool computeIsAllContent()
		{
			// Computes the flag and stores it in allContent. Simple content is never xs:all. A
			// local model group counts if an xs:all appears anywhere in it, as containsAll(true)
			// reports. An extension with no local particle takes the base type's cached flag.
			if (isSimpleContent())
			{
				return false;
			}
			else if (particle is ModelGroupParticle && ((ModelGroupParticle)particle).getGroup().containsAll(true))
			{
				return allContent = true;
			}
			else if (particle == null && getDerivationMethod() == DERIVATION_EXTENSION)
			{
				SchemaType b = getBaseType();
				if (b is ComplexType)
				{
					return allContent = ((ComplexType)b).isAllContent();
				}
			}
			return allContent = false;
		}

		public bool apparentlyEquals(object obj)
		{
			if (obj is UserComplexType)
			{
				UserComplexType o = (UserComplexType)obj;
				// Two types can only match if at least one is anonymous or both have the same
				// fingerprint. They must then also have apparently equal base types and the same
				// variety.
				if (isAnonymousType() || o.isAnonymousType() || getFingerprint() == o.getFingerprint())
				{
					if (PreparedSchema.apparentlyEqual(getBaseType(), o.getBaseType()))
					{
						return variety == o.variety;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// In an xs:all content model, get the ModelGroupParticle whose child particles are the xs:all
		/// ElementParticles.
		/// </summary>
		/// <returns>The ModelGroupParticle containing the child particles of the xs:all compositor.
		/// Normally this will be the particle itself, but nested groups are skipped</returns>
		public ModelGroupParticle getAllCompositor()
		{
			// Works on the extended particle, so makeExtendedParticle must already have run. When
			// the top group is not itself xs:all, the method follows the first child of each
			// nested group down to the xs:all group. It throws if it finds an empty group, a first
			// child identical to the particle it just came from, or a first child that is not a
			// group.
			if (extendedParticle is ModelGroupParticle)
			{
				ModelGroup mg = ((ModelGroupParticle)extendedParticle).getGroup();
				if (mg is AllModelGroup)
				{
					return (ModelGroupParticle)extendedParticle;
				}
				else if (mg.containsAll(true))
				{
					ModelGroupParticle p = (ModelGroupParticle)extendedParticle;
					while (true)
					{
						IEnumerator<Particle> iter = mg.getParticles().GetEnumerator();
						Particle pp;
						if (iter.MoveNext())
						{
							pp = iter.Current;
						}
						else
						{
							throw new IllegalStateException("Empty group");
						}
						if (pp is ModelGroupParticle)
						{
							if (pp == p)
							{
								throw new IllegalStateException("Circular group");
							}
							p = (ModelGroupParticle)pp;
							mg = p.getGroup();
							if (mg is AllModelGroup)
							{
								return p;
							}
						}
						else
						{
							break;
						}
					}
					throw new IllegalStateException("Failure finding xs:all model group");
				}
				else
				{
					return null;
				}
			}
			else
			{
				// An extension with no content of its own takes its xs:all compositor from the
				// base type. The cast assumes that a complex base reporting xs:all is a
				// UserComplexType.
				if (extendedParticle == null && getDerivationMethod() == DERIVATION_EXTENSION)
				{
					SchemaType b = getBaseType();
					if (b is ComplexType && ((ComplexType)b).isAllContent())
					{
						return ((UserComplexType)b).getAllCompositor();
					}
				}
			}
			return null;
		}

		public void setSimpleContentTypeReference(TypeReference reference)
		{
			simpleContentTypeRef = reference;
		}

		public TypeReference getSimpleContentTypeReference()
		{
			// Filled in lazily and cached. A simple base type's own reference is used; a complex
			// user base passes on its reference recursively. For complex content with nothing set,
			// the result is null.
			if (simpleContentTypeRef == null && isSimpleContent())
			{
				SchemaType baseType = getBaseType();
				if (baseType.isSimpleType())
				{
					simpleContentTypeRef = getBaseTypeReference();
				}
				else if (baseType is UserComplexType)
				{
					simpleContentTypeRef = ((UserComplexType)baseType).getSimpleContentTypeReference();
				}
			}
			return simpleContentTypeRef;
		}

		public SimpleType getSimpleContentType()
		{
			TypeReference reference = getSimpleContentTypeReference();
			if (reference == null)
			{
				return null;
			}
			// The cast fails if the reference points at a type that is not simple. A
			// SimpleTypeDefinition is swapped for its working type before it is returned.
			SimpleType contentType = (SimpleType)reference.getTarget();
			if (contentType is SimpleTypeDefinition)
			{
				contentType = ((SimpleTypeDefinition)contentType).getWorkingType();
			}
			return contentType;
		}


		/// <summary>
		/// Say whether this complex type is a restricted complex type
		/// </summary>
		/// <returns>true if this type was derived from another type using a <code>restriction</code>
		/// element as opposed to using an <code>extension</code> element</returns>
		public bool isRestricted()
		{
			return restricted;
		}

		public bool isEmptyContent()
		{
			return variety == ComplexVariety.EMPTY;
		}

		public bool isMixedContent()
		{
			return variety == ComplexVariety.MIXED;
		}

		public override bool isSimpleType()
		{
			return false;
		}

		public override bool isAtomicType()
		{
			return false;
		}

		public override bool isIdType()
		{
			// For simple content this assumes that getSimpleContentType resolves to a non-null
			// type.
			return isSimpleContent() && getSimpleContentType().isIdType();
		}

		public override bool isIdRefType()
		{
			return isSimpleContent() && getSimpleContentType().isIdRefType();
		}

		/// <summary>
		/// Get the open content wildcard
		/// </summary>
		/// <returns>the open content wildcard. Null for no open content.</returns>

		public Wildcard getOpenContentWildcard()
		{
			return openContentWildcard;
		}

		/// <summary>
		/// Get the open content mode
		/// </summary>
		/// <returns>the open content mode</returns>

		public OpenContentVariety getOpenContentMode()
		{
			return openContentMode;
		}

		public string getOpenContentModeString()
		{
			// Gives the lowercase mode names. The "open content" property in
			// getComponentAsFunction tests these strings.
			switch (openContentMode)
			{
				case OpenContentVariety.ABSENT:
					return "absent";
				case OpenContentVariety.NONE:
					return "none";
				case OpenContentVariety.INTERLEAVE:
					return "interleave";
				case OpenContentVariety.SUFFIX:
					return "suffix";
				default:
					return null;
			}
		}

		public void setAbstract(bool isAbstract)
		{
			_abstract = isAbstract;
		}

		public void setAnyAttribute(AttributeWildcard wildcard)
		{
			attributes.setAnyAttribute(wildcard);
		}

		public void setNonInheritedAnyAttribute(AttributeWildcard wildcard)
		{
			// Needs setEmptyCombinedAttributeGroup to have been called first; otherwise
			// extendedAttributes is null here.
			attributes.setAnyAttribute(wildcard);
			extendedAttributes.setAnyAttribute(wildcard);
		}

		/// <param name="block">the prohibited methods of derivation</param>

		public void setBlock(int block)
		{
			this.block = block;
		}


		public void setVariety(ComplexVariety variety)
		{
			this.variety = variety;
		}

		public void setRestriction(bool restricted)
		{
			this.restricted = restricted;
		}

		public void setParticle(Particle particle)
		{
			this.particle = particle;
		}

		/// <param name="wildcard">the open content wildcard</param>
		/// <param name="mode">the open content mode: "none", "interleave", "suffix"</param>
		/// <param name="appliesToEmpty">True if the open content model also applies when the type
		/// otherwise has empty content</param>

		public void setOpenContentWildcard(Wildcard wildcard, string mode, bool appliesToEmpty)
		{
			openContentWildcard = wildcard;
			// Mode strings are matched exactly and case-sensitively, and only these three are
			// accepted. "absent" and any other value throw IllegalArgumentException.
			if ("interleave".Equals(mode))
			{
				openContentMode = OpenContentVariety.INTERLEAVE;
			}
			else if ("suffix".Equals(mode))
			{
				openContentMode = OpenContentVariety.SUFFIX;
			}
			else if ("none".Equals(mode))
			{
				openContentMode = OpenContentVariety.NONE;
			}
			else
			{
				throw new IllegalArgumentException("Invalid value of open content mode - " + mode);
			}
			openContentAppliesToEmpty = appliesToEmpty;
		}

		public void addAssertion(Assertion assertion)
		{
			// The set is created lazily with a small starting capacity. Adding an assertion that
			// is already present has no effect.
			if (assertions == null)
			{
				assertions = new HashSet<Assertion>(4);
			}
			assertions.Add(assertion);
		}

		public bool hasAssertions()
		{
			return assertions != null && assertions.Count != 0;
		}

		public ISet<Assertion> getAssertions()
		{
			// When assertions exist, the live set is returned, so callers that add to it change
			// this type. Otherwise a new empty set is returned, and additions to it are lost.
			if (assertions == null)
			{
				return new HashSet<Assertion>();
			}
			else
			{
				return assertions;
			}
		}

		/// <summary>
		/// Get the assertions defined in this type that have a given sweep value
		/// </summary>
		/// <param name="sweep">the required sweep value</param>
		/// <returns>the set of matching assertions</returns>

		public ISet<Assertion> getAssertions(Sweep sweep)
		{
			if (assertions == null)
			{
				return new HashSet<Assertion>();
			}
			else
			{
				// Returns a filtered copy, so changes to the result do not affect this type.
				HashSet<Assertion> set = new HashSet<Assertion>(assertions.Count);
				foreach (Assertion a in assertions)
				{
					if (a.getSweep() == sweep)
					{
						set.Add(a);
					}
				}
				return set;
			}
		}

		/// <summary>
		/// Check that this complex type is not defined circularly (that is,
		/// that it is not possible to get back to this type by following
		/// base type references)
		/// </summary>
		/// <param name="references">A stack containing the derivation path</param>
		/// <param name="compiler">The schema compiler</param>
		/// <exception cref="SchemaException">Throws a SchemaException is a circularity is found</exception>

		public override void lookForCycles(Stack<SchemaComponent> references, SchemaCompiler compiler)
		{
			// The stack holds the types on the derivation path currently being followed. Example:
			// A extends B and B extends A. Checking A pushes A, B's check pushes B, and following
			// B's base finds A already on the stack; the error is reported and SchemaException is
			// thrown.
			foreach (SchemaComponent comp in references)
			{
				if (((SchemaType)comp).isSameType(this))
				{
					compiler.error("The definition of the complex type " + getDescription() + " is circular", this);
					throw new SchemaException("Circular definition found");
				}
			}
			// Pushing before following the base and popping afterwards keeps only the current
			// chain on the stack. A base that cannot be resolved ends the walk without an error.
			references.Push(this);
			getBaseTypeReference().tryToResolve(compiler, false);
			if (getBaseTypeReference().isResolved())
			{
				SchemaType target = (SchemaType)getBaseTypeReference().getTarget();
				if (target is UserSchemaComponent)
				{
					((UserSchemaComponent)target).lookForCycles(references, compiler);
				}
			}
			references.Pop();
		}

		/// <summary>
		/// Fix up references between schema components.
		/// </summary>
		/// <param name="compiler">the compiler</param>
		/// <returns>true if all fixups were successful, false if unsuccessful</returns>
		public override bool fixup(SchemaCompiler compiler)
		{
			// Only an UNVALIDATED type runs the checks. Any other status falls through to mark the
			// type VALIDATED and return true. That includes a re-entrant call made while this type
			// is VALIDATING, so recursion through cyclic references stops.
			if (getFixupStatus() == SchemaValidationStatus.UNVALIDATED)
			{
				setFixupStatus(SchemaValidationStatus.VALIDATING);

				if (attributes != null)
				{
					if (!attributes.fixup(compiler))
					{
						setFixupStatus(SchemaValidationStatus.INVALID);
						return false;
					}
				}
				if (simpleContentTypeRef != null)
				{
					// A simple content type that cannot be resolved, or that fails its own fixup,
					// makes this type INVALID.
					SchemaType source = (SchemaType)PreparedSchema.validateReference(simpleContentTypeRef, compiler, false);
					if (source == null)
					{
						setFixupStatus(SchemaValidationStatus.INVALID);
						return false;
					}
					else if (source is UserSchemaComponent)
					{
						if (!((UserSchemaComponent)source).fixup(compiler))
						{
							setFixupStatus(SchemaValidationStatus.INVALID);
							return false;
						}
					}
				}
				if (getBaseTypeReference() != null)
				{
					// Only a base type that cannot be resolved fails here. The outcome of the
					// base's own fixup is not checked, and neither is the outcome of the particle
					// fixup further down.
					SchemaType source = (SchemaType)PreparedSchema.validateReference(getBaseTypeReference(), compiler, true);
					if (source == null)
					{
						setFixupStatus(SchemaValidationStatus.INVALID);
						return false;
					}
					if (source is UserSchemaComponent)
					{
						((UserSchemaComponent)source).fixup(compiler);
					}
				}

				if (particle != null)
				{
					particle.fixup(compiler);
				}
			}
			setFixupStatus(SchemaValidationStatus.VALIDATED);
			return true;
		}




		public override bool validate(SchemaCompiler compiler)
		{
			bool ok = true;
			// A type whose fixup failed is never validated.
			if (getFixupStatus() == SchemaValidationStatus.INVALID)
			{
				return false;
			}
			if (!isValidationNeeded())
			{
				return true;
			}
			// Marking VALIDATING before recursing into the base type lets the checks that follow
			// see this type as in progress.
			setValidationStatus(SchemaValidationStatus.VALIDATING);
			if (particle != null)
			{
				ok = particle.validate(compiler);
				if (!ok)
				{
					setValidationStatus(SchemaValidationStatus.INVALID);
					return false;
				}
			}
			if (getBaseTypeReference() != null)
			{
				// The base reference must resolve before anything that reads getBaseType runs.
				PreparedSchema.validateReference(getBaseTypeReference(), compiler, true);
				if (!getBaseTypeReference().isResolved())
				{
					setValidationStatus(SchemaValidationStatus.INVALID);
					return false;
				}
			}
			SchemaType baseType = getBaseType();
			if (baseType is UserComplexType)
			{
				// Cycles are checked before recursing into the base's validate; a cycle throws
				// SchemaException out of this method. The base's assertions are then copied in, so
				// subsumes compares complete inherited sets.
				lookForCycles(new Stack<SchemaComponent>(), compiler);
				ok &= ((UserComplexType)baseType).validate(compiler);
				foreach (Assertion a in ((UserComplexType)baseType).getAssertions())
				{
					addAssertion(a);
				}
			}

			if (ok && isSimpleContent())
			{
				// The simple content type is settled only when the base type has validated
				// successfully.
				ok &= validateSimpleContent(compiler, baseType);
			}

			if (ok)
			{
				// Built only after the base type is validated, because the merge reads the base
				// type's combined group.
				ok = makeCombinedAttributeGroup();
			}
			if (ok)
			{
				ok = extendedAttributes.validate(compiler);
			}
			// The derivation checks run even when ok is already false. The &= keeps any earlier
			// failure while still reporting the errors these checks find.
			if (getDerivationMethod() == DERIVATION_EXTENSION)
			{
				ok &= validateExtension(compiler, baseType);
			}
			else if (getDerivationMethod() == DERIVATION_RESTRICTION)
			{
				ok &= validateRestriction(compiler, baseType);
			}



			// perform any model group optimisation

			allContent = computeIsAllContent();

			// The state machine is compiled only for a valid type. The query methods that call
			// getCompiledComplexType depend on it having been built.
			if (ok)
			{
				// compile a state machine to implement the content model, if possible


				compiler.getPreparedSchema().compileComplexType(compiler, this);
			}
			// Every path through validate ends with a final VALIDATED or INVALID status.
			setValidationStatus(ok ? SchemaValidationStatus.VALIDATED : SchemaValidationStatus.INVALID);
			return ok;
		}

		private bool validateSimpleContent(SchemaCompiler compiler, SchemaType baseType)
		{
			// The content type is still unknown, so it is taken from the base type. A simple base
			// gives its own reference, and a complex base with simple content passes on its
			// reference. A base with complex content is an error.
			if (simpleContentTypeRef == null)
			{
				// Identify the simple content type. At this stage baseType is known to be a validated type,
				// or null

				if (getValidationStatus() == SchemaValidationStatus.INVALID)
				{
					// A type already marked INVALID is not analysed further.
					setValidationStatus(SchemaValidationStatus.INVALID);
					return false;
				}
				if (baseType.isSimpleType())
				{
					simpleContentTypeRef = getBaseTypeReference();
				}
				else if (baseType.isComplexType() && ((ComplexType)baseType).isSimpleContent())
				{
					simpleContentTypeRef = ((UserComplexType)baseType).getSimpleContentTypeReference();
				}
				else
				{
					string message = "The complex type " + getDescription();
					message += " has simple content but its base type has complex content";
					compiler.error(message, this);
					setValidationStatus(SchemaValidationStatus.INVALID);
					return false;
				}
			}

			// A SimpleTypeDefinition is resolved again through the prepared schema by its name.
			// The reference is then retargeted to the registered type, or to that type's working
			// type. A registered type that is INVALID or complex fails this type.
			SimpleType source = (SimpleType)PreparedSchema.validateReference(getSimpleContentTypeReference(), compiler, false);
			if (source is SimpleTypeDefinition) {
				SchemaType actual = compiler.getPreparedSchema().getSchemaType(source.getStructuredQName());
				if (actual != null)
				{
					if (actual.getValidationStatus() == SchemaValidationStatus.INVALID)
					{
						setValidationStatus(SchemaValidationStatus.INVALID);
						return false;
					}
					else if (actual.isSimpleType())
					{
						if (actual is SimpleTypeDefinition)
						{
							actual = ((SimpleTypeDefinition)actual).getWorkingType();
						}
						getSimpleContentTypeReference().setTarget(actual);
					}
					else
					{
						string message = "The complex type " + getDescription();
						message += " has simple content that references a complex type";
						compiler.error(message, this);
						setValidationStatus(SchemaValidationStatus.INVALID);
						return false;
					}
				}

				// Only a user-defined simple content type needs its own validation; other simple
				// types are accepted.
				if (getSimpleContentType() is UserSimpleType)
				{
					return ((UserSimpleType)getSimpleContentType()).validate(compiler);
				}
			}
			return true;
		}

		private bool validateExtension(SchemaCompiler compiler, SchemaType baseType)
		{
			PreparedSchema schema = compiler.getPreparedSchema();

			// validateExtension registers each extension with its ancestors at its end. Finding
			// this type already registered under the base means the extension checks have passed
			// before, so they are skipped.
			if (baseType is UserDefinedType)
			{
				foreach (UserComplexType sub in schema.getExtensionsOfType((UserDefinedType)baseType))
				{
					if (sub.getTypeName().Equals(getTypeName()) && sub.isSameType(this))
					{
						// this is a duplicate entry. No need to check it it has against the
						// base type, we've done it once already
						return true;
					}
				}
			}


			// Check that the derivation is allowed by the base type

			if (!baseType.allowsDerivation(DERIVATION_EXTENSION))
			{
				// The base type is asked whether it allows derivation with the extension bit.
				string message = "The complex type " + getDescription() + " is derived by extension, but the base type prohibits extension";
				compiler.error(message, this);
				setValidationStatus(SchemaValidationStatus.INVALID);
				return false;
			}


			// An element-only extension that adds no content to an empty base type becomes EMPTY
			// and drops its particle, so the checks that follow see empty content.
			if (variety == ComplexVariety.ELEMENT_ONLY && isLocallyEmpty() && isEmptyContent(baseType))
			{
				variety = ComplexVariety.EMPTY;
				particle = null;
			}


			if (isComplexContent() && baseType.isSimpleType())
			{
				// A simple base type can only be extended with simple content.
				string message = "The type " + getDescription() + " has complex content so it cannot be based on the simple type " + baseType.getDescription();
				compiler.error(message, this);
				setValidationStatus(SchemaValidationStatus.INVALID);
				return false;
			}

			// Language version 10 selects the XSD 1.0 rules: xs:all may only extend an empty type,
			// and an xs:all type may only be extended with empty content.
			if (compiler.getLanguageVersion() == 10)
			{
				if (isAllParticle(particle) && !isEmptyContent(baseType))
				{
					string message = "The type " + getDescription() + " is defined with xs:all so (in XSD 1.0) it cannot be derived by extension from a non-empty type";
					compiler.error(message, this);
					setValidationStatus(SchemaValidationStatus.INVALID);
					return false;
				}
				if (!isLocallyEmpty() && baseType is UserComplexType && isAllParticle(((UserComplexType)baseType).particle))
				{
					string message = "In XSD 1.0, a type cannot be derived by extension from a type defined using xs:all unless the extension is empty";
					compiler.error(message, this);
					setValidationStatus(SchemaValidationStatus.INVALID);
					return false;
				}
			}
			else
			{
				// In XML Schema 1.1, xs:all is allowed to have an empty content model

				if (isAllParticle(particle) && baseType is UserComplexType)
				{
					// Under the later rules, xs:all may extend another xs:all type only when both
					// particles have the same minOccurs. A base all-group that is mixed and has no
					// element content is rejected as well. The merged particle is then built and
					// validated at once.
					if (isAllParticle(((UserComplexType)baseType).particle))
					{
						AllModelGroup mg = (AllModelGroup)((ModelGroupParticle)((UserComplexType)baseType).particle).getGroup();
						if (mg.getSimplifiedContentModel().Count == 0 && ((UserComplexType)baseType).isMixedContent())
						{
							string message = "The type " + getDescription() + " defined with xs:all cannot be derived by extension from a base type that is defined using xs:all with mixed content but no element content. This is because the base type is treated as if the compositor were xs:sequence rather than xs:all";
							compiler.error(message, this);
							setValidationStatus(SchemaValidationStatus.INVALID);
							return false;
						}
						if (particle.getMinOccurs() != ((UserComplexType)baseType).particle.getMinOccurs())
						{
							string message = "The type " + getDescription() + " defined with xs:all cannot be derived by extension from a base type that is defined using xs:all because the two xs:all particles have different minOccurs values";
							compiler.error(message, this);
							setValidationStatus(SchemaValidationStatus.INVALID);
							return false;
						}
						Particle combined = makeExtendedParticle(compiler);
						if (combined != null && !combined.validate(compiler))
						{
							setValidationStatus(SchemaValidationStatus.INVALID);
							return false;
						}
					}
					else if (!((UserComplexType)baseType).isEmptyContent())
					{
						// An xs:all extension over a base that is not xs:all is allowed only when
						// the base has empty content.
						string message = "The type " + getDescription() + " is defined with xs:all so it cannot be derived by extension unless the base type is empty or is itself defined with xs:all";
						compiler.error(message, this);
						setValidationStatus(SchemaValidationStatus.INVALID);
						return false;
					}
				}
				// Adding non-empty content that is not xs:all to an xs:all base is rejected.
				if (!isLocallyEmpty() && !isAllParticle(particle) && baseType is UserComplexType && isAllParticle(((UserComplexType)baseType).particle))
				{
					string message = "A type cannot be derived by extension from a type defined using xs:all unless the extension is empty or the extension is itself defined using xs:all";
					compiler.error(message, this);
					setValidationStatus(SchemaValidationStatus.INVALID);
					return false;
				}
			}


			// Complex content over a base with simple content is an error, with one exception.
			// Under XSD 1.0, an empty local content model turns this type into simple content, and
			// validation is rerun from UNVALIDATED; that rerun supplies the result.
			if (isComplexContent() && baseType is UserComplexType && ((UserComplexType)baseType).isSimpleContent())
			{
				if (isLocallyEmpty() && compiler.getLanguageVersion() == 10)
				{
					setVariety(ComplexVariety.SIMPLE);
					setValidationStatus(SchemaValidationStatus.UNVALIDATED);
					return validate(compiler);
				}
				else
				{
					string message = "The type " + getDescription() + " has complex content so it cannot be derived by extension from the complex type " + baseType.getDescription() + " which has simple content";
					compiler.error(message, this);
					setValidationStatus(SchemaValidationStatus.INVALID);
					return false;
				}
			}


			// A simple-content extension needs a base type that has simple content. xs:anyType is
			// named separately in the error message.
			if (isSimpleContent() && !baseType.isSimpleType())
			{
				if (baseType is AnyType)
				{
					string message = "The type " + getDescription() + " has simple content so it cannot be derived by extension from xs:anyType";
					compiler.error(message, this);
					setValidationStatus(SchemaValidationStatus.INVALID);
					return false;
				}
				else if (!((ComplexType)baseType).isSimpleContent())
				{
					string message = "The type " + getDescription() + " has simple content so it cannot be derived by extension from the type " + baseType.getDescription() + " which has complex content";
					compiler.error(message, this);
					setValidationStatus(SchemaValidationStatus.INVALID);
					return false;
				}
			}

			if (baseType.isComplexType())
			{
				ComplexType targetComplexType = (ComplexType)baseType;

				// Mixed content needs a base type that is mixed, empty, or xs:anyType.
				// Element-only local content may not extend a mixed base. Empty local content over
				// a mixed base becomes MIXED.
				if (isMixedContent())
				{
					if (!(baseType is AnyType) && !targetComplexType.isMixedContent() && !targetComplexType.isEmptyContent())
					{
						string message = "The type " + getDescription() + " has mixed content, so its base type must have mixed or empty content";
						compiler.error(message, this);
						setValidationStatus(SchemaValidationStatus.INVALID);
						return false;
					}
				}
				else if (particle != null)
				{
					if (targetComplexType.isMixedContent())
					{
						string message = "The type " + getDescription() + " has element-only content, so it cannot be derived by extension from a type with mixed content";
						compiler.error(message, this);
						setValidationStatus(SchemaValidationStatus.INVALID);
						return false;
					}
				}
				else if (isLocallyEmpty() && targetComplexType.isMixedContent())
				{
					setVariety(ComplexVariety.MIXED);
				}


				// validate open content

				if (baseType is UserComplexType)
				{
					// With no local wildcard, the base type's wildcard and mode are copied.
					// Otherwise, if the base has a wildcard, this type must be interleaved
					// whenever the base is, and the two wildcards are merged into a union. This
					// type's own mode is kept.
					if (openContentWildcard == null)
					{
						openContentWildcard = ((UserComplexType)baseType).getOpenContentWildcard();
						openContentMode = ((UserComplexType)baseType).getOpenContentMode();
					}
					else
					{
						Wildcard baseWildcard = ((UserComplexType)baseType).getOpenContentWildcard();
						bool baseIsInterleaved = ((UserComplexType)baseType).getOpenContentMode() == OpenContentVariety.INTERLEAVE;
						if (baseWildcard != null)
						{
							if (openContentWildcard != null && baseIsInterleaved && openContentMode != OpenContentVariety.INTERLEAVE)
							{
								string message = "Invalid extension. The type " + getDescription() + " has interleaved open content, but its base type has suffix open content";
								compiler.error(message, this);
								setValidationStatus(SchemaValidationStatus.INVALID);
								return false;
							}
							else if (openContentWildcard == null)
							{
								string message = "Invalid extension. The base type of type " + getDescription() + " allows open content, but this type does not";
								compiler.error(message, this);
								setValidationStatus(SchemaValidationStatus.INVALID);
								return false;
							}
							else if (openContentWildcard != null)
							{
								openContentWildcard = Wildcard.makeUnion(openContentWildcard, baseWildcard, getNamePool());
							}
						}
					}
				}

				if (isComplexContent())
				{
					// For complex content, the base and local particles are merged and the result
					// is validated here, so errors in the combined model are found now.
					Particle combined = makeExtendedParticle(compiler);
					if (combined != null && !combined.validate(compiler))
					{
						setValidationStatus(SchemaValidationStatus.INVALID);
						return false;
					}
				}

				// Each local attribute is checked against every ancestor that was derived by
				// restriction from a user complex type. Example: C extends B, B restricts A, and A
				// declares attribute x as xs:decimal. If C redeclares x as xs:string,
				// checkTypeDerivationIsOK throws and the extension is rejected.
				foreach (AttributeUse use in attributes.getAttributeUses())
				{
					StructuredQName name = use.getTargetComponentName();
					if (baseType is UserComplexType)
					{
						for (SchemaType bType = baseType; bType is UserComplexType; bType = ((UserComplexType)bType).getBaseType())
						{
							int derivationMethod = bType.getDerivationMethod();
							SchemaType newBase = bType.getBaseType();
							if (newBase is UserComplexType && derivationMethod == DERIVATION_RESTRICTION)
							{
								AttributeUse baseUse = ((UserComplexType)newBase).getCombinedAttributeGroup().getAttributeUse(name);
								if (baseUse != null)
								{
									SchemaType baseDecl = baseUse.getAttributeDeclaration().getType();
									if (baseDecl != null)
									{
										SchemaType derivedDecl = use.getAttributeDeclaration().getType();
										try
										{
											derivedDecl.checkTypeDerivationIsOK(baseDecl, 0);
										}
										catch (SchemaException err)
										{
											string message = "The type " + getDescription() + " is derived by extension, and reintroduces attribute " + name.getStructuredQName().getEQName() + " which was defined in the content model of the ancestor type " + newBase.getDescription() + " with an incompatible type. " + err.Message;
											compiler.error(message, this);
											setValidationStatus(SchemaValidationStatus.INVALID);
											return false;
										}
									}
								}
							}
						}
					}
				}

				if (particle != null) {
					IntHashSet names = new IntHashSet(10);
					// The element-name check uses the compiled content models of the ancestor
					// bases; getElementParticleType throws if a base has not been compiled. Each
					// permitted element name has its type checked against the type that ancestor
					// gives it.
					particle.gatherAllPermittedElements(schema, names, true);
					IntIterator iterator = names.iterator();
					while (iterator.hasNext())
					{
						int name = iterator.next();

						if (baseType is UserComplexType)
						{
							for (SchemaType bType = baseType; bType is UserComplexType; bType = ((UserComplexType)bType).getBaseType())
							{
								int derivationMethod = bType.getDerivationMethod();
								SchemaType newBase = bType.getBaseType();
								if (newBase is UserComplexType && derivationMethod == DERIVATION_RESTRICTION)
								{
									SchemaType baseDecl = ((UserComplexType)newBase).getElementParticleType(name, schema, false);
									if (baseDecl != null)
									{
										SchemaType derivedDecl = particle.getElementParticleType(name, schema);
										try
										{
											derivedDecl.checkTypeDerivationIsOK(baseDecl, 0);
										}
										catch (SchemaException err)
										{
											string message = "The type " + getDescription() + " is derived by extension, and reintroduces element " + getNamePool().getClarkName(name) + " which was defined in the content model of the ancestor type " + newBase.getDescription() + " with an incompatible type. " + err.Message;
											compiler.error(message, this);
											setValidationStatus(SchemaValidationStatus.INVALID);
											return false;
										}
									}
								}
							}
						}
					}
				}
			}


			// Register this type with the baseType. We register the name of the actual base type in this
			// case only; we also need to register a base type that is another UDT in this derivation;
			// and from the base type in this derivation we must go on to see its base type.

			var baseUDT = baseType;
			// This type is registered as an extension of every user-defined ancestor, with a
			// SimpleTypeDefinition swapped for its working type. The duplicate check at the start
			// of validateExtension reads this registration.
			while (baseUDT is UserDefinedType)
			{
				if (baseUDT is SimpleTypeDefinition)
				{
					baseUDT = ((SimpleTypeDefinition)baseUDT).getWorkingType();
				}
				schema.registerExtensionOfUserDefinedType((UserDefinedType)baseUDT, this);
				baseUDT = baseUDT.getBaseType();
			}

			// Registration continues through built-in simple ancestors, keyed by fingerprint,
			// until the chain reaches a type that is not a built-in simple type.
			while (baseUDT is SimpleType && ((SimpleType)baseUDT).isBuiltInType())
			{

				// we also have to handle extension of a built-in type...

				compiler.getPreparedSchema().registerExtensionOfBuiltInType(baseUDT.getFingerprint(), this);
				baseUDT = baseUDT.getBaseType();
			}

			return true;
		}




		/// <summary>
		/// Validate a restriction
		/// </summary>
		/// <param name="compiler">the compiler</param>
		/// <param name="baseType">the base type</param>
		/// <returns>true if valid</returns>
		private bool validateRestriction(SchemaCompiler compiler, SchemaType baseType)
		{
			// The base type is asked whether it allows derivation with the restriction bit.
			if (!baseType.allowsDerivation(DERIVATION_RESTRICTION))
			{
				string message = "The complex type " + getDescription() + " is derived by restriction, but the base type prohibits restriction";
				compiler.error(message, this);
				setValidationStatus(SchemaValidationStatus.INVALID);
				return false;
			}


			// An element-only restriction with empty local content becomes EMPTY, unless its open
			// content wildcard also applies to empty content.
			if (variety == ComplexVariety.ELEMENT_ONLY)
			{
				if (openContentWildcard == null || !openContentAppliesToEmpty)
				{
					if (isLocallyEmpty())
					{
						variety = ComplexVariety.EMPTY;
						particle = null;
					}
				}
			}


			// A complex type can never restrict a simple type.
			if (baseType.isSimpleType())
			{
				string message = "The complex type " + getDescription();
				message += " is defined as a restriction of the simple type ";
				message += baseType.getDescription();
				compiler.error(message, this);
				setValidationStatus(SchemaValidationStatus.INVALID);
				return false;
			}
			else if (baseType.isComplexType())
			{
				ComplexType complexBaseType = (ComplexType)baseType;

				bool simpleTypeOK = false;
				// Simple content over a base that also has simple content needs the two simple
				// types to derive validly. Otherwise the base must be mixed and emptiable, and
				// this type must name a simple type whose base is neither null nor anySimpleType.
				if (isSimpleContent())
				{
					if (complexBaseType.isSimpleContent())
					{
						SimpleType derivedType = getSimpleContentType();
						SimpleType baseTypeType = complexBaseType.getSimpleContentType();
						string reason;
						if (derivedType == null || baseTypeType == null)
						{
							reason = "Cannot establish the simple content type";
						}
						else
						{
							reason = UserSimpleType.isTypeDerivationOK(derivedType, baseTypeType, 0);
						}
						if (reason == null)
						{
							simpleTypeOK = true;
						}
						else
						{
							string message = "The complex type " + getDescription() + " has simple content of a type that is not validly derived from that of the base type. " + reason;
							compiler.error(message, this);
							setValidationStatus(SchemaValidationStatus.INVALID);
							return false;
						}
					}
					if (!simpleTypeOK)
					{
						if (!complexBaseType.isMixedContent())
						{
							string message = "The complex type " + getDescription();
							message += " has simple content so its base type, if complex, must have mixed content";
							compiler.error(message, this);
							setValidationStatus(SchemaValidationStatus.INVALID);
							return false;
						}
						if (!((ComplexType)baseType).isEmptiable())
						{
							string message = "The complex type " + getDescription() + " has simple content so its base type, if complex, must allow empty content";
							compiler.error(message, this);
							setValidationStatus(SchemaValidationStatus.INVALID);
							return false;
						}
						// At this point a non-null simple content type is assumed.
						var simpleContentTypeDerived = getSimpleContentType().getBaseType();
						if (simpleContentTypeDerived == null || simpleContentTypeDerived is AnySimpleType)
						{
							string message = "The complex type " + getDescription() + " has simple content and its base type is a mixed complex type, so it must specify a simpleType";
							compiler.error(message, this);
							setValidationStatus(SchemaValidationStatus.INVALID);
							return false;
						}
					}
				}
				else if (complexBaseType.isSimpleContent())
				{
					string message = "The complex type " + getDescription() + " has complex content, but is derived by restriction from a base type that has simple content";
					compiler.error(message, this);
					setValidationStatus(SchemaValidationStatus.INVALID);
					return false;
				}

				// Mixed content can only restrict a base type that is also mixed.
				if (isMixedContent() && !((ComplexType)baseType).isMixedContent())
				{
					string message = "The complex type " + getDescription() + " has mixed content so its base type must also have mixed content";
					compiler.error(message, this);
					setValidationStatus(SchemaValidationStatus.INVALID);
					return false;
				}

				if (particle != null)
				{
					// A pointless wrapper group is simplified. A group that is empty, element-only
					// and not a choice turns the type EMPTY, unless open content applies to empty
					// content. A group with a single child that is not xs:all is replaced by that
					// child. The cast assumes a pointless particle is a ModelGroupParticle.
					if (particle.isPointless(null))
					{
						ModelGroup group = ((ModelGroupParticle)particle).getGroup();
						IList<Particle> cm = group.getSimplifiedContentModel();
						if (variety == ComplexVariety.ELEMENT_ONLY &&
								cm.Count == 0 &&
								!(group is ChoiceModelGroup) &&
								(openContentWildcard == null || !openContentAppliesToEmpty))
						{
							// a pointless group that has no particles, e.g. (<xsd:any/>)
							particle = null;
							variety = ComplexVariety.EMPTY;
						}
						else if (cm.Count == 1 && !(group is AllModelGroup))
						{
							particle = cm[0];
						}
					}
					else if (particle is ModelGroupParticle && particle.getMinOccurs() == 1 && particle.getMaxOccurs() == 1)
					{
						((ModelGroupParticle)particle).getGroup().getSimplifiedContentModel();
					}
				}
				// Attribute and content-model subsumption are checked last, after the structural
				// rules above have passed.
				return isValidRestriction(baseType, compiler);
			}
			else
			{
				return true;
			}
		}





		private static bool isAllParticle(Particle particle)
		{
			// True only for a model-group particle whose group is xs:all; false for null and for
			// element or wildcard particles.
			return particle is ModelGroupParticle &&
				((ModelGroupParticle)particle).getGroup() is AllModelGroup;
		}


		/// <returns>true if this complex type has an empty content model</returns>
		private bool isLocallyEmpty()
		{
			// Looks only at the local particle. Null, or maxOccurs 0, counts as empty. An empty
			// sequence or all group is empty. An empty choice counts only when its minOccurs is 0.
			// A single element or wildcard particle is never empty.
			if (isSimpleContent())
			{
				return false;
			}
			if (particle == null || particle.getMaxOccurs() == 0)
			{
				return true;
			}
			if (particle is ModelGroupParticle)
			{
				ModelGroup mg = ((ModelGroupParticle)particle).getGroup();
				return (mg.isEmpty() &&
						(mg is AllModelGroup || mg is SequenceModelGroup ||
						 (mg is ChoiceModelGroup && particle.getMinOccurs() == 0)));
			}
			else
			{
				return false;
			}
		}

		private bool isEmptyContent(SchemaType type)
		{
			// Any type that is not complex, including a simple type, counts as not empty.
			return (type is ComplexType) && ((ComplexType)type).isEmptyContent();
		}


		/// <summary>
		/// Determine whether this type is a valid restriction of a given base type.
		/// This method may modify the content model of either the base type or the restricted
		/// type
		/// </summary>
		/// <param name="base">the base type</param>
		/// <param name="compiler">schema compiler</param>
		/// <returns>true if this type is a valid restriction of the base type</returns>
		public bool isValidRestriction(SchemaType @base, SchemaCompiler compiler)
		{
			// NOTE: we rely on the sender doing all the other checks first, so it's not just this method
			// that says whether a restriction is OK

			if (@base is AnyType)
			{
				// Any type is a valid restriction of xs:anyType, and of itself.
				return true;
			}
			else if (this == @base)
			{
				return true;
			}
			else
			{
				// If either type has already failed, the comparison is not attempted.
				if (getValidationStatus() == SchemaValidationStatus.INVALID || @base.getValidationStatus() == SchemaValidationStatus.INVALID)
				{
					return false;
				}

				ComplexType targetType = (ComplexType)@base;

				// Both combined attribute groups, and the base type's extended particle, are built
				// here if missing. This is how the method can change the base type's state.
				makeCombinedAttributeGroup();
				if (targetType is UserComplexType)
				{
					UserComplexType baseComplexType = (UserComplexType)targetType;
					baseComplexType.makeCombinedAttributeGroup();
					if (baseComplexType.extendedParticle == null)
					{
						baseComplexType.makeExtendedParticle(compiler);
					}
				}

				// Check the Attribute components


				if (targetType is UserComplexType && !getCombinedAttributeGroup().isValidRestriction(((UserComplexType)targetType).getCombinedAttributeGroup(), compiler))
				{
					// The attribute comparison happens only when the base is a user complex type.
					compiler.error("The attributes of complex type " + getDescription() + " are not a restricted subset of the attributes of the type " + @base.getDescription(), this);
					return false;
				}

				// This type's extended particle must exist before isSubsumedBy compares content
				// models.
				if (extendedParticle == null)
				{
					makeExtendedParticle(compiler);
				}

				string reason = isSubsumedBy(targetType, compiler);
				if (reason != null)
				{
					// A reason that starts with "?" means the check could not reach a decision.
					// The marker is removed and a different message is reported, but the
					// restriction still fails.
					if (reason.StartsWith("?"))
					{
						compiler.error("Saxon is unable to determine whether or not the content model of the complex type " + getDescription() + " is a valid restriction of the content model of the type " + @base.getDescription() + ". " + reason.Substring(1), this);
					}
					else
					{
						compiler.error("The content model of the complex type " + getDescription() + " is not a valid restriction of the content model of the type " + @base.getDescription() + ". " + reason, this);
					}
					return false;
				}
				return true;
			}
		}

		public Particle makeExtendedParticle(SchemaCompiler compiler)
		{
			// The result is cached. When a compiler is given, a cycle check runs first, so
			// recursion through the base types cannot loop forever.
			if (extendedParticle != null)
			{
				return extendedParticle;
			}
			if (compiler != null)
			{
				lookForCycles(new Stack<SchemaComponent>(), compiler);
			}


			if (getBaseType() is SimpleType)
			{
				// Over a simple base type, only the local particle describes the content.
				extendedParticle = particle;
				return extendedParticle;
			}

			if (getDerivationMethod() == DERIVATION_EXTENSION)
			{
				ComplexType @base = (ComplexType)getBaseType();
				// Merging xs:all. Over an empty base the local particle is used. With empty local
				// content the base's particle is used. Otherwise a new all-group holds the base's
				// extended children followed by the local children, takes the local minOccurs, and
				// the variety becomes ELEMENT_ONLY unless it is MIXED.
				if (isAllContent() || @base.isAllContent())
				{
					if (@base.isEmptyContent())
					{
						extendedParticle = particle;
					}
					else
					{
						if (isLocallyEmpty())
						{
							// getParticle returns the base type's extended particle, so this is
							// null if the base has not built it yet.
							extendedParticle = ((UserComplexType)@base).getParticle();
						}
						else
						{
							// XSD 1.0 only allows this if one of the two is empty, but we test this elsewhere
							ModelGroup mg = new AllModelGroup();
							mg.setLocator(this);
							foreach (Particle child in ((ModelGroupParticle)((UserComplexType)@base).makeExtendedParticle(compiler)).getGroup().getParticles())
							{
								mg.addParticle(child);
							}
							foreach (Particle child in ((ModelGroupParticle)particle).getGroup().getParticles())
							{
								mg.addParticle(child);
							}
							mg.elaborate(compiler);
							var modelGroupParticle = new ModelGroupParticle(getConfiguration(), this);
							modelGroupParticle.setTarget(mg);
							modelGroupParticle.setLocator(this);
							extendedParticle = modelGroupParticle;
							extendedParticle.setMinOccurs(particle.getMinOccurs());
							variety = variety == ComplexVariety.MIXED ? ComplexVariety.MIXED : ComplexVariety.ELEMENT_ONLY;
						}
					}
					return extendedParticle;
				}
				else if (@base is UserComplexType)
				{

					// Note, the currently-declared content model must follow the base content model
					ModelGroup mg = new SequenceModelGroup();
					// The base content always comes first. Example: base (a,b) and local (c) give
					// sequence((a,b),(c)), unless the simplification below collapses it.
					Particle ep = ((UserComplexType)@base).makeExtendedParticle(compiler);
					if (ep != null)
					{
						mg.addParticle(ep);
					}
					if (particle != null)
					{
						mg.addParticle(particle);
					}
					// A pointless sequence is simplified. With no content, and no open content
					// that applies to empty, the particle is null and element-only becomes EMPTY.
					// A single child is used directly. Otherwise the sequence is wrapped.
					if (mg.isPointless(null))
					{
						IList<Particle> content = mg.getSimplifiedContentModel();
						if (content.Count == 0 && (openContentWildcard == null || !openContentAppliesToEmpty))
						{
							extendedParticle = null;
							if (variety == ComplexVariety.ELEMENT_ONLY)
							{
								variety = ComplexVariety.EMPTY;
							}
						}
						else if (content.Count == 1)
						{
							extendedParticle = content[0];
						}
						else
						{
							var modelGroupParticle = new ModelGroupParticle(getConfiguration(), this);
							modelGroupParticle.setTarget(mg);
							extendedParticle = modelGroupParticle;
						}
					}
					else
					{
						var modelGroupParticle = new ModelGroupParticle(getConfiguration(), this);
						modelGroupParticle.setTarget(mg);
						extendedParticle = modelGroupParticle;
					}
					if (extendedParticle != null)
					{
						extendedParticle.markVulnerableSubParticles();
					}
					return extendedParticle;
				}
				else if (@base is AnyType)
				{
					// An empty extension of xs:anyType gets an unbounded lax element wildcard. A
					// non-empty extension is marked INVALID. It is reported through the compiler,
					// or thrown when no compiler was given.
					if (isLocallyEmpty())
					{
						var ew = new ElementWildcard(compiler.getConfiguration());
						ew.setMinOccurs(0);
						ew.setMaxOccurs(UNBOUNDED);
						ew.getWildcard().setProcessContents("lax");
						extendedParticle = ew;
						return extendedParticle;
					}
					else
					{
						setValidationStatus(SchemaValidationStatus.INVALID);
						string message = "xs:anyType cannot be extended, because any non-empty extension creates an ambiguity";
						if (compiler == null)
						{
							throw new IllegalStateException(message);
						}
						compiler.error(message, this);
						extendedParticle = particle;
						return particle;
					}
				}
				else
				{
					// Only user complex types, xs:anyType and the xs:all cases are handled; any
					// other base type throws.
					throw new IllegalStateException("Unknown implementation of ComplexType: " + (@base != null ? @base.GetType().ToString() : "null"));
				}
			}
			else
			{
				// Any method other than extension takes this branch. Only the local particle is
				// used, after simplification.
				if (particle == null)
				{
					extendedParticle = null;
					return extendedParticle;
				}
				else
				{
					Particle np = particle;
					// Example: a sequence with minOccurs and maxOccurs of 1 that contains only
					// element e yields e itself as the extended particle. xs:all wrappers are
					// never unwrapped.
					if (np is ModelGroupParticle &&
						np.getMinOccurs() == 1 &&
						np.getMaxOccurs() == 1)
					{
						ModelGroup group = ((ModelGroupParticle)np).getGroup();
						if (group.getSimplifiedContentModel().Count == 1 && !(group is AllModelGroup))
						{
							np = group.getSimplifiedContentModel()[0];
						}
					}

					// The same simplification of pointless empty or single-child groups is applied
					// as in validateRestriction.
					if (np.isPointless(null) && np is ModelGroupParticle)
					{
						IList<Particle> cm = ((ModelGroupParticle)np).getGroup().getSimplifiedContentModel();
						if (variety == ComplexVariety.ELEMENT_ONLY &&
								cm.Count == 0 &&
								!(((ModelGroupParticle)np).getGroup() is ChoiceModelGroup) &&
								(openContentWildcard == null || !openContentAppliesToEmpty))
						{
							// a pointless group that has no particles, e.g. (<xsd:any/>)
							extendedParticle = null;
							variety = ComplexVariety.EMPTY;
						}
						else if (cm.Count == 1)
						{
							extendedParticle = cm[0];
						}
						else
						{
							extendedParticle = np;
						}
					}
					else
					{
						extendedParticle = np;
					}
					if (extendedParticle != null)
					{
						extendedParticle.markVulnerableSubParticles();
					}
				}
				return extendedParticle;
			}
		}

		public Particle getParticle()
		{
			// Returns the extended particle, which includes the base type's content for
			// extensions; the local particle is not exposed.
			return extendedParticle;
		}

		public bool isEmptiable()
		{
			Particle mp = getParticle();
			// A null particle means only empty content is possible, so it counts as emptiable.
			return mp == null || mp.isEmptiable();
		}

		/// <param name="base">the base complexType</param>
		/// <param name="compiler">the schema compiler</param>
		/// <returns>null if this type is OK. Otherwise, a message explaining why it's not OK.
		/// If the message starts with "?", then the problem is that Saxon is being over-cautious; the
		/// type may still be valid.</returns>

		public string isSubsumedBy(ComplexType @base, SchemaCompiler compiler)
		{
			// Checks open content compatibility first, then structural subsumption through the
			// base type's subsumes. Apart from xs:anyType and Untyped, the base is cast to
			// UserComplexType.
			if (@base is AnyType)
			{
				return null;
			}
			else if (@base is Untyped)
			{
				return "Untyped does not subsume any other type";
			}
			var baseType = (UserComplexType)@base;
			Wildcard baseOpenContentWildcard = baseType.getOpenContentWildcard();
			Wildcard derivedOpenContentWildcard = getOpenContentWildcard();
			if (baseOpenContentWildcard == null)
			{
				if (derivedOpenContentWildcard != null)
				{
					// special handling matching ?,(X,Y,open?,?) against (X,Y)
					Particle bp = baseType.getParticle();
					// Open content on the derived type is accepted against a base whose whole
					// content is an unbounded, optional element wildcard. The derived type must
					// have no element content, and its open wildcard must be a subset of the base
					// wildcard.
					if (bp is ElementWildcard && bp.getMinOccurs() == 0 && bp.getMaxOccurs() == UNBOUNDED)
					{
						if (isEmptyContent() || ((ModelGroup)getParticle().getTarget()).getContentModelSize() == 0)
						{
							if (derivedOpenContentWildcard.isSubset(((ElementWildcard)bp).getWildcard(), getNamePool()))
							{
								return null;
							}
						}
					}
					return "Restricted type has open content; base type does not";
				}
			}
			else
			{
				if (derivedOpenContentWildcard != null)
				{
					// Derived open content must match a subset of the base's names. Its
					// processContents must not be weaker, where compareStrength above 0 means the
					// base is stronger. It may be interleaved only when the base is interleaved, a
					// check that is skipped when the derived content is locally empty.
					if (!derivedOpenContentWildcard.isSubset(baseOpenContentWildcard, compiler.getNamePool()))
					{
						return "Restricted type has an open content wildcard that matches names which are not matched by the open content of the base type";
					}
					else if (baseOpenContentWildcard.compareStrength(derivedOpenContentWildcard) > 0)
					{
						return "The processContents on the open content wildcard of the restricted type is weaker than that on the open content wildcard of the base type";
					}
					else if (!isLocallyEmpty())
					{
						// Check that we're not trying to restrict interleaved open content to suffix open content
						bool baseIsInterleaved = baseType.getOpenContentMode() == OpenContentVariety.INTERLEAVE;
						if (getOpenContentMode() == OpenContentVariety.INTERLEAVE && !baseIsInterleaved)
						{
							return "Restricted type allows interleaved open content, but base type only allows suffixed open content";
						}
					}
				}
			}
			return baseType.subsumes(this, compiler);
		}

		/// <summary>
		///  Determine whether this particular type subsumes, that is, can
		/// validate every possible sequence of element children that can be
		/// validated by that type. This means checking that element particle
		/// in this type are subsumed by the corresponding element particles
		/// in the other type, with the corresponding cardinalities, and that
		/// any unmatched particles in the other type can match empty.
		/// </summary>
		/// <param name="sub">the potentially (but not necessarily) subsumed type</param>
		/// <param name="compiler">the schema compiler</param>
		/// <returns>null if this type subsumes the other type, otherwise an explanation</returns>
		private string subsumes(UserComplexType sub, SchemaCompiler compiler)
		{
			// Here this is the base type and sub is the derived type. The base type's assertions
			// must all appear in sub's set, which after validate includes inherited ones.
			computeIsAllContent();
			// Check assertions. They are always safe: there's no possibility of a content model that is too complex
			// to work with.

			if (!getAssertions().All(sub.getAssertions().Contains))
			{
				return "The assertions defined on complex type " + getDescription() +
					" are not a subset of the assertions defined on the type " + sub.getDescription();
			}
			sub.computeIsAllContent();

			// xs:all content on either side is compared by the dedicated routines. An empty
			// derived type needs an emptiable base.
			if (isAllContent())
			{
				return AllModelGroup.allSubsumes(this, sub, compiler);
			}
			else if (sub.isAllContent())
			{
				return subsumesAll(sub, compiler);
			}
			else if (sub.isEmptyContent())
			{
				if (isEmptiable())
				{
					return null;
				}
				else
				{
					return "Derived type has empty content model, but base type does not allow empty content";
				}
			}
			else
			{
				// In every other case both types are compiled to state machines and the comparison
				// is scheduled on the compiler. Returning null here is not a final answer; the
				// scheduled automaton check decides later.
				CompiledComplexType baseFSM = compiler.getPreparedSchema().compileComplexType(compiler, this);
				CompiledComplexType subFSM = compiler.getPreparedSchema().compileComplexType(compiler, sub);
				compiler.scheduleAutomatonCheck(baseFSM, subFSM);

				return null;
			}
		}

		protected internal static string elementParticleMatches(ElementDecl @base, ElementDecl sub, SchemaCompiler compiler)
		{
			var t1 = @base.getType();
			var t2 = sub.getType();
			// Checks in order: nillability, fixed values, type derivation, identity constraints
			// and block. The first failure found is returned as the message.
			if (sub.isNillable() && !@base.isNillable())
			{
				return "Element " + eName(sub) + " in derived type is nillable but element " + eName(@base) + " in base type is not";
			}
			if (@base.getFixedValue() != null)
			{
				if (sub.getFixedValue() == null)
				{
					return "Element " + eName(@base) + " in base type has a fixed value, but element " + eName(sub) + " in derived type does not";
				}
				if (!SimpleTypeComparison.getInstance().equal(sub.getFixedValue(), @base.getFixedValue()))
				{
					return "Element " + eName(sub) + " in derived type has a different fixed value from element " + eName(@base) + " in base type";
				}
			}

			bool typeOK = true;
			string reasonTypesNotOK = null;
			// A simple sub type is checked with isTypeDerivationOK. For a complex sub type, the
			// walk climbs its base types and must reach the base element's type through
			// restriction steps alone. Example: T2 restricts T1x, and T1x extends T1. The walk
			// stops at the extension step and the check fails.
			if (t2.isSimpleType())
			{
				reasonTypesNotOK = UserSimpleType.isTypeDerivationOK((SimpleType)t2, t1, 0);
				typeOK = reasonTypesNotOK == null;
			}
			else
			{
				while (!t1.isSameType(t2))
				{
					if (t2.getDerivationMethod() != DERIVATION_RESTRICTION)
					{
						typeOK = false;
						break;
					}
					t2 = t2.getBaseType();
					if (t2 == null)
					{
						typeOK = false;
						break;
					}
				}
			}
			if (!typeOK)
			{
				return "The type of element " + eName(sub) + " in the restricted content model is not validly derived from the type of the corresponding element " + eName(sub) + " in the base content model" + (reasonTypesNotOK == null ? "" : ". " + reasonTypesNotOK);
			}

			// fixed value in base must not be overridden by restriction
			if (@base.getFixedValue() != null && !SimpleTypeComparison.getInstance().equal(@base.getFixedValue(), sub.getFixedValue()))
			{
				return "The fixed value of element " + eName(sub) + " in the base content model is not reflected in the corresponding element " + eName(sub) + " of the restricted content model";
			}

			// Constraints are sorted by kind on each side. Only the counts are compared; the
			// constraints are not matched by name or content.
			var baseUnique = new HashSet<IdentityConstraint>(4);
			var baseKey = new HashSet<IdentityConstraint>(4);
			var baseKeyRef = new HashSet<IdentityConstraint>(4);
			foreach (IdentityConstraintReference part in @base.getIdentityConstraints())
			{
				IdentityConstraint ic = (IdentityConstraint)part.getTarget();
				if (ic is Unique)
				{
					baseUnique.Add(ic);
				}
				else if (ic is Key)
				{
					baseKey.Add(ic);
				}
				else if (ic is KeyRef)
				{
					baseKeyRef.Add(ic);
				}
			}

			var subUnique = new HashSet<IdentityConstraint>(4);
			var subKey = new HashSet<IdentityConstraint>(4);
			var subKeyRef = new HashSet<IdentityConstraint>(4);
			foreach (IdentityConstraintReference part in sub.getIdentityConstraints())
			{
				IdentityConstraint ic = (IdentityConstraint)part.getTarget();
				if (ic is Unique)
				{
					subUnique.Add(ic);
				}
				else if (ic is Key)
				{
					subKey.Add(ic);
				}
				else if (ic is KeyRef)
				{
					subKeyRef.Add(ic);
				}
			}

			if (baseUnique.Count > subUnique.Count)
			{
				return "Element " + eName(@base) + " in the base type has an xs:unique constraint that is not present in the restricted type";
			}
			if (baseKey.Count > subKey.Count)
			{
				return "Element " + eName(sub) + " in the base type has an xs:key constraint that is not present in the restricted type";
			}
			if (baseKeyRef.Count > subKeyRef.Count)
			{
				return "Element " + eName(sub) + " in the base type has an xs:keyref constraint that is not present in the restricted type";
			}

			// no-one can tell us what the rules are here, so we play safe, we just check that everything in the base type is preserved by name
			if (baseUnique.Count + baseKey.Count + baseKeyRef.Count > 0)
			{
				// If the base has any identity constraints, a warning is issued even when the
				// counts pass.
				compiler.warning(
						"Saxon is not able to verify that the identity constraints in element " + eName(sub) +
								" are compatible with those in the base type", "SXSD1009", sub);
			}

			// Every block bit set on the base element must also be set on the derived element.
			// Example: base block 3 and derived block 1 give 3 & ~1 = 2, which is not zero, so the
			// restriction is rejected.
			if ((@base.getBlock() & ~sub.getBlock()) != 0)
			{
				return "The disallowed substitutions of element " + eName(sub) + " in the restricted content model (@block) must be a superset of those in the base content model";
			}
			return null;
		}

		private static string eName(ElementDecl e)
		{
			return Err.wrap(e.getDisplayName(), Err.ELEMENT);
		}

		public SchemaType getElementParticleType(int elementName, Schema schema, bool considerExtensions)
		{
			// Requires compileComplexType to have run for this type. The other delegating query
			// methods below do not check for a missing compiled form.
			CompiledComplexType fsa = ((PreparedSchema)schema).getCompiledComplexType(this);
			if (fsa == null)
			{
				throw new IllegalStateException("Complex type " + getDescription() + " has not been compiled");
			}
			return fsa.getElementParticleType(elementName, (PreparedSchema)schema, considerExtensions);
		}

		public int getElementParticleCardinality(int elementName, Schema schema, bool considerExtensions)
		{
			CompiledComplexType fsa = ((PreparedSchema)schema).getCompiledComplexType(this);
			return fsa.getElementParticleCardinality(elementName, (PreparedSchema)schema, considerExtensions);
		}

		public SimpleType getAttributeUseType(StructuredQName attributeName, Schema schema)
		{
			CompiledComplexType fsa = ((PreparedSchema)schema).getCompiledComplexType(this);
			return fsa.getAttributeUseType(attributeName, (PreparedSchema)schema);
		}

		public int getAttributeUseCardinality(StructuredQName attributeName, Schema schema)
		{
			CompiledComplexType fsa = ((PreparedSchema)schema).getCompiledComplexType(this);
			return fsa.getAttributeUseCardinality(attributeName, (PreparedSchema)schema);
		}

		public bool allowsAttributes(Schema schema)
		{
			CompiledComplexType fsa = ((PreparedSchema)schema).getCompiledComplexType(this);
			return fsa.allowsAttributes();
		}

		/// <summary>
		/// Add to a set all element names that can appear in the content
		///  of an element of this type.
		/// </summary>
		/// <param name="schema">the schema</param>
		/// <param name="children">the set of element names to which the names of the children of this type are to be added.</param>
		/// <param name="ignoreWildcards">Defines how to treat wildcards. If true, wildcards are ignored; if false, an exception
		/// is thrown if any wildcards are present.</param>

		public void gatherAllPermittedChildren(Schema schema, IntHashSet children, bool ignoreWildcards)
		{
			CompiledComplexType fsa = ((PreparedSchema)schema).getCompiledComplexType(this);
			fsa.gatherAllPermittedChildren((PreparedSchema)schema, children, ignoreWildcards);
		}

		/// <summary>
		/// Add to a set all element names that can appear as descendants 
		/// of an element of this type. Wildcards are ignored.
		/// </summary>
		/// <param name="schema">the schema</param>
		/// <param name="descendants">the set of element names to which the element names that are descendants of
		/// elements of this type (at any depth) are to be added.</param>

		public void gatherAllPermittedDescendants(Schema schema, IntHashSet descendants)
		{
			CompiledComplexType fsa = ((PreparedSchema)schema).getCompiledComplexType(this);
			fsa.gatherAllPermittedDescendants((PreparedSchema)schema, descendants);
		}

		/// <summary>
		/// Get the type of elements in the content model having a given element name
		/// at any depth.
		/// </summary>
		/// <param name="schema">the schema</param>
		/// <param name="fingerprint">the name of the descendant elements required. The value -1
		/// indicates any schema-declared element</param>
		/// <returns>the schema type of descendant elements with the requested name.
		/// A value of AnyType.getInstance() signifies that no type information is available. A value of null signifies
		/// that there are no matching elements in the content model.</returns>

		public SchemaType getDescendantElementType(Schema schema, int fingerprint)
		{
			CompiledComplexType fsa = ((PreparedSchema)schema).getCompiledComplexType(this);
			return fsa.getDescendantElementType((PreparedSchema)schema, fingerprint);
		}

		public int getDescendantElementCardinality(Schema schema, int elementFingerprint)
		{
			CompiledComplexType fsa = ((PreparedSchema)schema).getCompiledComplexType(this);
			return fsa.getDescendantElementCardinality((PreparedSchema)schema, elementFingerprint);
		}

		public bool containsElementWildcard(Schema schema)
		{
			CompiledComplexType fsa = ((PreparedSchema)schema).getCompiledComplexType(this);
			return fsa.containsElementWildcard();
		}




		/// <summary>
		/// Check that this compositor, representing a type defined using xs:all, is a valid restriction of
		/// a given type, also defined using xs:all
		/// </summary>
		/// <param name="sub">the base type</param>
		/// <param name="compiler">the compiler</param>
		/// <returns>null if it is permitted, otherwise an explanation</returns>

		public string subsumesAll(UserComplexType sub, SchemaCompiler compiler)
		{
			// Here sub's xs:all group is called baseAll. A group with a single element particle is
			// compared as ordinary content: sub's particle is temporarily replaced by that child,
			// subsumes runs again, and the saved particle is put back afterwards.
			var baseAll = (AllModelGroup)sub.getAllCompositor().getGroup();
			if (baseAll.getNumberOfElementParticles() == 1)
			{
				// special case, for { (a|b)+ } subsumes { (a,b) } in XSD 1.1
				var derivedGroup = new SequenceModelGroup();
				derivedGroup.addParticle(baseAll.getSimplifiedContentModel()[0]);

				var save = sub.getParticle();
				sub.setParticle(baseAll.getSimplifiedContentModel()[0]);
				var reason = subsumes(sub, compiler);
				sub.setParticle(save);
				return reason;
			}
			// Only an element wildcard on this side, as built for an empty extension of
			// xs:anyType, can subsume an xs:all type. Each child name must match the wildcard.
			Particle derivedAll = makeExtendedParticle(compiler);

			// Special case: the base type is built-in anyType, which allows multiple copies of the same element
			if (derivedAll is ElementWildcard)
			{
				var sum = 0;
				var totalMaxOccurs = 0;
				foreach (var derivedPart in baseAll.getParticles())
				{
					sum += derivedPart.getMinOccurs();
					totalMaxOccurs += derivedPart.getMaxOccurs();
					if (!((ElementWildcard)derivedAll).getWildcard().matches(derivedPart.getTargetComponentName(), true, compiler.getPreparedSchema(), this))
					{
						var tns = derivedPart.getTargetComponentName().getNamespaceUri();
						return "The base type does not allow elements in " + (!tns.isEmpty() ? "namespace " + tns : "no namespace");

					}
				}
				// The children's minOccurs must add up to at least the wildcard's minimum. If the
				// wildcard is bounded, their maxOccurs must not add up to more than its maximum.
				// Example: a(1..1) and b(0..1) against a wildcard of 0..unbounded give 1 ≥ 0, and
				// the upper check is skipped.
				if (sum < derivedAll.getMinOccurs())
				{
					return "The derived type allows fewer elements to appear than the base type requires in its @minOccurs";
				}
				if (derivedAll.getMaxOccurs() >= 0 && totalMaxOccurs > derivedAll.getMaxOccurs())
				{
					return "The derived type allows more elements to appear than the base type permits in its @maxOccurs";
				}
				return null;
			}
			else
			{
				return "A type using xs:all cannot be validly derived from this base type";
			}
		}


		/// <summary>
		/// Atomize a value (as defined in XPath 2.0) whose schema-defined type is this type.
		/// </summary>
		/// <param name="node">Node whose typed value is required</param>
		/// <returns>the typed value of the node</returns>
		/// <exception cref="XPathException">if the supplied node has element-only content</exception>

		public override AtomicSequence atomize(NodeInfo node)
		{
			// Simple content atomizes through its simple type. Mixed content yields its string
			// value as untypedAtomic. Empty content and nilled elements yield an empty sequence.
			if (isSimpleContent())
			{
				if (node.isNilled())
				{
					return AtomicArray.EMPTY_ATOMIC_ARRAY;
				}
				try
				{
					return getSimpleContentType().atomize(node);
				}
				catch (MissingComponentException) {
					// An incomplete type definition is reported as an XPathException rather than a
					// missing-component failure.
					throw new XPathException("Can't get typed value; node is annotated with an incomplete type definition");
				}
			}
			else if (isMixedContent())
			{
				if (node.isNilled())
				{
					return AtomicArray.EMPTY_ATOMIC_ARRAY;
				}
				else
				{
					return StringValue.makeUntypedAtomic(node.getUnicodeStringValue());
				}
			}
			else if (isEmptyContent())
			{
				return AtomicArray.EMPTY_ATOMIC_ARRAY;
			}
			else
			{
				// Element-only content has no typed value; FOTY0012 is raised as a type error.
				throw new XPathException("Cannot get the typed value of an element (" +
						node.getDisplayName() + ") with element-only content")
						.withErrorCode("FOTY0012")
						.asTypeError();
			}
		}

		/// <summary>
		/// Check that this complex type is validly derived from a given type
		/// </summary>
		/// <param name="derived">the derived type</param>
		/// <param name="base">the base type</param>
		/// <param name="block">derivations that are blocked by the relevant element declaration</param>
		/// <exception cref="SchemaException">if the derivation is not allowed</exception>
		public static void checkTypeDerivation(ComplexType derived, SchemaType @base, int block)
		{
			// Walks from derived up its base chain until it meets base. The derivation method is
			// tested against block at every step. A null base is treated as xs:anyType, and
			// reaching xs:anyType without a match fails. Example: block 2 with an extension step
			// throws at that step.
			bool same = derived.isSameType(@base);
			if (!same && (derived.getDerivationMethod() & block) != 0)
			{
				throw new SchemaException("Derivation of the requested type " + derived.getDescription() +
						" is blocked either by the base type " + derived.getDescription() + " or by the element declaration");
			}
			if (same)
			{
				return;
			}
			SchemaType newBase = derived.getBaseType();
			if (newBase == null)
			{
				newBase = AnyType.INSTANCE;
			}
			if (@base.isSameType(newBase))
			{
				return;
			}
			else if (newBase == AnyType.INSTANCE)
			{
				throw new SchemaException("The requested type " + derived.getDescription() +
						" is not derived from the declared type " + @base.getDescription());
			}
			else if (newBase.isComplexType())
			{
				try
				{
					// A failure further up the chain is reported again in terms of the original
					// derived type.
					checkTypeDerivation((ComplexType)newBase, @base, block);
				}
				catch (SchemaException)
				{
					throw new SchemaException("The requested type " + derived.getDescription() +
							" is not validly derived from the declared type " +
							@base.getDescription());
				}
			}
			else
			{
				// When the chain reaches a simple type, the remaining steps are checked by the
				// simple-type derivation rules.
				string reason = UserSimpleType.isTypeDerivationOK((SimpleType)newBase, @base, block);
				if (reason != null)
				{
					throw new SchemaException("The requested type " + derived.getDescription() +
						" is not validly derived from the declared type " +
						@base.getDescription()
							+ ". " + reason);
				}
			}
		}

		public override void analyzeContentExpression(Expression expression, int kind, Schema schema)
		{
			CompiledComplexType fsa = ((PreparedSchema)schema).getCompiledComplexType(this);
			fsa.analyzeContentExpression(expression, kind, schema);
		}

		public override void elaborate(SchemaCompiler compiler)
		{
			// Sets up a type that has not been validated: base types are elaborated first. The
			// extended particle is taken as the local particle without merging the base content.
			// The combined attributes and the xs:all flag are built, the type is compiled, and it
			// is marked VALIDATED.
			if (getValidationStatus() != SchemaValidationStatus.VALIDATED)
			{
				SchemaType baseType = getBaseType();
				if (baseType is UserComplexType)
				{
					((UserComplexType)baseType).elaborate(compiler);
				}
				extendedParticle = particle;
				if (particle != null)
				{
					particle.elaborate(compiler);
				}
				makeCombinedAttributeGroup();
				computeIsAllContent();
				extendedAttributes.buildCounterMap();
				foreach (AttributeUse use in extendedAttributes.getAttributeUses())
				{
					use.elaborate(compiler);
				}
				PreparedSchema schema = compiler.getPreparedSchema();

				// The context-determined type maps need the compiled type, so compilation comes
				// first.
				CompiledComplexType fsa = compiler.getPreparedSchema().compileComplexType(compiler, this);
				fsa.makeContextDeterminedTypeMapForAttributes(schema);
				fsa.makeContextDeterminedTypeMapForElements(schema);

				setValidationStatus(SchemaValidationStatus.VALIDATED);
			}
		}


		public void serialize(SchemaModelSerializer serializer)
		{
			// Requires the combined attribute group and the compiled type to exist.
			// getCombinedAttributeGroup throws otherwise, and the compiled form is read for
			// complex content.
			string id = serializer.getId(this, true);
			serializer.startElement("complexType");
			serializer.emitAttribute("id", id);
			if (!isAnonymousType())
			{
				serializer.emitAttribute("name", getName());
				if (!getTargetNamespace().isEmpty())
				{
					serializer.emitAttribute("targetNamespace", getTargetNamespace().ToString());
				}
			}
			serializer.emitAttribute("base", serializer.getTypeLink(getBaseType()));
			// finalProhibitions is set outside this class and uses the same bit codes as block.
			if (finalProhibitions != 0)
			{
				string s = "";
				if ((finalProhibitions & DERIVATION_EXTENSION) != 0)
				{
					s = (s.Length == 0 ? "" : " ") + "extension";
				}
				if ((finalProhibitions & DERIVATION_RESTRICTION) != 0)
				{
					s = s + (s.Length == 0 ? "" : " ") + "restriction";
				}
				serializer.emitAttribute("final", s);
			}
			if (block != 0)
			{
				// The set bits become space-separated tokens. Example: block 3 gives "extension
				// restriction".
				string s = "";
				if ((block & DERIVATION_EXTENSION) != 0)
				{
					s = "extension";
				}
				if ((block & DERIVATION_RESTRICTION) != 0)
				{
					s = s + (s.Length == 0 ? "" : " ") + "restriction";
				}
				serializer.emitAttribute("block", s);
			}
			// Any method other than extension is written as restriction.
			serializer.emitAttribute("derivationMethod", getDerivationMethod() == DERIVATION_EXTENSION ? "extension" : "restriction");
			serializer.emitAttribute("abstract", isAbstract() ? "true" : "false");
			string varietyDescription;
			switch (variety)
			{
				case ComplexVariety.EMPTY:
					varietyDescription = "empty";
					break;
				case ComplexVariety.MIXED:
					varietyDescription = "mixed";
					break;
				case ComplexVariety.SIMPLE:
					varietyDescription = "simple";
					break;
				default:
					varietyDescription = "element-only";
					break;
			}
			serializer.emitAttribute("variety", varietyDescription);
			if (isSimpleContent())
			{
				SimpleType content = getSimpleContentType();
				serializer.emitAttribute("simpleType", serializer.getTypeLink(content));
			}
			// An openContent element is written only for interleave or suffix mode with a
			// wildcard; NONE and ABSENT emit nothing.
			if (openContentWildcard != null && openContentMode != OpenContentVariety.ABSENT && openContentMode != OpenContentVariety.NONE)
			{
				string openContentType;
				switch (openContentMode)
				{
					case OpenContentVariety.INTERLEAVE:
						openContentType = "interleave";
						break;
					case OpenContentVariety.SUFFIX:
						openContentType = "suffix";
						break;
					default:
						throw new IllegalStateException("openContent mode must be suffix or interleave");
				}
				string openContentId = serializer.getId(openContentWildcard, false);
				serializer.startElement("openContent");
				serializer.emitAttribute("mode", openContentType);
				serializer.emitAttribute("wildcard", openContentId);
				serializer.endElement();
			}

			// The merged attributes are written, not only the local ones.
			getCombinedAttributeGroup().serializeContents(serializer);
			if (isComplexContent())
			{
				Particle p = getParticle();
				if (p != null)
				{
					p.serializeParticle(serializer);
				}
				// The compiled state machine is written only when it has an initial state.
				FiniteStateMachine fsm = serializer.getSchema().getCompiledComplexType(this).getFiniteStateMachine();
				if (fsm.getInitialState() != null)
				{
					fsm.serialize(serializer);
				}
			}

			// After validation the assertions written include those copied from the base type.
			if (hasAssertions())
			{
				foreach (Assertion a in getAssertions())
				{
					a.serialize(serializer);
				}
			}
			serializer.endElement();
		}


		public override FunctionItem getComponentAsFunction()
		{
			return getComponentAsFunction(this);
		}


		public static FunctionItem getComponentAsFunction(ComplexType type)
		{
			// Each property name returns its value. Unknown names give an empty sequence, and
			// content type and open content return nested accessor functions.
			return SchemaStructure.accessorFunction(arg => {
				string prop = arg.head().getStringValue();
				switch (prop)
				{
					case "class":
						return SV_COMPLEX_TYPE_DEFINITION;
					case "implementation":
						return new ObjectValue<ComplexType>(type);
					case "name":
						Sequence seq;
						if (!type.isAnonymousType())
						{
							seq = new StringValue(type.getName(), BuiltInAtomicType.NCNAME);
						}
						else
						{
							seq = EmptySequence.INSTANCE;
						}
						return seq;
					case "target namespace":
						if (!type.isAnonymousType())
						{
							seq = new AnyURIValue(type.getTargetNamespace().toUnicodeString());
						}
						else
						{
							seq = EmptySequence.INSTANCE;
						}
						return seq;
					case "base type definition":
						// Recurses into the base type's own accessor.
						return type.getBaseType().getComponentAsFunction();
					case "final":
						IList<AtomicValue> finalMethods = new List<AtomicValue>();
						// Restriction is listed before extension, which is the reverse of the
						// order used for prohibited substitutions.
						int block = type.getFinalProhibitions();
						if ((block & DERIVATION_RESTRICTION) != 0)
						{
							finalMethods.Add(SV_RESTRICTION);
						}
						if ((block & DERIVATION_EXTENSION) != 0)
						{
							finalMethods.Add(SV_EXTENSION);
						}
						return new AtomicArray(finalMethods);
					case "context":
						return EmptySequence.INSTANCE;
					case "derivation method":
						if (type.getDerivationMethod() == DERIVATION_RESTRICTION)
						{
							return SV_RESTRICTION;
						}
						else
						{
							return SV_EXTENSION;
						}
					case "abstract":
						return BooleanValue.get(type.isAbstract());
					case "attribute uses":
						if (type is UserComplexType)
						{
							IList<Item> uses = new List<Item>();
							// Only local attributes, and the local wildcard below, are exposed,
							// not the combined group.
							foreach (AttributeUse use in ((UserComplexType)type).getAttributeGroup().getLocalAttributes())
							{
								uses.Add(use.getComponentAsFunction());
							}
							return SequenceExtent.makeSequenceExtent<Item>(uses);
						}
						else
						{
							return EmptySequence.INSTANCE;
						}
					case "attribute wildcard":
						if (type is UserComplexType)
						{
							return ((UserComplexType)type).getAttributeGroup().getLocalAttributeWildcard().getComponentAsFunction();
						}
						else
						{
							return EmptySequence.INSTANCE;
						}
					case "content type":
						return SchemaStructure.accessorFunction(arg2 => {
							string prop2 = arg2.head().getStringValue();
							switch (prop2)
							{
								case "class":
									return SV_CONTENT_TYPE;
								case "variety":
									StringValue sv;
									switch (type.getVariety())
									{
										case ComplexVariety.ELEMENT_ONLY:
											sv = SV_ELEMENT_ONLY;
											break;
										case ComplexVariety.EMPTY:
											sv = SV_EMPTY;
											break;
										case ComplexVariety.MIXED:
											sv = SV_MIXED;
											break;
										case ComplexVariety.SIMPLE:
											sv = SV_SIMPLE;
											break;
										default:
											throw new SwitchExpressionException(type.getVariety());
									}
									return sv;
								// The cast assumes that a mixed or element-only type reaching this
								// branch is a UserComplexType.
								case "particle":
									if ((type.getVariety() == ComplexVariety.MIXED || type.getVariety() == ComplexVariety.ELEMENT_ONLY) &&
										((UserComplexType)type).getParticle() != null)
									{
										// Only mixed and element-only types with a particle give
										// one; the others yield an empty sequence.
										return ((UserComplexType)type).getParticle().getComponentAsFunction();
									}
									else
									{
										return EmptySequence.INSTANCE;
									}
								case "open content":
									if (type is UserComplexType ctype)
									{
										// The mode string is captured for the nested accessor.
										// Open content is exposed only for the interleave and
										// suffix modes.
										string mode = ctype.getOpenContentModeString();
										if ("interleave".Equals(mode) || "suffix".Equals(mode))
										{
											return SchemaStructure.accessorFunction(arg1 => {
												string prop3 = arg1.head().getStringValue();
												switch (prop3)
												{
													case "class":
														return SV_OPEN_CONTENT;
													case "mode":
														return new StringValue(mode);
													case "wildcard":
														return ctype.getOpenContentWildcard().getComponentAsFunction();
													default:
														return EmptySequence.INSTANCE;
												}
											});
										}
									}
									return EmptySequence.INSTANCE;
								case "simple type definition":
									if (type.isSimpleContent())
									{
										return type.getSimpleContentType().getComponentAsFunction();
									}
									else
									{
										return EmptySequence.INSTANCE;
									}
								default:
									return EmptySequence.INSTANCE;
							}
						});
					case "prohibited substitutions":
						IList<AtomicValue> substitutions = new List<AtomicValue>();
						// Built from the block mask, with extension listed before restriction.
						int methods = type.getBlock();
						if ((methods & DERIVATION_EXTENSION) != 0)
						{
							substitutions.Add(StringValue.bmp("extension"));
						}
						if ((methods & DERIVATION_RESTRICTION) != 0)
						{
							substitutions.Add(StringValue.bmp("restriction"));
						}
						return new AtomicArray(substitutions);
					case "assertions":
						if (type is UserComplexType)
						{
							IList<Item> assertions = new List<Item>();
							// Includes any assertions copied in from the base type during
							// validate.
							foreach (Assertion a in ((UserComplexType)type).getAssertions())
							{
								assertions.Add(a.getComponentAsFunction());
							}
							return SequenceExtent.makeSequenceExtent(assertions);
						}
						else
						{
							return EmptySequence.INSTANCE;
						}
					default:
						return EmptySequence.INSTANCE;
				}
			});
		}

	}
}
