/*
 * Maps string keys to factories that build streaming adjuncts. The static constructor fills one
 * shared dictionary with lambdas, each creating a particular StreamingAdjunct subclass.
 * getStreamingAdjunct then looks up a key and calls the lambda it finds. Because only factories
 * are stored, each successful call returns a newly constructed adjunct rather than a shared one. A
 * null or unregistered key yields null, and any exception raised during lookup or construction is
 * rethrown as an AssertionError.
 */
using System;
using System.Collections.Generic;
using Saxon.Ejava.lang;
using Saxon.Ejava.util.function;
using Saxon.Eej.ee.stream.adjunct;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.stream
{
    /// <summary>
    /// Offers only static members; the map is shared by every caller in the process.
    /// </summary>
    public class StreamerMap
    {
        /// <summary>
        /// Holds factories, not adjunct instances, so no adjunct object is ever reused between
        /// lookups. In the shown code it is written only by the static constructor and only read
        /// after that.
        /// </summary>
        private static readonly IDictionary<string, Supplier<StreamingAdjunct>> map;

        /// <summary>
        /// C# runs this once, before the first access to getStreamingAdjunct, so lookups always see
        /// the fully populated map.
        /// </summary>
        static StreamerMap()
        {
            // Every entry below is added to the map returned here.
            map = StreamingAdjunct.emptyAdjunctMap();
            // The lambda delays construction until lookup, so an AccumulatorAfterStreamer is
            // created only when "AccumulatorAfter" is requested.
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "AccumulatorAfter", () => { return new AccumulatorAfterStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "BooleanFn", () => { return new BooleanFnStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "CodepointsToString", () => { return new CodepointsToStringStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "Count", () => { return new CountStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "CurrentGroup", () => { return new CurrentGroupStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "CurrentMergeGroup", () => { return new CurrentMergeGroupStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "DeepEqual", () => { return new DeepEqualStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "DistinctValues", () => { return new DistinctValuesStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "Empty", () => { return new EmptyStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "Exists", () => { return new ExistsStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "FilterFn", () => { return new FilterFnStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "Fold", () => { return new FoldStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "IndexOf", () => { return new IndexOfStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "InsertBefore", () => { return new InsertBeforeStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "Last", () => { return new LastStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "MapEntry", () => { return new MapEntryStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "Minimax", () => { return new MinimaxStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "NewMap", () => { return new NewMapStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "NotFn", () => { return new NotFnStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "Outermost", () => { return new OutermostStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "Remove", () => { return new RemoveStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "Reverse", () => { return new ReverseStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "Root", () => { return new RootStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "SnapshotFn", () => { return new SnapshotFnStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "StringFn", () => { return new StringFnStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "Subsequence", () => { return new SubsequenceStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "Trace", () => { return new TraceStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "TreatFn", () => { return new TreatFnStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "XmlToJsonFn", () => { return new XmlToJsonFnStreamer(); });
            // These four keys include the "saxon:" prefix as part of the string, so a caller must
            // pass the prefixed form, such as "saxon:ItemsUntil".
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "saxon:ItemsUntil", () => { return new ItemsUntilStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "saxon:ItemsBefore", () => { return new ItemsBeforeStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "saxon:ItemsFrom", () => { return new ItemsFromStreamer(); });
            MapUtils.Put<string, Supplier<StreamingAdjunct>>(map, "saxon:ItemsAfter", () => { return new ItemsAfterStreamer(); });
        }

        public static StreamingAdjunct getStreamingAdjunct(string f) {
            // A null key returns null at once, without consulting the map.
            if (f == null)
            {
                return null;
            }
            try {
                Supplier<StreamingAdjunct> c = MapUtils.Get<string, Supplier<StreamingAdjunct>>(map, f);
                // A missing key leaves c null, so the result is null. Otherwise the supplier is
                // invoked; for example, "Count" produces a new CountStreamer.
                return c == null ? null : c();
            }
            catch (Exception e) {
                // Any failure in lookup or in an adjunct constructor surfaces as an AssertionError
                // that wraps the original exception.
                throw new AssertionError(e);
            }
        }
    }
}
