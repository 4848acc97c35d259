namespace Saxon.Hej.ma.json
{
    using System.Collections.Generic;
    using Saxon.Hej.ma.arrays;
    using Saxon.Hej.ma.map;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>Builds the XDM value of JSON text, as parse-json returns it: objects as maps, arrays as arrays, numbers as xs:double, null as the empty sequence.</summary>
    public class JsonHandlerMap : JsonHandler
    {
        /// <summary>
        /// A frame holds members for an open array or map for an open object, and exactly one of
        /// the two is set. For an object, key is the key waiting for its value.
        /// </summary>
        private sealed class Frame
        {
            public List<GroundedValue> members;
            public MapItem map;
            public StringValue key;
        }

        private readonly Stack<Frame> stack = new Stack<Frame>();
        private GroundedValue result = EmptySequence.INSTANCE;

        private void value(GroundedValue v)
        {
            // A value with no open container is the whole document.
            if (stack.Count == 0)
            {
                result = v;
                return;
            }
            Frame f = stack.Peek();
            if (f.members != null)
            {
                f.members.Add(v);
            }
            else
            {
                // The frame keeps whatever map put returns; the key was set by the setKey just
                // before this value.
                f.map = f.map.put(f.key, v);
            }
        }

        public void startArray() => stack.Push(new Frame { members = new List<GroundedValue>() });

        public void endArray() => value(new SimpleArrayItem(stack.Pop().members));

        public void startMap() => stack.Push(new Frame { map = new EmptyMap(31) });

        public void endMap() => value(stack.Pop().map);

        public void setKey(string key, bool escaped) => stack.Peek().key = new StringValue(key);

        public void writeString(string s, bool escaped) => value(StringValue.makeStringValue(s));

        /// <summary>
        /// The lexical form is dropped, so 1 and 1.0 both become the same xs:double.
        /// </summary>
        public void writeNumeric(string lexical, double d) => value(new DoubleValue(d));

        public void writeBoolean(bool b) => value(BooleanValue.get(b));

        /// <summary>
        /// As a member, null still takes a slot: [null, 1] has two members, the first of them
        /// empty.
        /// </summary>
        public void writeNull() => value(EmptySequence.INSTANCE);

        /// <summary>
        /// A top-level null leaves result empty, so there is no item to return.
        /// </summary>
        public Item getResult() => result.head();
    }
}
