/*
 * Represents an XML Schema xs:all compositor. It collects particles, enforces the Unique Particle
 * Attribution checks that apply to an all group, builds per-slot occurrence tables, and tests
 * whether a derived content model is a valid restriction of an all-based type. addParticle
 * separates wildcards from other particles as they arrive. validate checks nested group references
 * and then calls elaborate, which lays out slots (wildcards first, element particles after) and
 * fills minima, maxima, elementNames, counterMap and declarationMap. Those tables stay null until
 * elaborate runs, so the getters and subsumesAllOrSequence depend on it. Restriction checks run
 * allSubsumes, then subsumesParticle, then subsumesAllOrSequence, each returning null on success
 * or a message describing the first mismatch found.
 */
namespace Saxon.Eej.ee.schema {
    public class AllModelGroup : Saxon.Eej.ee.schema.ModelGroup {
        /// <summary>
        /// Per-slot minOccurs and maxOccurs, filled by elaborate and indexed by the same slot
        /// numbers that counterMap hands out; -1 in maxima means unbounded.
        /// </summary>
        private int[] minima;
        private int[] maxima;
        /// <summary>
        /// Element name per slot; slots held by wildcards are left null by elaborate.
        /// </summary>
        private Saxon.Hej.om.StructuredQName[] elementNames;
        /// <summary>
        /// Counts every non-wildcard particle passed to addParticle, including group particles, not
        /// only element particles.
        /// </summary>
        private int numberOfElementParticles;
        /// <summary>
        /// Maps an element fingerprint to its slot. The fingerprint is either the particle's own
        /// declaration or any member of its substitution group. A lookup that misses returns
        /// getDefaultValue(), which subsumesAllOrSequence treats as "element not allowed".
        /// </summary>
        private Saxon.Hej.z.IntToIntMap counterMap;
        /// <summary>
        /// Maps a fingerprint to the declaration that actually matches it; for a substitution group
        /// member this is the member's own declaration, not the head's.
        /// </summary>
        private Saxon.Hej.z.IntHashMap<Saxon.Eej.ee.schema.ElementDecl> declarationMap;
        /// <summary>
        /// Stays null until the first wildcard is added, and keeps the order of addition; the
        /// pairwise overlap check and the final minimum check in subsumesAllOrSequence index it by
        /// position.
        /// </summary>
        private System.Collections.Generic.IList<Saxon.Eej.ee.schema.ElementWildcard> wildcards;
        public AllModelGroup() {
        }
        /// <summary>
        /// Besides the base bookkeeping, each wildcard goes into the wildcards list and any other
        /// particle bumps numberOfElementParticles, so the two never count the same particle.
        /// </summary>
        public override void addParticle(Saxon.Eej.ee.schema.Particle particle) {
            base.addParticle(particle);
            if (particle is Saxon.Eej.ee.schema.ElementWildcard) {
                if (this.wildcards == null) {
                    this.wildcards = new System.Collections.Generic.List<Saxon.Eej.ee.schema.ElementWildcard>(4);
                }
                this.wildcards.Add((Saxon.Eej.ee.schema.ElementWildcard)particle);
            } else {
                this.numberOfElementParticles++;
            }
        }
        public int getNumberOfElementParticles() {
            return this.numberOfElementParticles;
        }
        public override bool containsAll(bool simplified) {
            return true;
        }
        /// <summary>
        /// The group is emptiable only when every member particle is emptiable, because all members
        /// of an xs:all must be satisfiable at once; an empty content model yields true.
        /// </summary>
        public override bool isEmptiable() {
            System.Collections.Generic.IEnumerator<Saxon.Eej.ee.schema.Particle> enumerator = this.contentModel.GetEnumerator();
            while (enumerator.MoveNext()) {
                if (!enumerator.Current.isEmptiable()) {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// An all group is never reported as removable, whatever container is passed.
        /// </summary>
        public override bool isPointless(Saxon.Eej.ee.schema.ModelGroup container) {
            return false;
        }
        /// <summary>
        /// Fills the supplied map with fingerprint-to-declaration entries for this group's element
        /// particles, so callers see the populated map afterwards. Returns false after reporting
        /// the first violation: nesting inside another compositor, a duplicate element name, two
        /// substitution groups sharing a member, or two overlapping wildcards.
        /// </summary>
        protected internal override bool checkElements(Saxon.Hej.z.IntHashMap<Saxon.Eej.ee.schema.ElementDecl> map, Saxon.Eej.ee.schema.SchemaCompiler compiler) {
            Saxon.Eej.ee.schema.PreparedSchema preparedSchema = compiler.getPreparedSchema();
            // A non-empty incoming map means an enclosing compositor has already registered
            // elements, which is how nesting of xs:all is detected.
            if (map.size() > 0) {
                compiler.error("<xs:all> cannot appear within the content model of another compositor", this);
                return false;
            }
            foreach (Saxon.Eej.ee.schema.Particle particle in this.getSimplifiedContentModel()) {
                if (particle is Saxon.Eej.ee.schema.ElementParticle) {
                    Saxon.Eej.ee.schema.ElementParticle elementParticle = (Saxon.Eej.ee.schema.ElementParticle)particle;
                    int fingerprint = ((Saxon.Eej.ee.schema.ElementDecl)elementParticle.getTarget()).getFingerprint();
                    // Two element particles with the same fingerprint would make it ambiguous
                    // which particle an element satisfies, so the second occurrence is an error.
                    if (map.get(fingerprint) == null) {
                        map.put(fingerprint, elementParticle.getDeclaration());
                    } else {
                        compiler.error("Two elements with the same name " + Saxon.Hej.trans.Err.wrap(elementParticle.getName(), Saxon.Hej.trans.Err.ELEMENT) + " appear in the content model of <xs:all>. This violates the Unique Particle Attribution constraint.", this);
                        return false;
                    }
                }
            }
            // Keyed by substitution group member fingerprint, with the owning head as value; a
            // non-null result from put means an earlier head already claimed that member.
            Saxon.Hej.z.IntHashMap<Saxon.Eej.ee.schema.ElementDecl> intHashMap = new Saxon.Hej.z.IntHashMap<Saxon.Eej.ee.schema.ElementDecl>(20);
            System.Collections.Generic.IEnumerator<Saxon.Eej.ee.schema.ElementDecl> enumerator2 = map.valueIterator();
            while (enumerator2.MoveNext()) {
                Saxon.Eej.ee.schema.ElementDecl current = enumerator2.Current;
                // Only global declarations can head a substitution group, so local declarations
                // are skipped.
                if (current.isGlobal()) {
                    foreach (Saxon.Eej.ee.schema.ElementDecl elementDecl in preparedSchema.getSubstitutionGroupMembers(current)) {
                        // Example: if heads A and B both have member M in their substitution
                        // groups, processing B finds A already stored under M's fingerprint, and
                        // the error names M, A and B.
                        Saxon.Eej.ee.schema.ElementDecl elementDecl2 = intHashMap.put(elementDecl.getFingerprint(), current);
                        if (elementDecl2 != null) {
                            compiler.error("An element " + Saxon.Hej.trans.Err.wrap(elementDecl.getDisplayName(), Saxon.Hej.trans.Err.ELEMENT) + " appears implicitly in the expansion of more than one particle of the xs:all group, because it is a member of the substitution groups of both element " + Saxon.Hej.trans.Err.wrap(elementDecl2.getDisplayName(), Saxon.Hej.trans.Err.ELEMENT) + " and element " + Saxon.Hej.trans.Err.wrap(current.getDisplayName(), Saxon.Hej.trans.Err.ELEMENT) + ". This violates the Unique Particle Attribution constraint.", this);
                            this.setValidationStatus(Saxon.Hej.type.SchemaValidationStatus.INVALID);
                            return false;
                        }
                    }
                }
            }
            if (this.wildcards != null) {
                for (int i = 0; i < this.wildcards.Count; i++) {
                    // Each unordered pair of wildcards is compared once, since j only runs below
                    // i.
                    for (int j = 0; j < i; j++) {
                        if (this.wildcards[j].getWildcard().overlaps(this.wildcards[i].getWildcard())) {
                            compiler.error("The <xs:all> content model contains two <xs:any> wildcards that overlap each other (there are elements that could match either wildcard). This violates the Unique Particle Attribution Constraint.", this);
                            this.setValidationStatus(Saxon.Hej.type.SchemaValidationStatus.INVALID);
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        public override string getCompositorName() {
            return "all";
        }
        /// <summary>
        /// Computed once and cached. Each nested group particle is replaced by the members of that
        /// group's own simplified content model, and those members are added unchanged, so one call
        /// already yields a flat list.
        /// </summary>
        public override System.Collections.Generic.IList<Saxon.Eej.ee.schema.Particle> getSimplifiedContentModel() {
            if (this.simplifiedContentModel == null) {
                System.Collections.Generic.IList<Saxon.Eej.ee.schema.Particle> simplifiedContentModel = base.getSimplifiedContentModel();
                System.Collections.Generic.IList<Saxon.Eej.ee.schema.Particle> list = new System.Collections.Generic.List<Saxon.Eej.ee.schema.Particle>();
                foreach (Saxon.Eej.ee.schema.Particle particle in simplifiedContentModel) {
                    if (particle is Saxon.Eej.ee.schema.ModelGroupParticle) {
                        Saxon.Eej.ee.schema.ModelGroup modelGroup = (Saxon.Eej.ee.schema.ModelGroup)particle.getTarget();
                        foreach (Saxon.Eej.ee.schema.Particle particle2 in modelGroup.getSimplifiedContentModel()) {
                            list.Add(particle2);
                        }
                    } else {
                        list.Add(particle);
                    }
                }
                this.simplifiedContentModel = list;
            }
            return this.simplifiedContentModel;
        }
        /// <summary>
        /// Runs the base validation first and stops if it fails. Only after every member passes
        /// does it call elaborate, so the slot tables exist exactly when validation succeeds.
        /// </summary>
        public override bool validate(Saxon.Eej.ee.schema.SchemaCompiler compiler) {
            if (!base.validate(compiler)) {
                return false;
            }
            foreach (Saxon.Eej.ee.schema.Particle particle in this.getParticles()) {
                if (particle is Saxon.Eej.ee.schema.ModelGroupParticle) {
                    Saxon.Eej.ee.schema.ModelGroupParticle modelGroupParticle = (Saxon.Eej.ee.schema.ModelGroupParticle)particle;
                    // Group references that are not yet resolved are skipped here rather than
                    // reported.
                    if (!modelGroupParticle.isResolved()) {
                        continue;
                    }
                    bool flag = false;
                    // A referenced group is accepted only if the particle itself is 1..1 and the
                    // group definition holds exactly one particle, that particle is 1..1, and it
                    // targets an AllModelGroup; any other shape gets the error below.
                    if (modelGroupParticle.getMinOccurs() == 1 && modelGroupParticle.getMaxOccurs() == 1) {
                        System.Collections.Generic.IList<Saxon.Eej.ee.schema.Particle> particles = ((Saxon.Eej.ee.schema.ModelGroupDefinition)modelGroupParticle.getGroup()).getParticles();
                        if (particles.Count == 1 && particles[0] is Saxon.Eej.ee.schema.ModelGroupParticle) {
                            Saxon.Eej.ee.schema.ModelGroupParticle modelGroupParticle2 = (Saxon.Eej.ee.schema.ModelGroupParticle)particles[0];
                            if (modelGroupParticle2.getMinOccurs() == 1 && modelGroupParticle2.getMaxOccurs() == 1 && modelGroupParticle2.getTarget() is Saxon.Eej.ee.schema.AllModelGroup) {
                                flag = true;
                            }
                        }
                    }
                    if (flag) {
                        continue;
                    }
                    compiler.error("Group " + modelGroupParticle.getTargetComponentName().getDisplayName() + " is referenced in an xs:all group, so it must itself contain an xs:all group with minOccurs = maxOccurs = 1", modelGroupParticle);
                    this.setValidationStatus(Saxon.Hej.type.SchemaValidationStatus.INVALID);
                    return false;
                } else {
                    particle.validate(compiler);
                }
            }
            this.elaborate(compiler);
            return true;
        }
        /// <summary>
        /// Builds the slot tables. Wildcards (and any other non-element particles) take slots from
        /// 0 upward through i, and element particles start at num, the wildcard count. Example:
        /// simplified [wildcard W, element a, element b] gives W slot 0, a slot 1, b slot 2. Called
        /// from validate; until then all tables are null.
        /// </summary>
        public override void elaborate(Saxon.Eej.ee.schema.SchemaCompiler compiler) {
            Saxon.Eej.ee.schema.PreparedSchema preparedSchema = compiler.getPreparedSchema();
            System.Collections.Generic.IList<Saxon.Eej.ee.schema.Particle> simplifiedContentModel = this.getSimplifiedContentModel();
            int count = simplifiedContentModel.Count;
            this.minima = new int[count];
            this.maxima = new int[count];
            this.elementNames = new Saxon.Hej.om.StructuredQName[count];
            // Small groups use the array-backed map and larger ones the hash map; both are sized
            // one above the particle count.
            if (simplifiedContentModel.Count < 8) {
                this.counterMap = new Saxon.Hej.z.IntToIntArrayMap(simplifiedContentModel.Count + 1);
            } else {
                this.counterMap = new Saxon.Hej.z.IntToIntHashMap(simplifiedContentModel.Count + 1);
            }
            this.declarationMap = new Saxon.Hej.z.IntHashMap<Saxon.Eej.ee.schema.ElementDecl>(simplifiedContentModel.Count + 1);
            int i = 0;
            int num = ((this.wildcards == null) ? 0 : this.wildcards.Count);
            foreach (Saxon.Eej.ee.schema.Particle particle in simplifiedContentModel) {
                if (particle is Saxon.Eej.ee.schema.ElementParticle) {
                    this.minima[num] = particle.getMinOccurs();
                    this.maxima[num] = particle.getMaxOccurs();
                    Saxon.Eej.ee.schema.ElementDecl declaration = ((Saxon.Eej.ee.schema.ElementParticle)particle).getDeclaration();
                    int fingerprint = declaration.getFingerprint();
                    this.elementNames[num] = particle.getTargetComponentName();
                    // The head's fingerprint and those of all its substitution group members map
                    // to the same slot, so occurrences of any member count against the head's
                    // bounds.
                    this.counterMap.put(fingerprint, num);
                    this.declarationMap.put(fingerprint, declaration);
                    foreach (Saxon.Eej.ee.schema.ElementDecl elementDecl in preparedSchema.getSubstitutionGroupMembers(declaration)) {
                        int fingerprint2 = elementDecl.getFingerprint();
                        this.counterMap.put(fingerprint2, num);
                        // declarationMap stores the member's own declaration, while counterMap
                        // shares the head's slot.
                        this.declarationMap.put(fingerprint2, elementDecl);
                    }
                    num++;
                } else {
                    // This branch fills the leading slots, reached through i, which starts at 0.
                    this.minima[i] = particle.getMinOccurs();
                    this.maxima[i] = particle.getMaxOccurs();
                    i++;
                }
            }
        }
        public int[] getMaxima() {
            return this.maxima;
        }
        public int[] getMinima() {
            return this.minima;
        }
        public Saxon.Hej.om.StructuredQName[] getNameCodes() {
            return this.elementNames;
        }
        public Saxon.Hej.z.IntToIntMap getCounterMap() {
            return this.counterMap;
        }
        public Saxon.Hej.z.IntHashMap<Saxon.Eej.ee.schema.ElementDecl> getDeclarationMap() {
            return this.declarationMap;
        }
        /// <summary>
        /// With no wildcards a new empty list is returned on each call, so adding to it does not
        /// change this group.
        /// </summary>
        public System.Collections.Generic.IList<Saxon.Eej.ee.schema.ElementWildcard> getWildcards() {
            if (this.wildcards == null) {
                return new System.Collections.Generic.List<Saxon.Eej.ee.schema.ElementWildcard>();
            }
            return this.wildcards;
        }
        /// <summary>
        /// Entry point of the restriction check for a base type whose content uses xs:all. A
        /// UserComplexType derived type is turned into a single particle and compared; any other
        /// kind of derived type is rejected outright. A null return means the restriction is valid.
        /// </summary>
        protected internal static string allSubsumes(Saxon.Eej.ee.schema.UserComplexType @base, Saxon.Hej.type.ComplexType sub, Saxon.Eej.ee.schema.SchemaCompiler compiler) {
            Saxon.Eej.ee.schema.ModelGroupParticle allCompositor = @base.getAllCompositor();
            if (sub is Saxon.Eej.ee.schema.UserComplexType) {
                Saxon.Eej.ee.schema.UserComplexType userComplexType = (Saxon.Eej.ee.schema.UserComplexType)sub;
                Saxon.Eej.ee.schema.Particle subp = userComplexType.makeExtendedParticle(compiler);
                return Saxon.Eej.ee.schema.AllModelGroup.subsumesParticle(allCompositor, subp, compiler);
            }
            return "Type " + sub.getDescription() + " is not a valid restriction of a type defined using <xs:all>";
        }
        /// <summary>
        /// Compares one derived particle against the base all particle. The result is null when the
        /// particle is a valid restriction, otherwise a message. It recurses through choice
        /// branches and ends in subsumesAllOrSequence.
        /// </summary>
        private static string subsumesParticle(Saxon.Eej.ee.schema.ModelGroupParticle all, Saxon.Eej.ee.schema.Particle subp, Saxon.Eej.ee.schema.SchemaCompiler compiler) {
            // A null particle stands for empty derived content, which restricts the base only when
            // the base can itself be empty.
            if (subp == null) {
                if (all.isEmptiable()) {
                    return null;
                }
                return "The empty xs:all particle is not validly derived from its base type, because the base particle is not emptiable";
            }
            // Single-member 1..1 groups are peeled away repeatedly, so a sequence wrapped around
            // one element is compared as that element.
            while (subp is Saxon.Eej.ee.schema.ModelGroupParticle && subp.getMinOccurs() == 1 && subp.getMaxOccurs() == 1) {
                if (((Saxon.Eej.ee.schema.ModelGroupParticle)subp).getGroup().getSimplifiedContentModel().Count != 1) {
                    break;
                }
                subp = ((Saxon.Eej.ee.schema.ModelGroupParticle)subp).getGroup().getSimplifiedContentModel()[0];
            }
            if (!(subp is Saxon.Eej.ee.schema.ElementParticle) && !(subp is Saxon.Eej.ee.schema.ElementWildcard)) {
                if (subp is Saxon.Eej.ee.schema.ModelGroupParticle) {
                    Saxon.Eej.ee.schema.ModelGroup group = ((Saxon.Eej.ee.schema.ModelGroupParticle)subp).getGroup();
                    // The group particle's own occurrence range must sit inside the base all
                    // particle's range. A base maxOccurs of -1 (unbounded) or 0 skips the upper
                    // check because of the > 0 test.
                    if (all.getMinOccurs() > subp.getMinOccurs())
                        return "The derived type has a lower minOccurs (" + subp.getMinOccurs().ToString() + ") than the base type (" + all.getMinOccurs().ToString() + ")";
                    if (all.getMaxOccurs() > 0 && all.getMaxOccurs() < subp.getMaxOccurs())
                        return "The derived type has a greater maxOccurs (" + subp.getMaxOccurs().ToString() + ") than the base type (" + all.getMaxOccurs().ToString() + ")";
                    // All, sequence and named group content is compared member by member against
                    // the base's slots.
                    if (group is Saxon.Eej.ee.schema.AllModelGroup || group is Saxon.Eej.ee.schema.SequenceModelGroup || group is Saxon.Eej.ee.schema.ModelGroupDefinition) {
                        return ((Saxon.Eej.ee.schema.AllModelGroup)all.getGroup()).subsumesAllOrSequence(group, compiler);
                    }
                    // Every branch of a choice must separately be a valid restriction, since any
                    // one of them may be taken. Branches are numbered from 1 in the message.
                    if (group is Saxon.Eej.ee.schema.ChoiceModelGroup) {
                        Saxon.Eej.ee.schema.ChoiceModelGroup choiceModelGroup = (Saxon.Eej.ee.schema.ChoiceModelGroup)group;
                        int branchNumber = 1;
                        foreach (Saxon.Eej.ee.schema.Particle particle in choiceModelGroup.getParticles()) {
                            string mismatch = Saxon.Eej.ee.schema.AllModelGroup.subsumesParticle(all, particle, compiler);
                            if (mismatch != null) {
                                return ((branchNumber == 1) ? "The first branch" : ("Branch " + branchNumber.ToString())) + " of the choice is not a valid restriction of the content model of the base type. " + mismatch;
                            }
                            branchNumber++;
                        }
                        return null;
                    } else {
                        throw new Saxon.Ejava.lang.AssertionError("Unknown class of ModelGroup " + group.GetType().Name);
                    }
                } else {
                    throw new Saxon.Ejava.lang.AssertionError("Unknown class of particle " + subp.GetType().Name);
                }
            }
            // A lone element or wildcard is wrapped in a fresh sequence so the same slot-based
            // comparison handles it.
            Saxon.Eej.ee.schema.SequenceModelGroup sequenceModelGroup = new Saxon.Eej.ee.schema.SequenceModelGroup();
            sequenceModelGroup.addParticle(subp);
            return ((Saxon.Eej.ee.schema.AllModelGroup)all.getGroup()).subsumesAllOrSequence(sequenceModelGroup, compiler);
        }
        /// <summary>
        /// Checks a derived all or sequence group against this group's slot tables, which elaborate
        /// must already have built. It sums, per base slot, the minimum and maximum occurrences
        /// that derived particles contribute, and rejects as soon as a sum or a particle-level
        /// check fails. After all derived particles are processed, it verifies that every mandatory
        /// base element and wildcard is covered.
        /// </summary>
        private string subsumesAllOrSequence(Saxon.Eej.ee.schema.ModelGroup subg, Saxon.Eej.ee.schema.SchemaCompiler compiler) {
            Saxon.Eej.ee.schema.PreparedSchema preparedSchema = compiler.getPreparedSchema();
            System.Collections.Generic.IList<Saxon.Eej.ee.schema.Particle> simplifiedContentModel = this.getSimplifiedContentModel();
            Saxon.Hej.z.IntHashMap<Saxon.Eej.ee.schema.ElementParticle> intHashMap = new Saxon.Hej.z.IntHashMap<Saxon.Eej.ee.schema.ElementParticle>(simplifiedContentModel.Count);
            // derivedMinima accumulates the derived type's guaranteed minimum occurrences per base slot,
            // and derivedMaxima accumulates its maximum occurrences. -1 in any maxOccurs means unbounded.
            int[] derivedMinima = new int[this.getMinima().Length];
            int[] derivedMaxima = new int[this.getMaxima().Length];
            Saxon.Eej.ee.schema.ElementParticle[] baseParticles = new Saxon.Eej.ee.schema.ElementParticle[this.getMinima().Length];
            // baseParticles holds only element particles; wildcard slots in it stay null.
            foreach (Saxon.Eej.ee.schema.Particle particle in simplifiedContentModel) {
                if (particle is Saxon.Eej.ee.schema.ElementParticle) {
                    int fingerprint = ((Saxon.Eej.ee.schema.ElementParticle)particle).getDeclaration().getFingerprint();
                    intHashMap.put(fingerprint, (Saxon.Eej.ee.schema.ElementParticle)particle);
                    // Base element particles are recorded by the slot that counterMap gives, so
                    // baseParticles lines up with derivedMinima, derivedMaxima, getMinima and getMaxima.
                    baseParticles[this.counterMap.get(fingerprint)] = (Saxon.Eej.ee.schema.ElementParticle)particle;
                }
            }
            System.Collections.Generic.IList<Saxon.Eej.ee.schema.Particle> derivedParticles = subg.getSimplifiedContentModel();
            // Flattening with factors 1 and 1 turns nested groups into plain element and wildcard
            // particles whose occurrences are scaled by their enclosing groups.
            derivedParticles = this.flattenParticleList(derivedParticles, 1, 1);
            for (int i = 0; i < derivedParticles.Count; i++) {
                if (!(derivedParticles[i] is Saxon.Eej.ee.schema.ElementParticle)) {
                    if (derivedParticles[i] is Saxon.Eej.ee.schema.ElementWildcard) {
                        Saxon.Eej.ee.schema.ElementWildcard elementWildcard = (Saxon.Eej.ee.schema.ElementWildcard)derivedParticles[i];
                        Saxon.Eej.ee.schema.Wildcard wildcard = elementWildcard.getWildcard();
                        // wildcardSlot tracks the slot of the current base wildcard. It only advances on
                        // wildcards, and wildcards occupy the leading slots.
                        int wildcardSlot = 0;
                        Saxon.Eej.ee.schema.Wildcard baseWildcardUnion = null;
                        // overlappingMaxOccurs sums the maxOccurs of every base wildcard that overlaps the derived
                        // wildcard. It becomes -1 and stays there once any of them is unbounded.
                        int overlappingMaxOccurs = 0;
                        // Walks the base in simplified order, so wildcardSlot matches the order in
                        // which elaborate handed wildcard slots out through i.
                        foreach (Saxon.Eej.ee.schema.Particle baseParticle in simplifiedContentModel) {
                            if (baseParticle is Saxon.Eej.ee.schema.ElementWildcard) {
                                Saxon.Eej.ee.schema.ElementWildcard baseElementWildcard = (Saxon.Eej.ee.schema.ElementWildcard)baseParticle;
                                Saxon.Eej.ee.schema.Wildcard baseWildcard = baseElementWildcard.getWildcard();
                                if (baseWildcard.overlaps(wildcard)) {
                                    if (baseWildcardUnion == null) {
                                        baseWildcardUnion = baseWildcard;
                                    } else {
                                        baseWildcardUnion = Saxon.Eej.ee.schema.Wildcard.makeUnion(baseWildcardUnion, baseWildcard, compiler.getNamePool());
                                    }
                                    if (baseWildcardUnion.isInexpressible()) {
                                        return "The union of the wildcards in the base type that match a wildcard in the derived type is inexpressible";
                                    }
                                    // Example: overlapping base wildcards with maxOccurs 2 and 3
                                    // give overlappingMaxOccurs = 5. With an unbounded one among them, overlappingMaxOccurs is -1.
                                    if (baseElementWildcard.getMaxOccurs() == -1 || overlappingMaxOccurs == -1) {
                                        overlappingMaxOccurs = -1;
                                    } else {
                                        overlappingMaxOccurs += baseElementWildcard.getMaxOccurs();
                                    }
                                    // An unbounded derived wildcard adds nothing to derivedMaxima
                                    // here; it is rejected further down unless an overlapping base
                                    // wildcard is unbounded.
                                    if (elementWildcard.getMaxOccurs() != -1) {
                                        derivedMaxima[wildcardSlot] += elementWildcard.getMaxOccurs();
                                        int maxOccurs = baseElementWildcard.getMaxOccurs();
                                        if (maxOccurs != -1 && derivedMaxima[wildcardSlot] > maxOccurs) {
                                            return "The derived type allows more occurrences (" + derivedMaxima[wildcardSlot].ToString() + ") of a wildcard than the base type allows (" + maxOccurs.ToString() + ")";
                                        }
                                    }
                                    // A positive result means the base wildcard's processContents
                                    // is stricter than the derived one's, which a restriction may
                                    // not loosen.
                                    if (baseWildcard.compareStrength(wildcard) > 0) {
                                        return "A wildcard in the derived type has a less strict processContents than the corresponding wildcard in the base type";
                                    }
                                }
                                // A derived wildcard counts toward a base wildcard's minimum only
                                // when it is entirely contained in it, because only then does
                                // every match also satisfy the base wildcard.
                                if (wildcard.isSubset(baseWildcard, this.getConfiguration().getNamePool())) {
                                    derivedMinima[wildcardSlot] += elementWildcard.getMinOccurs();
                                }
                                wildcardSlot++;
                            } else if (baseParticle is Saxon.Eej.ee.schema.ElementParticle) {
                                Saxon.Eej.ee.schema.ElementParticle elementParticle = (Saxon.Eej.ee.schema.ElementParticle)baseParticle;
                                // A derived wildcard that can match a base element's name might
                                // admit that element with any content.
                                if (elementWildcard.getWildcard().matches(elementParticle.getTargetComponentName(), true, preparedSchema, (Saxon.Eej.ee.schema.UserComplexType)null)) {
                                    bool namedInDerived = false;
                                    foreach (Saxon.Eej.ee.schema.Particle derivedParticle in derivedParticles) {
                                        if (derivedParticle is Saxon.Eej.ee.schema.ElementParticle && derivedParticle.getTargetComponentName().Equals(elementParticle.getTargetComponentName())) {
                                            namedInDerived = true;
                                        }
                                    }
                                    // This is allowed only if the derived type also names the
                                    // element explicitly, or if the base element's type is
                                    // anyType, which accepts any content anyway.
                                    if (!namedInDerived && elementParticle.getDeclaration().getType() != Saxon.Hej.type.AnyType.INSTANCE) {
                                        return "The derived type contains a wildcard which matches elements named " + Saxon.Hej.trans.Err.wrap(elementParticle.getDisplayName(), Saxon.Hej.trans.Err.ELEMENT) + " but which allows element content that the element particle for " + Saxon.Hej.trans.Err.wrap(elementParticle.getDisplayName(), Saxon.Hej.trans.Err.ELEMENT) + " in the base type does not allow";
                                    }
                                }
                            }
                        }
                        // When overlappingMaxOccurs is -1 the base allows unlimited matching occurrences, so no
                        // maximum comparison is needed.
                        if (overlappingMaxOccurs != -1) {
                            // overlappingMaxOccurs of 0 means no base wildcard overlaps the derived wildcard.
                            if (overlappingMaxOccurs == 0) {
                                return "A wildcard in the derived type allows elements that are not permitted by the base type";
                            }
                            if (elementWildcard.getMaxOccurs() == -1) {
                                return "A wildcard in the derived type allows unlimited occurrences, but the base type imposes a limit";
                            }
                            if (elementWildcard.getMaxOccurs() > overlappingMaxOccurs) {
                                return "A wildcard in the derived type allows more occurrences (" + elementWildcard.getMaxOccurs().ToString() + ") than the maximum allowed by the base type (" + overlappingMaxOccurs.ToString() + ")";
                            }
                        }
                        // baseWildcardUnion holds the union of all overlapping base wildcards. It is only
                        // null if nothing overlapped, and in that case overlappingMaxOccurs is 0 and the method
                        // has already returned.
                        if (!wildcard.isSubset(baseWildcardUnion, compiler.getNamePool())) {
                            return "A wildcard in the derived type allows elements that do not match any wildcard in the base type";
                        }
                        continue;
                    } else {
                        return "?A type derived by restriction from <xs:all> must only contain element particles and wildcard particles in its content model";
                    }
                }
                Saxon.Eej.ee.schema.ElementParticle derivedElementParticle = (Saxon.Eej.ee.schema.ElementParticle)derivedParticles[i];
                int fingerprint = derivedElementParticle.getDeclaration().getFingerprint();
                // Substitution group members resolve to their head's slot, so a derived particle
                // naming a member is checked against the head's bounds.
                int slot = this.counterMap.get(fingerprint);
                if (slot == this.counterMap.getDefaultValue()) {
                    string displayName = derivedElementParticle.getDisplayName();
                    return "The derived type allows element " + Saxon.Hej.trans.Err.wrap(displayName, Saxon.Hej.trans.Err.ELEMENT) + " but the base type does not";
                }
                // Occurrences from several derived particles landing on one slot are summed.
                // Example: base a with maxOccurs 3 and two derived a particles with maxOccurs 2
                // each give derivedMaxima 4, which fails the check below.
                derivedMinima[slot] += derivedElementParticle.getMinOccurs();
                // An unbounded derived particle is only acceptable against an unbounded base
                // particle. derivedMaxima is left unchanged in that case because it holds finite sums
                // only.
                if (derivedElementParticle.getMaxOccurs() == -1) {
                    if (this.getMaxima()[slot] != -1) {
                        string displayName = derivedElementParticle.getDisplayName();
                        return "The derived type allows unlimited occurrences of element " + Saxon.Hej.trans.Err.wrap(displayName, Saxon.Hej.trans.Err.ELEMENT) + " but the base type does not";
                    }
                } else {
                    derivedMaxima[slot] += derivedElementParticle.getMaxOccurs();
                    int baseMaxOccurs = this.getMaxima()[slot];
                    if (baseMaxOccurs != -1 && derivedMaxima[slot] > baseMaxOccurs) {
                        string displayName = derivedElementParticle.getDisplayName();
                        return "The derived type allows more occurrences (" + derivedMaxima[slot].ToString() + ") of element " + Saxon.Hej.trans.Err.wrap(displayName, Saxon.Hej.trans.Err.ELEMENT) + " than the base type allows (" + baseMaxOccurs.ToString() + ")";
                    }
                }
                // The base declaration for the slot is the one from the base particle, so a
                // derived substitution group member is compared against the head's declaration.
                Saxon.Eej.ee.schema.ElementDecl declaration = baseParticles[slot].getDeclaration();
                string mismatch = Saxon.Eej.ee.schema.UserComplexType.elementParticleMatches(declaration, derivedElementParticle.getDeclaration(), compiler);
                if (mismatch != null) {
                    return mismatch;
                }
                // The derived element's type must derive from the base element's type within the
                // base type's block setting; a SchemaException from the check becomes a plain
                // message.
                try {
                    derivedElementParticle.getDeclaration().getType().checkTypeDerivationIsOK(declaration.getType(), declaration.getType().getBlock());
                } catch (Saxon.Hej.type.SchemaException) {
                    string displayName = derivedElementParticle.getDisplayName();
                    return "The type of element " + Saxon.Hej.trans.Err.wrap(displayName, Saxon.Hej.trans.Err.ELEMENT) + " in the derived type is not validly derived from the type of the corresponding element in the base type";
                }
            }
            // The second pass checks minimums for every base element slot, including elements the
            // derived type never mentions, whose derivedMinima stays 0.
            for (int j = 0; j < simplifiedContentModel.Count; j++) {
                Saxon.Eej.ee.schema.Particle baseParticle = simplifiedContentModel[j];
                if (baseParticle is Saxon.Eej.ee.schema.ElementParticle) {
                    int slot = this.counterMap.get(((Saxon.Eej.ee.schema.ElementParticle)baseParticle).getDeclaration().getFingerprint());
                    if (derivedMinima[slot] < baseParticle.getMinOccurs()) {
                        string displayName = baseParticle.getTargetComponentName().getDisplayName();
                        // When the minimum total is 0, derivedMaxima tells apart an element that never
                        // appears in the derived type from one that appears only optionally.
                        if (derivedMinima[slot] == 0) {
                            if (derivedMaxima[slot] == 0) {
                                return "Element " + Saxon.Hej.trans.Err.wrap(displayName, Saxon.Hej.trans.Err.ELEMENT) + " is mandatory in the base type, but is not permitted in the derived type";
                            }
                            return "Element " + Saxon.Hej.trans.Err.wrap(displayName, Saxon.Hej.trans.Err.ELEMENT) + " is mandatory in the base type, but is not mandatory in the derived type";
                        }
                        return "Element " + Saxon.Hej.trans.Err.wrap(displayName, Saxon.Hej.trans.Err.ELEMENT) + " allows a smaller number of occurrences (" + derivedMinima[slot].ToString() + ") in the derived type than the minimum required by the base type (" + baseParticle.getMinOccurs().ToString() + ")";
                    }
                }
            }
            // Wildcard minimums are checked by position in the wildcards list against the leading
            // slots of derivedMinima.
            if (this.wildcards != null) {
                for (int k = 0; k < this.wildcards.Count; k++) {
                    if (derivedMinima[k] < this.wildcards[k].getMinOccurs()) {
                        if (derivedMinima[k] == 0) {
                            return "A wildcard is mandatory in the base type, but is not permitted in the derived type";
                        }
                        return "A wildcard in the base type allows a smaller number of occurrences (" + derivedMinima[k].ToString() + ") in the derived type than the minimum required by the base type (" + this.wildcards[k].getMinOccurs().ToString() + ")";
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns a flat list of element and wildcard particles whose bounds are multiplied by the
        /// min and max factors of the enclosing groups. A factor of -1 means unbounded and makes
        /// every resulting maximum -1. Example: a group particle 2..3 containing element e 1..2,
        /// flattened at top level with 1 and 1, yields a copy of e with bounds 2..6.
        /// </summary>
        private System.Collections.Generic.IList<Saxon.Eej.ee.schema.Particle> flattenParticleList(System.Collections.Generic.IList<Saxon.Eej.ee.schema.Particle> particles, int min, int max) {
            // When the limits are 1 and 1 and no group particles are present, the input flattened is
            // returned unchanged instead of being copied.
            if (min == 1 && max == 1) {
                bool noGroupParticles = true;
                foreach (Saxon.Eej.ee.schema.Particle particle in particles) {
                    if (particle is Saxon.Eej.ee.schema.ModelGroupParticle) {
                        noGroupParticles = false;
                        break;
                    }
                }
                if (noGroupParticles) {
                    return particles;
                }
            }
            System.Collections.Generic.IList<Saxon.Eej.ee.schema.Particle> flattened = new System.Collections.Generic.List<Saxon.Eej.ee.schema.Particle>();
            foreach (Saxon.Eej.ee.schema.Particle particle2 in particles) {
                if (particle2 is Saxon.Eej.ee.schema.ModelGroupParticle) {
                    Saxon.Eej.ee.schema.ModelGroup modelGroup = (Saxon.Eej.ee.schema.ModelGroup)particle2.getTarget();
                    // Nested factors multiply down the tree, so the bounds of a deeply nested
                    // particle become the product of all enclosing bounds.
                    int nestedMin = min * particle2.getMinOccurs();
                    // Inside a choice any single member may be skipped by choosing another branch,
                    // so no member keeps a guaranteed minimum.
                    if (modelGroup is Saxon.Eej.ee.schema.ChoiceModelGroup) {
                        nestedMin = 0;
                    }
                    int nestedMax;
                    if (max == -1 || particle2.getMaxOccurs() == -1) {
                        nestedMax = -1;
                    } else {
                        nestedMax = max * particle2.getMaxOccurs();
                    }
                    System.Collections.Generic.IList<Saxon.Eej.ee.schema.Particle> nestedParticles = this.flattenParticleList(modelGroup.getSimplifiedContentModel(), nestedMin, nestedMax);
                    Saxon.Impl.Helpers.ListUtils.AddAll<Saxon.Eej.ee.schema.Particle>(flattened, nestedParticles);
                } else if (min == 1 && max == 1) {
                    flattened.Add(particle2);
                } else if (particle2 is Saxon.Eej.ee.schema.ElementParticle) {
                    Saxon.Eej.ee.schema.ElementParticle elementParticle = ((Saxon.Eej.ee.schema.ElementParticle)particle2).copy();
                    elementParticle.setMinOccurs(particle2.getMinOccurs() * min);
                    elementParticle.setMaxOccurs((max == -1 || particle2.getMaxOccurs() == -1) ? (-1) : (particle2.getMaxOccurs() * max));
                    flattened.Add(elementParticle);
                } else if (particle2 is Saxon.Eej.ee.schema.ElementWildcard) {
                    Saxon.Eej.ee.schema.ElementWildcard elementWildcard = ((Saxon.Eej.ee.schema.ElementWildcard)particle2).copy();
                    elementWildcard.setMinOccurs(particle2.getMinOccurs() * min);
                    elementWildcard.setMaxOccurs((max == -1 || particle2.getMaxOccurs() == -1) ? (-1) : (particle2.getMaxOccurs() * max));
                    flattened.Add(elementWildcard);
                }
            }
            return flattened;
        }
    }
}
