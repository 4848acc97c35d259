using System.Collections.Generic;
using Saxon.Hej.functions;
using Saxon.Hej.query;
using Saxon.Hej.str;
using Saxon.Hej.expr;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    public class FunctionAnnotations : SystemFunction
    {
        /**
    * Endpoint for the {@code saxon:function-annotations} extension function which returns the annotations
    * associated with a given function item
    *
    * @param context the evaluation context
    * @return a sequence of maps, one per annotation, each holding the annotation's name and parameters
    * @throws XPathException
    */
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // The first argument must hold a function item; an empty argument gives a null head
            // and the call fails here.
            AnnotationList annotations = ((FunctionItem)arguments[0].head()).getAnnotations();
            var result = new List<Item>();
            foreach (Annotation pair in annotations)
            {
                // Each annotation becomes a two-entry map whose keys follow NAME_PARAMS_PAIR and
                // whose values sit in the same order: the QName, then the parameters.
                result.Add(new ShapedMap(NAME_PARAMS_PAIR, new GroundedValue[] {
						new QNameValue(pair.getAnnotationQName(), BuiltInAtomicType.QNAME),
						new AtomicArray(pair.getAnnotationParameters()) }));
            }

            // A function with no annotations yields an empty sequence.
            return SequenceExtent.makeSequenceExtent(result);
        }
        /// <summary>
        /// Describes each returned map: exactly "name" (one QName) and "params" (any atomic
        /// values), with no extra fields allowed.
        /// </summary>
        public static readonly RecordType RETURN_TYPE = RecordType.nonExtensible(new RecordType.Field("name", SequenceType.SINGLE_QNAME, false),
            new RecordType.Field("params", SequenceType.ATOMIC_SEQUENCE, false));
        private static Saxon.Hej.ma.map.Shape NAME_PARAMS_PAIR = new Saxon.Hej.ma.map.Shape(new Twine8("name"), new Twine8("params"));




    }
}
