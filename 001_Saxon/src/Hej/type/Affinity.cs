namespace Saxon.Hej.type
{
    /// <summary>How the instances of two types relate: the same set, one containing the other, overlapping, or disjoint.</summary>
    public enum Affinity
    {
        SAME_TYPE, SUBSUMES, SUBSUMED_BY, OVERLAPS, DISJOINT
    }
}
