/*
 * Base for map items that wrap another map and forward each overridden query and update to it.
 * Updates such as put and remove return the wrapped map's result, so the new map is not a wrapper.
 * Type information also comes from the wrapped map, so a wrapper conforms to exactly the types its
 * base conforms to.
 */
using System.Collections.Generic;
using Saxon.Hej.ma.map;
using KeyValuePair = Saxon.Hej.ma.map.KeyValuePair;
using Saxon.Hej.om;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.xsltextn.pedigree
{
    public abstract class DelegatingMapItem : MapItem
    {
        private readonly MapItem _base;

        public DelegatingMapItem(MapItem @base) => _base = @base;

        public override GroundedValue get(AtomicValue key) => _base.get(key);

        public override int size() => _base.size();

        public override bool isEmpty() => _base.isEmpty();

        public override AtomicIterator keys() => _base.keys();

        public override IEnumerable<KeyValuePair> keyValuePairs() => _base.keyValuePairs();

        public override MapItem put(AtomicValue key, GroundedValue value)
        {
            return _base.put(key, value);
        }

        public override MapItem remove(AtomicValue key) => _base.remove(key);

        public override bool conforms(PlainType keyType, SequenceType valueType)
        {
            return _base.conforms(keyType, valueType);
        }

        /// <summary>
        /// The wrapped map's item type is cast to MapType, so this relies on the base reporting a
        /// map type.
        /// </summary>
        public override MapType getItemType(TypeHierarchy th)
        {
            return (MapType)_base.getItemType(th);
        }

        /**
         * Return the base map item, to which all the functionality has been delegated.
         *
         * @return the base map item
         */

        public MapItem getBaseItem() => _base;

        /**
         * Display the map.
         *
         * @return a String representation of the map.
         */

        public override string ToString() => _base.ToString();
    }
}
