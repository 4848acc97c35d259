/*
 * Checks that values typed as xs:ENTITY, xs:ENTITIES, or user types derived from them name
 * unparsed entities the stream has declared. Entity names arrive through setUnparsedEntity; each
 * is added to a set. Attribute values are checked as soon as their element starts. Element text is
 * buffered through the character events and checked at endElement. A checker delegate is chosen
 * once per schema type and cached, so an entity declaration must be notified before any value that
 * refers to it, or the value is reported as undeclared.
 */
namespace Saxon.Eej.ee.validate {
    using Saxon.Ejava.util;
    using Saxon.Hej;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;
    using System;
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.str;
    using Saxon.Eej.ee.schema;
    using Saxon.Impl.Helpers;
    using XMLChar = Saxon.Ejava.XMLChar;
    using Location = Saxon.Hej.s9api.Location;

    public class EntityValidator : ValidatingFilter {
        /**
         * A function invoked to test the value of a string against the entities that are defined in an
         * unparsed entity usage: either performing the test, or doing nothing for a checker that does
         * not need to test entity values.
         */
        private delegate void EntityChecker(EntityValidator validator, UnicodeString value, Location locationId);

        /// <summary>
        /// Checker for the text content of the element now open. It is null when that element's
        /// type cannot hold entity names, and then characters skips buffering.
        /// </summary>
        private EntityChecker currentElementChecker = null;

        private readonly ISet<string> declaredEntities = new HashSet<string>(10); // names of declared entities
        private readonly UnicodeBuilder buffer = new UnicodeBuilder();
        private Location textLocationId = Loc.NONE; // locationId of the last character event

        /// <summary>
        /// Cache of chosen checkers, shared by element types and attribute types, so the type
        /// hierarchy is consulted at most once per type.
        /// </summary>
        private readonly IDictionary<SchemaType, EntityChecker> checkerMap = new Dictionary<SchemaType, EntityChecker>(10);

        public EntityValidator(Receiver next) : base(next) { }

        /**
         * Notify an unparsed entity URI.
         *
         * @param name The name of the unparsed entity.
         * @param publicId The entity's public identifier, or null.
         * @param uri The system level URI
         */
        public override void setUnparsedEntity(string name, string uri, string publicId) {
            declaredEntities.Add(name);
        }

        /**
         * Handle an element start tag event
         */
        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties) {
            // A miss yields null; the allocated checker, including NonEntityChecker, is then
            // stored, so later elements of the same type skip allocateChecker.
            currentElementChecker = MapUtils.Get(checkerMap, type);
            if (currentElementChecker == null) {
                currentElementChecker = allocateChecker(type);
                MapUtils.Put(checkerMap, type, currentElementChecker);
            }
            // Reference comparison against the shared static no-op delegate. Setting the field to
            // null stops characters from buffering text that would never be checked.
            if (currentElementChecker == NonEntityChecker) {
                currentElementChecker = null;
            }
            foreach (AttributeInfo att in attributes) {
                SimpleType attType = att.getType();
                EntityChecker c = MapUtils.Get(checkerMap, attType);
                if (c == null) {
                    c = allocateChecker(attType);
                    MapUtils.Put(checkerMap, attType, c);
                }
                // Each attribute's checker runs straight away on its tidied value. Nothing needs
                // to be buffered, because the whole value is already present here.
                c(this, StringView.of(att.getValue()).tidy(), att.getLocation());
            }
            nextReceiver.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        /**
         * Handle character data
         */
        public override void characters(UnicodeString chars, Location locationId, int properties) {
            if (currentElementChecker != null) {
                buffer.accept(chars);
            }
            nextReceiver.characters(chars, locationId, properties);
            // Only the location of the last text event is kept. A failure in buffered content is
            // reported there, not at the element's start.
            textLocationId = locationId.saveLocation();
        }

        /**
         * Handle the end of an element
         */
        public override void endElement() {
            if (currentElementChecker != null) {
                // The whole concatenated text of the element goes to its checker in one call. For
                // example, the events "fo" and "o" are checked as "foo".
                currentElementChecker(this, buffer.toUnicodeString(), textLocationId);
            }
            // The buffer is cleared and the checker reset even when no check ran, so no text
            // carries over into the next element.
            buffer.clear();
            currentElementChecker = null;
            nextReceiver.endElement();
        }


        /// <summary>
        /// The two built-in entity types are matched by fingerprint. Fingerprints below the
        /// threshold get the no-op checker without a lookup. For other simple types, atomic types
        /// derived from ENTITY get the single-name checker. Lists whose item type is entity-typed
        /// get the list checker. Unions get a value-converting checker if any member type is
        /// entity-typed.
        /// </summary>
        private EntityChecker allocateChecker(SchemaType type) {
            int fp = type.getFingerprint();
            switch (fp) {
                case StandardNames.XS_ENTITY:
                    return SimpleEntityChecker;

                case StandardNames.XS_ENTITIES:
                    return EntityListChecker;

                default:
                    if (fp < 1023) {
                        return NonEntityChecker;
                    }

                    TypeHierarchy th = getConfiguration().getTypeHierarchy();
                    if (type.isComplexType()) {
                        return NonEntityChecker;
                    }
                    SimpleType st = (SimpleType)type;
                    if (type.isAtomicType()) {
                        if (th.isSubType((AtomicType)type, BuiltInAtomicType.ENTITY)) {
                            return SimpleEntityChecker;
                        } else {
                            return NonEntityChecker;
                        }
                    } else if (st.isListType()) {
                        if (isEntityType(st, th)) {
                            return EntityListChecker;
                        } else {
                            return NonEntityChecker;
                        }
                    } else {
                        if (isEntityType(st, th)) {
                            return getUnionChecker(st);
                        } else {
                            return NonEntityChecker;
                        }
                    }
            }
        }

        /// <summary>
        /// Recursive test: an atomic type counts if it derives from ENTITY, a list counts through
        /// its item type, and a union counts if any member counts.
        /// </summary>
        private static bool isEntityType(SimpleType type, TypeHierarchy th) {
            if (type.isAtomicType()) {
                return th.isSubType((AtomicType)type, BuiltInAtomicType.ENTITY);
            } else if (type.isListType()) {
                return isEntityType(((ListType)type).getItemType(), th);
            } else if (type.isUnionType()) {
                IEnumerable<TypeReference> memberTypes = ((UserUnionType)type).getMemberTypeReferences();
                foreach (TypeReference s in memberTypes) {
                    if (isEntityType((SimpleType)s.getTarget(), th)) {
                        return true;
                    }
                }
                return false;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Returning true means upstream type annotations are needed, because every checker is
        /// chosen from the element or attribute type.
        /// </summary>
        public override bool usesTypeAnnotations() => true;

        private readonly static EntityChecker SimpleEntityChecker =
            (EntityValidator validator, UnicodeString value, Location locationId) => {
                // Surrounding whitespace is trimmed, so " pic " is looked up as "pic".
                string tvalue = Whitespace.trim(value).ToString();
                validator.processEntityRef(tvalue, locationId);
            };

        /// <summary>
        /// Names are matched exactly against the declared set, and each missing name produces its
        /// own failure.
        /// </summary>
        private void processEntityRef(string eref, Location locationId) {
            if (!declaredEntities.Contains(eref)) {
                ValidationFailure err = new ValidationFailure("Value '" + eref +
                        "' is not declared in the DTD as an unparsed entity name");
                err.setConstraintReference(1, "cvc-simple-type", "3");
                reportValidationError(err, false, locationId);
            }
        }

        private readonly static EntityChecker EntityListChecker =
            (EntityValidator validator, UnicodeString value, Location locationId) => {
                // Tokens are split on space, tab, newline and carriage return. With only "a"
                // declared, the value "a  b" yields the tokens "a" and "b", and only "b" is
                // reported.
                StringTokenizer st = new StringTokenizer(value.ToString(), " \t\n\r", false);
                while (st.hasMoreTokens()) {
                    string token = st.nextToken();
                    validator.processEntityRef(token, locationId);
                }
            };

        /// <summary>
        /// The returned lambda captures the union type. It converts the value to that type's typed
        /// value and checks only the atomic items whose type is entity-derived, using each item's
        /// string value.
        /// </summary>
        private EntityChecker getUnionChecker(SimpleType type) {

            return (EntityValidator validator, UnicodeString value, Location locationId) => {
                Configuration config = getConfiguration();
                TypeHierarchy th = config.getTypeHierarchy();
                // No real namespace context is available here, so the dummy resolver is passed.
                SequenceIterator iter = type.getTypedValue(value, DummyNamespaceResolver.INSTANCE,
                        config.getConversionRules()).iterate();
                AtomicValue av;
                while ((av = (AtomicValue)iter.next()) != null) {
                    if (isEntityType(av.getItemType(), th)) {
                        validator.processEntityRef(av.getStringValue(), locationId);
                    }
                }
            };
        }

        /// <summary>
        /// Shared no-op delegate. Its identity is what startElement compares against.
        /// </summary>
        private readonly static EntityChecker NonEntityChecker = (EntityValidator validator, UnicodeString value, Location locationId) => {

            // do nothing
        };

    }
}
