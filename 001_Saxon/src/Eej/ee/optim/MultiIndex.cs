/*
 * Answers lookups against a fixed grounded sequence by building and caching, for each target
 * atomic type, a map from comparison keys to the positions of the items that produced them.
 * findItems picks a target type for each sought value. Under general-comparison rules that is the
 * value's own primitive type, or xs:double for a number; otherwise it is xs:string. It reuses an
 * index from indexList or builds one through buildIndex, which evaluates the use expression with
 * each item as focus and converts untypedAtomic keys to the target type. Positions matched by all
 * sought values are unioned and returned as an empty iterator, a singleton iterator or a
 * SelectedItemsIterator.
 */
using System.Collections.Generic;
using Saxon.Ejava.io;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Impl.Helpers;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;

namespace Saxon.Eej.ee.optim
{
	/// <summary>
	/// A multi-index for lookups against a sequence supplied as the first operand of the id, key, or idref
	/// functions, in the case where items may be supplied using possibly various different atomic types
	/// </summary>
	public class MultiIndex
	{

		/// <summary>
		/// The sequence being indexed; positions stored in every index are zero-based offsets into
		/// it, read back through SequenceTool.itemAt.
		/// </summary>
		private readonly GroundedValue indexedValue;
		/// <summary>
		/// Indexes built so far, at most one per target type, kept across calls so a later lookup
		/// with the same target type skips re-evaluating the use expression.
		/// </summary>
		private readonly IList<ValueIndex> indexList = new List<ValueIndex>(4);

		/// <summary>
		/// Create a multi-index over a given sequence
		/// </summary>
		/// <param name="indexedValue">the sequence to be indexed</param>
		public MultiIndex(GroundedValue indexedValue)
		{
			this.indexedValue = indexedValue;
		}

		/// <summary>
		/// An item whose use expression yields several keys is listed under each of them, and
		/// positions are added in ascending order because the outer counter only grows.
		/// </summary>
		private ValueIndex buildIndex(Expression use, BuiltInAtomicType untypedType, PrimitiveTypeTester tester, XPathContext context,
									  StringCollator collator, int specVersion)
		{
			Dictionary<AtomicMatchKey, MonotonicIntSet> index = new Dictionary<AtomicMatchKey, MonotonicIntSet>(100);
			var valueIndex = new ValueIndex(untypedType, index);
			IntHashSet types = new IntHashSet(4);
			// A new context lets focus tracking over indexedValue run without moving the caller's
			// focus.
			XPathContext c2 = context.newContext();
			FocusIterator it = c2.trackFocus(indexedValue.iterate());
			ConversionRules rules = context.getConfiguration().getConversionRules();
			StringConverter converter = untypedType.getStringConverter(rules);
		 
			int implicitTimezone = context.getImplicitTimezone();

			int position = 0;
			while (it.next() != null)
			{
				SequenceIterator keyValues = use.iterate(c2);
				AtomicValue k;
				while ((k = (AtomicValue)keyValues.next()) != null)
				{
					AtomicValue key = k;
					// Only untypedAtomic keys are converted: with target xs:double the untyped
					// string "12" is indexed as the double 12, and text that cannot be cast raises
					// FORG0001.
					if (k.isUntypedAtomic())
					{
						ConversionResult result = converter.convert(k);
						if (result is ValidationFailure)
						{
							throw new XPathException("Failure converting untypedAtomic value to " +
													 untypedType.getDisplayName() + " during comparison operation. " +
													 ((ValidationFailure)result).getMessage(), "FORG0001")
								.withXPathContext(context);
						}
						key = (AtomicValue)result;
					}

					// types.add returns true only on first insertion, so the tester runs once per
					// distinct primitive type and throws if that type cannot be compared with the
					// sought value.
					if (types.add(key.getPrimitiveType().getFingerprint()))
					{
						tester(k.getPrimitiveType());
					}

					// Keys are normalised with the collator, implicit timezone and spec version,
					// so values equal under those settings share one entry.
					AtomicMatchKey mapKey = key.getXPathMatchKey(collator, implicitTimezone, specVersion);

					MonotonicIntSet posList = MapUtils.Get(index, mapKey);
					if (posList == null)
					{
						posList = new MonotonicIntSet();
						MapUtils.Put(index, mapKey, posList);
					}

					posList.add(position);
				}

				// Counts outer items, not keys, so stored positions stay aligned with itemAt.
				position++;
			}
			// findItems later uses these types to check new sought types and to convert
			// untypedAtomic sought values.
			valueIndex.typesPresent = new IntArraySet(types);
			return valueIndex;
		}

		/// <summary>
		/// Searches newest first and matches on target type alone; returns null when no index for
		/// that type exists yet.
		/// </summary>
		private ValueIndex findIndex(BuiltInAtomicType soughtType)
		{
			for (int i = indexList.Count - 1; i >= 0; i--)
			{
				ValueIndex v = indexList[i];
				if (v.untypedType.Equals(soughtType))
				{
					return v;
				}
			}

			return null;
		}

		/// <summary>
		/// convertUntypedToOther selects general-comparison rules, where untypedAtomic is cast to
		/// the other side's type, instead of value-comparison rules, where it counts as xs:string.
		/// An empty values sequence or no matches gives an empty iterator.
		/// </summary>
		public SequenceIterator findItems(Expression use, SequenceIterator values,
										  bool convertUntypedToOther, StringCollator collator,
										  XPathContext context, int specVersion)
		{
			IntSet result = null;
			ConversionRules rules = context.getConfiguration().getConversionRules();
			int implicitTimezone = context.getImplicitTimezone();

			AtomicValue v;
			while ((v = (AtomicValue)values.next()) != null)
			{
				BuiltInAtomicType targetType;
				if (convertUntypedToOther)
				{
					// For an xs:date sought value the target is xs:date, so untypedAtomic keys get
					// cast to xs:date; any numeric value, such as an xs:integer, maps to xs:double
					// instead.
					targetType = v.getPrimitiveType();
					if (v is NumericValue)
					{
						// untypedAtomic compares with any number as xs:double
						targetType = BuiltInAtomicType.DOUBLE;
					}
				}
				else
				{
					targetType = BuiltInAtomicType.STRING;
				}

				BuiltInAtomicType soughtType = v.getPrimitiveType();

				// On a miss, the tester built below checks every key type seen against this
				// value's type while the index is built, and the new index is then cached.
				ValueIndex index = findIndex(targetType);
				if (index == null)
				{
					PrimitiveTypeTester tester;
					if (convertUntypedToOther)
					{
						// Under general comparison an untypedAtomic operand on either side is
						// exempt because it is converted; other incomparable pairs raise XPTY0004.
						tester = type => {
							if (type == BuiltInAtomicType.UNTYPED_ATOMIC || soughtType == BuiltInAtomicType.UNTYPED_ATOMIC)
							{
								// no check required
							}
							else if (!Type.isGuaranteedComparable(type, soughtType, false))
							{
								throw new XPathException("General comparison: cannot compare " + type + " to " + soughtType, "XPTY0004")
									.asTypeError();
							}
						};
					}
					else
					{
						// Under value comparison an untypedAtomic operand on either side is
						// treated as xs:string before checking comparability.
						tester = type => {
							BuiltInAtomicType testType = type;
							if (testType == BuiltInAtomicType.UNTYPED_ATOMIC)
							{
								testType = BuiltInAtomicType.STRING;
							}
							BuiltInAtomicType queryType = soughtType;
							if (queryType == BuiltInAtomicType.UNTYPED_ATOMIC)
							{
								queryType = BuiltInAtomicType.STRING;
							}
							if (!Type.isGuaranteedComparable(testType, queryType, false))
							{
								throw new XPathException("Value comparison: cannot compare " + type + " to " + soughtType, "XPTY0004").asTypeError();
							}
						};
					}
					index = buildIndex(use, targetType, tester, context, collator, specVersion);
					indexList.Add(index);
				}
				else if (soughtType != BuiltInAtomicType.UNTYPED_ATOMIC && !index.typesChecked.contains(soughtType.getFingerprint()))
				{
					// On a hit, a sought type not yet checked is tested against every key type
					// present, then recorded in typesChecked so repeated lookups skip this loop.
					IntIterator t = index.typesPresent.iterator();
					while (t.hasNext())
					{
						BuiltInAtomicType testType = (BuiltInAtomicType)BuiltInType.getSchemaType(t.next());
						if (!Type.isGuaranteedComparable(soughtType, testType, false))
						{
							throw new XPathException("Cannot compare " + testType + " to " + soughtType, "XPTY0004")
								.asTypeError();
						}
					}

					index.typesChecked.add(soughtType.getFingerprint());
				}


				// For an untypedAtomic sought value the index was built with untypedAtomic as
				// target, so the value is converted to each type present in the index (to xs:double
				// for a number) and every converted key is looked up in turn.
				if (targetType.Equals(BuiltInAtomicType.UNTYPED_ATOMIC))
				{
					IntIterator t = index.typesPresent.iterator();
					while (t.hasNext())
					{
						BuiltInAtomicType testType = (BuiltInAtomicType)BuiltInType.getSchemaType(t.next());
						// Numeric types present are tried as xs:double, so an untypedAtomic "5" is
						// looked up as the double 5 whatever numeric type the index holds.
						AtomicValue converted = Converter.convert(v, NumericType.isNumericType(testType) ? BuiltInAtomicType.DOUBLE : testType, rules);
						IntSet hits = MapUtils.Get(index.index, converted.getXPathMatchKey(collator, implicitTimezone, specVersion));
						if (hits != null)
						{
							if (result == null)
							{
								// The first hit set is copied so that the result is not the set
								// stored in the index itself.
								result = hits.copy();
							}
							else
							{
								result = result.union(hits);
							}
						}
					}
				}
				else
				{
					IntSet hits = MapUtils.Get(index.index, v.getXPathMatchKey(collator, implicitTimezone, specVersion));
					if (hits != null)
					{
						if (result == null)
						{
							result = hits.copy();
						}
						else
						{
							result = result.union(hits);
						}
					}
				}
			}

			// A null result means no sought value matched any key.
			if (result == null)
			{
				return EmptyIterator.INSTANCE;
			}

			int size = result.size();
			if (size == 0)
			{
				return EmptyIterator.INSTANCE;
			}

			// A single position is served through the item's own iterator instead of an iterator
			// over the set.
			if (size == 1)
			{
				IntIterator iter = result.iterator();
				if (iter.hasNext())
				{
					return singletonIterator(iter.next());
				}
			}

			// Items come back in the order in which the position set iterates.
			return new SelectedItemsIterator(indexedValue, result);
		}

		private SequenceIterator singletonIterator(int pos)
		{
			return (SingletonIterator)SequenceTool.itemAt(indexedValue, pos).iterate();
		}

		/// <summary>
		/// A ValueIndex is an index over a given sequence for the values of one particular atomic type.
		/// </summary>
		private class ValueIndex
		{
			/// <summary>
			/// The target type this index was built for; untypedAtomic keys were converted to it,
			/// and findIndex uses it as the cache key.
			/// </summary>
			public BuiltInAtomicType untypedType;
			public IntSet typesPresent;
			/// <summary>
			/// Sought types already verified against typesPresent, so the check runs once per type
			/// on a cached index.
			/// </summary>
			public IntSet typesChecked;
			public Dictionary<AtomicMatchKey, MonotonicIntSet> index;

			public ValueIndex(BuiltInAtomicType untypedType, Dictionary<AtomicMatchKey, MonotonicIntSet> index)
			{
				this.untypedType = untypedType;
				typesPresent = new IntArraySet();
				typesChecked = new IntArraySet();
				this.index = index;
			}
		}

		private delegate void PrimitiveTypeTester(BuiltInAtomicType type);

		/// <summary>
		/// A <code>SelectedItemsIterator</code> is an iterator over a value from which we select items by
		/// means of an integer set.
		/// </summary>

		public class SelectedItemsIterator : SequenceIterator, Closeable, LastPositionFinder, LookaheadIterator
		{
			/// <summary>
			/// The selection is kept beside its iterator so that getLength can report the full size
			/// however many items have been read.
			/// </summary>
			internal IntSet selection;
			internal IntIterator iter;
			internal int current;
			internal GroundedValue indexedValue;

			public SelectedItemsIterator(GroundedValue indexedValue, IntSet selection)
			{
				this.indexedValue = indexedValue;
				this.selection = selection;
				iter = selection.iterator();
			}

			public virtual bool supportsHasNext()
			{
				return true;
			}

			public virtual bool hasNext()
			{
				return iter.hasNext();
			}

			public virtual Item next()
			{
				if (iter.hasNext())
				{
					// Records the position of the item just returned.
					current = iter.next();
					return SequenceTool.itemAt(indexedValue, current);
				}

				return null;
			}

			public virtual bool supportsGetLength()
			{
				return true;
			}

			public virtual int getLength()
			{
				// Reports the whole selection size regardless of how many items next has already
				// returned.
				return selection.size();
			}

			/// <summary>
			/// Holds no resources, so closing does nothing.
			/// </summary>
			public virtual void close()
			{

			}
		}
	}
}
