/*
 * Enforces xs:ID and xs:IDREF rules as a filter that passes every event unchanged to the next
 * receiver. Each element or attribute type is mapped once to a checker delegate, which is cached
 * by type. ID values are recorded in a global set, and duplicates are reported. An IDREF with no
 * ID seen so far is held as unresolved until a later ID removes it, so forward references work.
 * Whatever is still unresolved at endDocument is reported. Element text is buffered only while the
 * current element's type needs a check.
 */
using System;
using System.Collections.Generic;
using Saxon.Eej.ee.schema;
using Saxon.Hej;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.number;
using Saxon.Hej.expr.parser;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// The IdValidator refines identity checking to cover the scope of
    /// ID and IDREF attributes.
    /// </summary>
    public class IdValidator : ValidatingFilter
    {
        private delegate void IdValueChecker(
            IdValidator validator,
            UnicodeString value,
            Location locationId);

        /// <summary>
        /// Number of currently open elements; startElement raises it before checking attributes,
        /// and endElement lowers it before checking element content.
        /// </summary>
        private int level;

        /// <summary>
        /// One set of IDs per open element, pushed in startElement and popped in endElement;
        /// processId reads and adds to the set at index level - 1.
        /// </summary>
        private readonly IndexedStack<ISet<string>> stack = new IndexedStack<ISet<string>>();
        private readonly HashSet<string> idValues = new HashSet<string>(100);
        /// <summary>
        /// IDREF values not matched by any ID seen so far; processId removes entries as matching
        /// IDs arrive.
        /// </summary>
        private readonly HashSet<string> unresolvedRefs = new HashSet<string>(100);

        private readonly UnicodeBuilder buffer = new UnicodeBuilder(32);

        private IdValueChecker currentElementChecker;

        /// <summary>
        /// Location of the most recent text node, used as the location when the element's content
        /// value is checked.
        /// </summary>
        private Location textLocationId = Loc.NONE;

        /// <summary>
        /// Cache from type to checker, so the type hierarchy is consulted only the first time a
        /// given type appears.
        /// </summary>
        private readonly IDictionary<SchemaType, IdValueChecker> checkerMap = new Dictionary<SchemaType, IdValueChecker>(10);

        public IdValidator(Receiver next)
            : base(next)
        {
        }

        public override void startElement(
            NodeName elemName,
            SchemaType typeCode,
            AttributeMap attributes,
            NamespaceMap namespaces,
            Location location,
            int properties)
        {
            currentElementChecker = checkerMap.Get(typeCode);
            if (currentElementChecker == null)
            {
                currentElementChecker = allocateChecker(typeCode);
                checkerMap.Put(typeCode, currentElementChecker);
            }
            // NonIdChecker is cached like any other checker, but here it becomes null so that
            // characters() skips buffering for elements whose type cannot hold an ID or IDREF.
            if (currentElementChecker == NonIdChecker)
            {
                currentElementChecker = null;
            }

            stack.push(new HashSet<string>(4));
            level++;

            // Validate the attributes

            foreach (AttributeInfo att in attributes)
            {
                SimpleType attType = att.getType();
                IdValueChecker attributeChecker = checkerMap.Get(attType);
                if (attributeChecker == null)
                {
                    attributeChecker = allocateChecker(attType);
                    checkerMap.Put(attType, attributeChecker);
                }
                // Attributes are checked at once with their tidied value, while level already
                // counts this element, so their IDs go into this element's set.
                attributeChecker.Invoke(this, StringView.of(att.getValue()).tidy(), att.getLocation());
            }

            nextReceiver.startElement(elemName, typeCode, attributes, namespaces, location, properties);

        }

        /// <summary>
        /// Text is buffered only for an element with a checker and is always forwarded; the text
        /// location is kept for the check in endElement.
        /// </summary>
        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            if (currentElementChecker != null)
            {
                buffer.accept(chars);
            }
            nextReceiver.characters(chars, locationId, properties);
            textLocationId = locationId;
        }

        public override void endElement()
        {
            // Level is lowered and the set popped before the content checker runs, so an ID in
            // element content is recorded one level up; for the outermost element, level becomes 0
            // and processId reports an error.
            level--;
            stack.pop();
            if (currentElementChecker != null)
            {
                currentElementChecker(this, buffer.toUnicodeString(), textLocationId);
            }
            // The buffer and checker are reset on every end tag, whether or not a check ran.
            buffer.clear();
            currentElementChecker = null;
            nextReceiver.endElement();
        }

        private IdValueChecker allocateChecker(SchemaType type)
        {
            // The fingerprints of the three built-in ID types map directly to their checkers;
            // every other type is classified below.
            int fp = type.getFingerprint();
            switch (fp)
            {
                case StandardNames.XS_ID:
                    return SimpleIdChecker;

                case StandardNames.XS_IDREF:
                    return SimpleIdRefChecker;

                case StandardNames.XS_IDREFS:
                    return IdRefListChecker;

                default:
                    // Fingerprints below 1023 that matched none of the cases above get
                    // NonIdChecker without consulting the type hierarchy.
                    if (fp < 1023)
                    {
                        return NonIdChecker;
                    }
                    TypeHierarchy th = getConfiguration().getTypeHierarchy();
                    SimpleType sType;
                    // A complex type is judged by its simple content type; complex types without
                    // simple content cannot carry an ID value.
                    if (type.isComplexType())
                    {
                        if (((ComplexType)type).isSimpleContent())
                        {
                            sType = ((ComplexType)type).getSimpleContentType();
                        }
                        else
                        {
                            return NonIdChecker;
                        }
                    }
                    else
                    {
                        sType = (SimpleType)type;
                    }

                    if (type.isAtomicType())
                    {
                        if (type.isIdType())
                        {
                            return SimpleIdChecker;
                        }
                        else if (type.isIdRefType())
                        {
                            return SimpleIdRefChecker;
                        }
                        else
                        {
                            return NonIdChecker;
                        }
                    }
                    else if (sType.isListType())
                    {
                        SimpleType itemType = ((ListType)sType).getItemType();
                        // A list whose item type derives from ID or IDREF is tokenised and each
                        // token is handled like a single ID or IDREF value.
                        if (itemType is AtomicType && th.isSubType((AtomicType)itemType, BuiltInAtomicType.ID))
                        {
                            return IdListChecker;
                        }
                        else if (itemType is AtomicType && th.isSubType((AtomicType)itemType, BuiltInAtomicType.IDREF))
                        {
                            return IdRefListChecker;
                        }
                        else if (type.isIdType() || type.isIdRefType())
                        {
                            // For other lists, and for non-atomic simple types, that are still ID
                            // or IDREF types, the union checker finds the actual type of each
                            // value.
                            return getUnionChecker(sType);
                        }
                        else
                        {
                            return NonIdChecker;
                        }
                    }
                    else
                    {
                        if (type.isIdType() || type.isIdRefType())
                        {
                            return getUnionChecker(sType);
                        }
                        else
                        {
                            return NonIdChecker;
                        }
                    }
            }
        }

        /// <summary>
        /// End of document.
        /// </summary>
        public override void endDocument()
        {
            // Unresolved references are reported before endDocument is passed on.
            checkUnresolvedRefs();
            nextReceiver.endDocument();
        }

        /// <summary>
        /// Close the output
        /// </summary>

        public override void close()
        {
            nextReceiver.close();
        }

        /// <summary>
        /// Check that all IDREF values are matched by an ID
        /// </summary>
        private void checkUnresolvedRefs()
        {
            if (unresolvedRefs.Count != 0)
            {
                // With count 1, the message reads "There is one IDREF value with no corresponding
                // ID:". Larger counts are written out in words by Numberer_en, with a hyphen
                // between tens and units.
                int count = unresolvedRefs.Count;
                string plural;
                string was;
                if (count == 1)
                {
                    was = " is one";
                    plural = "value";
                }
                else
                {
                    Numberer_en numb = new Numberer_en();
                    numb.setTensUnitsSeparatorCardinal("-");
                    was = " are " + numb.toWords("", count, 1);
                    plural = "values";
                }
                StringBuilder message = new StringBuilder("There" + was + " IDREF " + plural + " with no corresponding ID");
                if (count > 10)
                {
                    message.append(". First ten:");
                }
                else
                {
                    message.append(':');
                }
                int i = 0;
                // At most ten values are listed, in the enumeration order of the HashSet.
                foreach (string id in unresolvedRefs)
                {
                    message.append("\n    ");
                    message.append(id);
                    if (++i >= 10)
                    {
                        break;
                    }
                }
                ValidationFailure err = new ValidationFailure(message.ToString());
                err.setErrorCode(getPipelineConfiguration().isXSLT() ? "XTTE1555" : "XQDY0027");
                err.setConstraintReference(1, "cvc-id", "1");
                reportValidationError(err, Loc.NONE);
            }
        }



        public override bool usesTypeAnnotations()
        {
            return true;
        }

        /// <summary>
        /// Sets an error code on every failure routed here, chosen by whether the pipeline belongs
        /// to XSLT or XQuery, before handing it to the base class.
        /// </summary>
        protected internal void reportValidationError(ValidationFailure err, Location locationId)
        {
            PipelineConfiguration pipe = getPipelineConfiguration();
            err.setErrorCode(pipe.isXSLT() ? "XTTE1555" : "XQDY0027");
            base.reportValidationError(err, false, locationId);
        }

        private static readonly IdValueChecker NonIdChecker = (validator, value, locationId) => {};
        private static readonly IdValueChecker SimpleIdChecker = (validator, value, locationId) =>
        {
            validator.processId(Whitespace.trim(value).ToString(), locationId);
        };

        private static readonly IdValueChecker SimpleIdRefChecker = (validator, value, locationId) =>
        {
            // The value is trimmed first. A value that is empty after trimming is neither matched
            // nor recorded.
            string valueString = Whitespace.trim(value).ToString();
            if (valueString.Length == 0)
            {
                // allow empty value as not proven invalid
            }
            else if (!validator.idValues.Contains(valueString))
            {
                validator.unresolvedRefs.Add(valueString);
            }
        };

        private static readonly IdValueChecker IdListChecker = (validator, value, locationId) =>
        {
            // Splits on space, tab, newline and carriage return; an all-whitespace value yields no
            // tokens, so nothing is recorded.
            StringTokenizer parser = new StringTokenizer(value.ToString(), " \t\n\r", false);
            while (parser.hasMoreTokens())
            {
                string valueString = parser.nextToken();
                validator.processId(valueString, locationId);
            }
        };

        private static readonly IdValueChecker IdRefListChecker = (validator, value, locationId) =>
        {
            StringTokenizer parser = new StringTokenizer(value.ToString(), " \t\n\r", false);
            while (parser.hasMoreTokens())
            {
                string valueString = parser.nextToken();
                // Each token is matched only against IDs already seen. If the ID appears later,
                // processId removes the token from unresolvedRefs.
                if (!validator.idValues.Contains(valueString))
                {
                    validator.unresolvedRefs.Add(valueString);
                }
            }
        };

        /// <summary>
        /// Process an ID identifier
        /// </summary>
        /// <param name="id">
        /// the value of the ID attribute
        /// </param>
        /// <param name="locationId">the location of the ID value</param>
        private void processId(string id, Location locationId)
        {
            // An ID with no enclosing element is reported and also thrown, so processing stops
            // here.
            if (level == 0)
            {
                ValidationFailure err = new ValidationFailure(
                        "An element of type xs:ID must have a parent element within the tree being validated");
                err.setErrorCode(getPipelineConfiguration().isXSLT() ? "XTTE1555" : "XQDY0027");
                err.setConstraintReference(1, "cvc-id", "2");
                reportValidationError(err, locationId);
                throw err.makeException();
            }

            if (idValues.Contains(id))
            {
                ISet<string> localEntries = stack.get(level - 1);
                // Under XSD 1.0 any repeat is an error. Otherwise a repeat that is already in the
                // current level's set is accepted, and only a repeat from elsewhere is reported.
                if (getConfiguration().getXsdVersion() == Configuration.XSD10 || !localEntries.Contains(id))
                {
                    // If duplicate is a local id then it does not break the XSD
                    // 1.1 spec which demands uniqueness for locals.
                    // But if duplicate is global id then error.
                    ValidationFailure err = new ValidationFailure("ID value '" + id + "' is not unique");
                    err.setErrorCode(getPipelineConfiguration().isXSLT() ? "XTTE1555" : "XQDY0027");
                    err.setConstraintReference(1, "cvc-id", "2");
                    reportValidationError(err, locationId);
                }
            }
            else
            {
                // A first occurrence goes into the global set and into the set of the element at
                // index level - 1.
                idValues.Add(id);
                if (level >= 1)
                {
                    stack.get(level - 1).Add(id);
                }
            }
            // Runs for duplicates as well. For example, an IDREF "a" seen earlier sits in
            // unresolvedRefs until an ID "a" arrives and removes it here.
            unresolvedRefs.Remove(id);
        }

        private IdValueChecker getUnionChecker(SimpleType type)
        {
            // The lambda captures the given type and works on this validator's own sets, not on
            // its validator argument.
            return (validator, value, locationId) => {
                Configuration config = getConfiguration();
                TypeHierarchy th = config.getTypeHierarchy();

                // The value is typed without namespace bindings. Each resulting atomic value is
                // then classified by its own dynamic type, so a union can yield a mix of IDs and
                // IDREFs.
                AtomicSequence seq = type.getTypedValue(value, DummyNamespaceResolver.INSTANCE, config.getConversionRules());
                foreach (AtomicValue v in seq)
                {
                    AtomicType av = v.getItemType();

                    if (th.isSubType(av, BuiltInAtomicType.ID))
                    {
                        processId(v.getStringValue(), locationId);
                    }
                    else if (th.isSubType(av, BuiltInAtomicType.IDREF))
                    {
                        string vs = v.getStringValue();

                        if (!idValues.Contains(vs))
                        {
                            unresolvedRefs.Add(vs);
                        }
                    }
                }
            };
        }

    }
}
