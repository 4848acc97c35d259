using System.Collections.Generic;

namespace Saxon.Impl.Helpers;

public class SetUtils
{
    /// <summary>Adds every item to the set, as Set.addAll does: true if the set changed.</summary>
    public static bool AddAll<T>(ISet<T> set, IEnumerable<T> extra) {
        bool changed = false;
        foreach (var item in extra) {
            changed |= set.Add(item);
        }
        return changed;
    }
}
