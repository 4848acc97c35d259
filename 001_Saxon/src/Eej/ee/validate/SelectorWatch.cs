/*
 * Tracks one identity constraint (unique, key or keyref) as a document streams past. When a node
 * matched by the constraint's selector starts, a fresh row with one slot per field is created, and
 * one FieldWatch per field is registered with the constraint checker, anchored at that node and
 * given the row and its column index. Field values are stored in the row by addFieldValue. When
 * the selected node ends, checkRow turns the row into a ValueEntry key and records it in a table
 * that maps each key to flag bits. Nested selected nodes push the outer row on a stack, and it is
 * restored when the inner node ends.
 */
using System.Collections.Generic;

using Saxon.Eej.ee.schema;
using Saxon.Hej;
using Saxon.Hej.expr.sort;
using Saxon.Hej.@event;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.tree;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Saxon.Ejava.lang;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// Abstract; checkRow is virtual and the table is internal, and this class itself calls
    /// checkRow only with isTarget false.
    /// </summary>
    public abstract class SelectorWatch : PatternWatch
    {

        internal IdentityConstraint identityConstraint;
        private readonly ConstraintChecker constraintChecker;
        private readonly int numberOfColumns;
        /// <summary>
        /// Row being filled for the innermost selected node still open; null between selected
        /// nodes. The same array is given to every FieldWatch created for that node.
        /// </summary>
        private AtomicSequence[] currentRow;
        /// <summary>
        /// Outer rows saved while a selected node is nested inside another one; the stack is
        /// created on the first nesting.
        /// </summary>
        private Stack<AtomicSequence[]> activationStack;
        /// <summary>
        /// Maps each distinct row, as a ValueEntry, to flag bits. The low 16 bits hold
        /// PRESENT_VALUE and the high 16 bits count the target rows seen with that value. For
        /// ordered constraints it holds only the most recent row.
        /// </summary>
        internal Dictionary<ValueEntry, int> table = new Dictionary<ValueEntry, int>(100);

        /// <summary>
        /// A count of one in the high 16 bits, so a first target row is stored as 0x00010000.
        /// </summary>
        private const int REFERENCED_VALUE = 0x00010000;
        private const int PRESENT_VALUE = 0x00000001;

        /// <summary>
        /// The watch fires on nodes matched by the selector, and the number of fields fixes the
        /// width of every row.
        /// </summary>
        internal SelectorWatch(ConstraintChecker checker, IdentityConstraint uniqueConstraint)
        {
            this.identityConstraint = uniqueConstraint;
            this.constraintChecker = checker;

            setSelection(uniqueConstraint.getSelector().getSelection());
            numberOfColumns = uniqueConstraint.getFields().Count;
        }

        internal IdentityConstraint getIdentityConstraint()
        {
            return identityConstraint;
        }

        /*@Nullable*/
        public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            // A non-null row means this selected node lies inside another still-open one; that row
            // is saved so endSelectedParentNode can restore it.
            if (currentRow != null)
            {
                // recursion
                if (activationStack == null)
                {
                    activationStack = new Stack<AtomicSequence[]>();
                }

                activationStack.Push(currentRow);
            }

            // Each FieldWatch gets this same array plus its own column index n; a two-field key,
            // for example, yields watches for columns 0 and 1.
            currentRow = new AtomicSequence[numberOfColumns];
            int n = 0;
            WatchManager wm = constraintChecker;
            foreach (IdentityField ifield in identityConstraint.getFields())
            {
                Pattern xPath = ifield.getSelection();
                FieldWatch watch = new FieldWatch(this, xPath, currentRow, n++);
                watch.setAnchorNode(node);
                watch.setNamespaceResolver(getNamespaceResolver());
                wm.addWatch(watch, true);
            }
            // No receiver is returned for the selected node's content.
            return null;
        }

        public override void endSelectedParentNode(Location locationId)
        {
            // The completed row is checked as a non-target row; afterwards the enclosing row, if
            // any, becomes current again.
            checkRow(currentRow, false, locationId);

            if (activationStack != null && activationStack.Count != 0)
            {
                currentRow = activationStack.Pop();
            }
            else
            {
                currentRow = null;
            }
        }

        public override void close()
        {

        }

        /// <summary>
        /// Stores one field value in the given row. The row and column are passed in explicitly,
        /// matching the pair each FieldWatch is given, rather than taken from the current row.
        /// </summary>
        internal void addFieldValue(AtomicSequence[] currentRow, int column, AtomicSequence value,
                                           bool nillableElement, Location locationId)
        {

            // A filled slot means a second node matched this field for the same selected node. The
            // error is reported, and the later value then overwrites the earlier one.
            if (currentRow[column] != null)
            {
                // we've found more than one nodes matching the xpath expression selecting some components of the field for some element in the document being validated.
                ValidationFailure ve = new ValidationFailure(
                        "Identity constraint " + Err.wrap(identityConstraint.getName()) + ": the " + identifyField(column) + " selects more than one node");
                ve.setErrorCode(constraintChecker.getValidationContext().getErrorCode());
                ve.setConstraintReference(1, "cvc-identity-constraint", "3");
                setPathIfAvailable(ve, locationId);
                reportValidationError(ve, locationId);
            }

            // Only xs:key rejects a value from a nillable element; the value is reported but still
            // stored below.
            if (nillableElement && identityConstraint is Key)
            {
                ValidationFailure ve = new ValidationFailure(
                        "The element declaration of a field in an xs:key constraint must not be nillable");
                ve.setErrorCode(constraintChecker.getValidationContext().getErrorCode());
                ve.setConstraintReference(1, "cvc-identity-constraint", "4.2.3");
                setPathIfAvailable(ve, locationId);
                reportValidationError(ve, locationId);
            }

            currentRow[column] = value;
        }

        private void setPathIfAvailable(ValidationFailure ve, Location locationId)
        {
            // The path is optional: without a PathMaintainer component in the pipeline, the
            // failure carries no path.
            PathMaintainer pm = (PathMaintainer)getPipelineConfiguration().getComponent("net.sf.saxon.event.PathMaintainer");
            if (pm is not null)
            {
                AbsolutePath path = pm.getAbsolutePath();
                // For attribute locations the attribute name is appended, so the path ends at the
                // attribute rather than at its element.
                if (locationId is AttributeLocation)
                {
                    NodeName attName = new FingerprintedQName(((AttributeLocation)locationId).getAttributeName(), getPipelineConfiguration().getConfiguration().getNamePool());
                    path.appendAttributeName(attName);
                }
                ve.setPath(path);
            }
        }

        /**
         * Return a string providing information about the n'th field. Fields are numbered from
         * zero, which produces a result string "first field"
         *
         * @param column the field number
         * @return string information about the field
         */

        /*@NotNull*/
        private string identifyField(int column)
        {
            // With a single field the ordinal is dropped. Otherwise columns 0 to 2 get words and
            // columns 3 to 19 get a number with "th" (column 3 gives "4th field"). Column 20 and
            // above give "field 21" and so on.
            if (numberOfColumns == 1)
            {
                return "field";
            }

            if (column == 0)
            {
                return "first field";
            }
            else if (column == 1)
            {
                return "second field";
            }
            else if (column == 2)
            {
                return "third field";
            }
            else if (column < 20)
            {
                return (column + 1) + "th field";
            }
            else
            {
                return "field " + (column + 1);
            }
        }

        /**
         * Check a row
         *
         * @param currentRow     the values for this row
         * @param isTarget       true if the current element is the target of a key reference
         * @throws net.sf.saxon.type.ValidationException if more then one value is found
         *                                               with the same key, or if nulls are present and not allowed
         */

        protected internal virtual void checkRow(AtomicSequence[] currentRow, bool isTarget, Location locationId)
        {

            // A missing field decides whether the row counts. Target rows, unique rows and rows of
            // any other kind such as keyref are dropped without being recorded. For xs:key each
            // missing field is reported, and the row is still recorded with its null slot.
            for (int j = 0; j < numberOfColumns; j++)
            {
                if (currentRow[j] == null)
                {
                    if (isTarget)
                    {
                        return;
                    }
                    else if (identityConstraint is Unique)
                    {
                        // "Nodes with empty-sequence values are ignored"
                        return;
                    }
                    else if (identityConstraint is Key)
                    {
                        ValidationFailure ve = new ValidationFailure("The " + identifyField(j) +
                                                                            " in constraint " + Err.wrap(identityConstraint.getName()) + " has no value");
                        ve.setErrorCode(constraintChecker.getValidationContext().getErrorCode());
                        ve.setConstraintReference(1, "cvc-identity-constraint", "4.2.1");
                        setPathIfAvailable(ve, locationId);
                        reportValidationError(ve, locationId);
                    }
                    else
                    {

                        return;
                    }
                }
            }

            // Rows with equal values give equal ValueEntry keys, so the lookup below finds earlier
            // rows with the same values.
            ValueEntry ve0 = ValueEntry.makeValueEntry(currentRow);
            if (table.ContainsKey(ve0))
            {
                int flags = MapUtils.Get(table, ve0);
                if (isTarget)
                {
                    // Increments the high 16-bit target counter and keeps the low bits: flags
                    // 0x00010001 become 0x00020001, a count of 2.
                    int count = (flags >> 16) + 1;
                    flags = (count << 16) | (flags & 0x0000ffff);
                    // Reported when the value is already marked present and now has more than one
                    // target row.
                    if (count > 1 && (flags & PRESENT_VALUE) != 0)
                    {
                        ValidationFailure ve = new ValidationFailure(
                                "More than one referenced value found for keyRef " + Err.wrap(identityConstraint.getName()) +
                                        "\n    " + ve0);
                        ve.setErrorCode(constraintChecker.getValidationContext().getErrorCode());
                        ve.setConstraintReference(1, "cvc-identity-constraint", "3");
                        setPathIfAvailable(ve, locationId);
                        reportValidationError(ve, locationId);
                    }
                    MapUtils.Put(table, ve0, flags);
                }
                else if (identityConstraint is KeyRef)
                {
                    // Marks the value as present. If more than one target row was already counted,
                    // the row is reported: flags 0x00020000 become 0x00020001 and trigger the
                    // error.
                    flags |= PRESENT_VALUE;
                    if ((flags >> 16) > 1)
                    {
                        ValidationFailure ve = new ValidationFailure(
                                "More than one referenced value found for keyRef " + Err.wrap(identityConstraint.getName()) +
                                        "\n    " + ve0);
                        ve.setErrorCode(constraintChecker.getValidationContext().getErrorCode());
                        ve.setConstraintReference(1, "cvc-identity-constraint", "3");
                        setPathIfAvailable(ve, locationId);
                        reportValidationError(ve, locationId);
                    }
                    MapUtils.Put(table, ve0, flags);
                }
                else
                {
                    // Duplicate row for a unique or key constraint. The constraint reference is
                    // 4.1 for unique and 4.2.2 otherwise, and the table is left unchanged.
                    ValidationFailure ve = new ValidationFailure(
                            "Non-unique value found for constraint " + identityConstraint.getName() + ": " + ve0);
                    string s = constraintChecker.getValidationContext().getErrorCode();
                    ve.setErrorCode(s);
                    ve.setConstraintReference(1, "cvc-identity-constraint",
                                              identityConstraint is Unique ? "4.1" : "4.2.2");
                    setPathIfAvailable(ve, locationId);
                    reportValidationError(ve, locationId);
                }
            }
            else
            {
                // Ordered constraints compare each new row with the previous one only, instead of
                // keeping every row.
                if (identityConstraint.isOrdered())
                {
                    // The first row cannot be out of order.
                    if (table.Count == 0)
                    {
                        MapUtils.Put(table, ve0, 1);
                    }
                    else
                    {
                        ValueEntry last = null;
                        // This method clears the table before every ordered insertion, so the
                        // table holds one entry, the previous row, and the loop ends holding it.
                        foreach (ValueEntry lastCandidate in MapUtils.KeySet(table))
                        {
                            last = lastCandidate;
                        }

                        if (orderedOK(last, ve0))
                        {
                            // Only the new row is kept, so the next row will be compared with it.
                            table.Clear();
                            MapUtils.Put(table, ve0, 1);
                        }
                        else
                        {
                            // An out-of-order row is reported and not stored, so the following row
                            // is compared with the last accepted one.
                            ValidationFailure ve = new ValidationFailure(
                                    "Value out of sequence for ordered constraint " + identityConstraint.getName() + ": " + ve0);
                            ve.setErrorCode("SXOR0001");
                            ve.setConstraintReference(1, "saxon-identity-constraint", "0");
                            setPathIfAvailable(ve, locationId);
                            reportValidationError(ve, locationId);
                        }
                    }
                }
                else
                {
                    // First sighting of the value: a target row starts its counter at 1, and any
                    // other row sets the present bit.
                    int flags = isTarget ? REFERENCED_VALUE : PRESENT_VALUE;
                    MapUtils.Put(table, ve0, flags);
                }
            }
        }

        /// <summary>
        /// Compares two rows field by field, and the first unequal field decides, following that
        /// field's direction. With ascending fields, (1, 5) then (2, 0) is accepted because 1 &lt;
        /// 2; a descending first field would reject it. Rows equal in every field return false.
        /// </summary>
        private bool orderedOK(ValueEntry first, ValueEntry second)
        {
            AtomicSequence[] values0 = first.getValues();
            AtomicSequence[] values1 = second.getValues();
            // Both rows come from the same constraint, so a difference in width is treated as an
            // internal error.
            if (values0.Length != values1.Length)
            {
                throw new AssertionError();
            }
            for (int i = 0; i < values0.Length; i++)
            {
                int v = SimpleTypeComparison.getInstance().compareSequences(values0[i], values1[i]);
                if (v != 0)
                {
                    if (!identityConstraint.getFields()[i].isAscending())
                    {
                        return (v > 0);
                    }

                    return (v < 0);
                }
            }
            return false;
        }

        /**
         * Report a validation error to the invalidity handler of the validation context
         *
         * @param err     the validation failure
         * @param locator the location of the error
         */

        protected internal void reportValidationError(ValidationFailure err, Location locator)
        {
            // Falls back to the pipeline's error reporter when the validation context has no
            // invalidity handler.
            PipelineConfiguration pipe = getPipelineConfiguration();
            ValidationContext context = constraintChecker.getValidationContext();
            InvalidityHandler handler = context.getInvalidityHandler();
            if (handler == null)
            {
                handler = new InvalidityHandlerWrappingErrorReporter(pipe.getErrorReporter());
            }
            err.setHasBeenReported(true);
            err.setSourceLocator(locator);
            handler.reportInvalidity(err);
            // Only the first failure sets the context's error code, and later failures built in
            // checkRow and addFieldValue reuse it.
            if (context.getErrorCount() == 0)
            {
                context.setErrorCode(err.getErrorCode());
            }
            // When incrementErrorCount returns true, the failure is turned into an exception and
            // thrown to the caller.
            if (context.incrementErrorCount(err))
            {
                throw err.makeException();
            }
        }

        /// <summary>
        /// Hash key for one row. Equality compares each column with equalOrIdentical and treats
        /// null as equal only to null. String values are compacted on construction.
        /// </summary>
        internal abstract class ValueEntry
        {

            protected internal abstract AtomicSequence[] getValues();

            /**
             * Create an instance of ValueEntry from an array of values
             *
             * @param values a row of key values
             * @return a ValueEntry with these values
             */

            protected internal static ValueEntry makeValueEntry(AtomicSequence[] values)
            {
                // Rows of one to four columns use fixed-field classes; any other width, zero
                // included, uses the array-backed MultiValueEntry.
                switch (values.Length)
                {
                    case 1:
                        return new ValueEntry1(values[0]);
                    case 2:
                        return new ValueEntry2(values[0], values[1]);
                    case 3:
                        return new ValueEntry3(values[0], values[1], values[2]);
                    case 4:
                        return new ValueEntry4(values[0], values[1], values[2], values[3]);
                    default:
                        return new MultiValueEntry(values);
                }
            }

            internal bool equalValues(AtomicSequence val0,
                                             AtomicSequence val1)
            {
                if (val0 == null)
                {
                    return val1 == null;
                }
                else if (val1 == null)
                {
                    return false;
                }
                else
                {
                    return SimpleTypeComparison.getInstance().equalOrIdentical(val0, val1);
                }
            }

            internal string displayValue(AtomicSequence val)
            {
                if (val == null)
                {
                    return "()";
                }

                return val.ToString();
            }

            /// <summary>
            /// A string is replaced by a CompactStringValue when tryToMake returns one; otherwise
            /// the value is kept as given.
            /// </summary>
            protected internal AtomicSequence compact(AtomicSequence value)
            {
                if (value is StringValue)
                {
                    CompactStringValue csv =
                        CompactStringValue.tryToMake(value.getUnicodeStringValue());
                    if (csv != null)
                    {
                        return csv;
                    }
                }
                return value;
            }

            protected internal int hash(AtomicSequence value)
            {
                // Missing values hash to 0, which is consistent with equalValues treating two
                // nulls as equal.
                return value == null ? 0 : SimpleTypeComparison.getInstance().hash(value);
            }
        }

        private class MultiValueEntry : ValueEntry
        {
            internal AtomicSequence[] values;

            /// <summary>
            /// Compacts the given array in place, so the caller's row array itself is changed and
            /// is then shared with this entry.
            /// </summary>
            internal MultiValueEntry(AtomicSequence[] values)
            {
                this.values = values;
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = compact(values[i]);
                }
            }

            protected internal override AtomicSequence[] getValues()
            {
                return values;
            }

            public override bool Equals(object obj)
            {
                // Equal only to another MultiValueEntry of the same width whose values match
                // column by column.
                if (obj is MultiValueEntry && ((MultiValueEntry)obj).values.Length == values.Length)
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        if (!equalValues(values[i], ((MultiValueEntry)obj).values[i]))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                return false;
            }

            public override int GetHashCode()
            {
                // Plain XOR ignores column order, so rows whose values are permutations of each
                // other share a hash; Equals still tells them apart.
                int h = unchecked((int)0xa0e20806);
                foreach (AtomicSequence value in values)
                {
                    h ^= hash(value);
                }

                return h;
            }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder(100);
                sb.append('(');
                for (int i = 0; i < values.Length; i++)
                {
                    if (i != 0)
                    {
                        sb.append(", ");
                    }

                    // Missing values print as (): a five-field row with an empty third field
                    // prints as (a, b, (), d, e).
                    sb.append(displayValue(values[i]));
                }

                sb.append(')');
                return sb.ToString();
            }
        }

        private class ValueEntry1 : ValueEntry
        {
            internal AtomicSequence value;

            internal ValueEntry1(AtomicSequence value)
            {
                this.value = compact(value);
            }

            protected internal override AtomicSequence[] getValues()
            {
                // A new array is built on every call, so callers such as orderedOK cannot alter
                // the stored value through it.
                return new AtomicSequence[] { value };
            }

            public override bool Equals(object obj)
            {
                // Entries of different classes, and therefore of different widths, are never
                // equal.
                if (obj is ValueEntry1 && equalValues(value, ((ValueEntry1)obj).value))
                {
                    return true;
                }

                return false;
            }

            public override int GetHashCode()
            {
                return unchecked((int)0xa0e20806) ^ hash(value);
            }

            public override string ToString()
            {
                return displayValue(value);
            }
        }

        private class ValueEntry2 : ValueEntry
        {
            internal AtomicSequence value0;
            internal AtomicSequence value1;

            internal ValueEntry2(AtomicSequence value0, AtomicSequence value1)
            {
                this.value0 = compact(value0);
                this.value1 = compact(value1);
            }

            protected internal override AtomicSequence[] getValues()
            {
                return new AtomicSequence[] { value0, value1 };
            }

            public override bool Equals(object obj)
            {
                if (obj is ValueEntry2 &&
                    equalValues(value0, ((ValueEntry2)obj).value0) &&
                    equalValues(value1, ((ValueEntry2)obj).value1))
                {
                    return true;
                }

                return false;
            }

            public override int GetHashCode()
            {
                // Position multipliers generally make (a, b) and (b, a) hash differently, unlike
                // the XOR in MultiValueEntry.
                return unchecked((int)0xa0e20806) ^ hash(value0) ^ (hash(value1) * 31);
            }

            public override string ToString()
            {
                return "(" + displayValue(value0) + ", " + displayValue(value1) + ")";
            }
        }

        private class ValueEntry3 : ValueEntry
        {
            internal AtomicSequence value0;
            internal AtomicSequence value1;
            internal AtomicSequence value2;

            internal ValueEntry3(AtomicSequence value0, AtomicSequence value1, AtomicSequence value2)
            {
                this.value0 = compact(value0);
                this.value1 = compact(value1);
                this.value2 = compact(value2);
            }

            protected internal override AtomicSequence[] getValues()
            {
                return new AtomicSequence[] { value0, value1, value2 };
            }

            public override bool Equals(object obj)
            {
                if (obj is ValueEntry3 &&
                    equalValues(value0, ((ValueEntry3)obj).value0) &&
                    equalValues(value1, ((ValueEntry3)obj).value1) &&
                    equalValues(value2, ((ValueEntry3)obj).value2))
                {
                    return true;
                }

                return false;
            }

            public override int GetHashCode()
            {
                // Multipliers 31 and 63 weight the second and third columns, so each column
                // position contributes differently.
                return unchecked((int)0xa0e20806) ^ hash(value0) ^ (hash(value1) * 31) ^ (hash(value2) * 63);
            }

            public override string ToString()
            {
                return "(" + displayValue(value0) + ", " + displayValue(value1) + ", " + displayValue(value2) + ")";
            }
        }

        private class ValueEntry4 : ValueEntry
        {
            internal AtomicSequence value0;
            internal AtomicSequence value1;
            internal AtomicSequence value2;
            internal AtomicSequence value3;

            internal ValueEntry4(AtomicSequence value0, AtomicSequence value1, AtomicSequence value2, AtomicSequence value3)
            {
                this.value0 = compact(value0);
                this.value1 = compact(value1);
                this.value2 = compact(value2);
                this.value3 = compact(value3);
            }

            protected internal override AtomicSequence[] getValues()
            {
                return new AtomicSequence[] { value0, value1, value2, value3 };
            }

            public override bool Equals(object obj)
            {
                if (obj is ValueEntry4 &&
                    equalValues(value0, ((ValueEntry4)obj).value0) &&
                    equalValues(value1, ((ValueEntry4)obj).value1) &&
                    equalValues(value2, ((ValueEntry4)obj).value2) &&
                    equalValues(value3, ((ValueEntry4)obj).value3))
                {
                    return true;
                }

                return false;
            }

            public override int GetHashCode()
            {
                // Multiplication binds tighter than XOR, so each of the four columns contributes
                // its own weighted hash.
                return unchecked((int)0xa0e20806) ^ hash(value0) ^ (hash(value1) * 31) ^ (hash(value2) * 63 ^ hash(value3) * 127);
            }

            public override string ToString()
            {
                return "(" + displayValue(value0) + ", " + displayValue(value1) + ", " + displayValue(value2) + ", " + displayValue(value3) + ")";
            }
        }
    }
}
