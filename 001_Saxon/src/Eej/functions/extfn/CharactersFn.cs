using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    /// <summary>
    /// Saxon extension function ext:characters providing an interface to SystemFunction.iterateCharacters().
    /// </summary>
    public class CharactersFn : SystemFunction
    {

        /// <summary>
        /// Call the function
        /// </summary>
        /// <param name="context">the evaluation context</param>
        /// <param name="arguments">arguments to the call</param>
        /// <returns>the argument as a sequence of characters</returns>
        public override Sequence call(XPathContext context, Sequence[] arguments) {
            StringValue s = (StringValue)arguments[0].head();
            // An empty argument yields an empty sequence rather than an empty string.
            if (s == null) {
                    return EmptySequence.INSTANCE;
            } else {
                // Characters are produced lazily, one string per code point; a surrogate pair
                // becomes one item.
                return new LazySequence(new ItemMappingIterator(s.iterateCharacters(), ItemMapper.of(
                        (cp) => {
                            return new StringValue(new UnicodeChar((int)((IntegerValue)cp).longValue()));
                        }
                    )));
            }
        }
    }

}
