namespace Saxon.Hej.functions
{
    /// <summary>fn:element-with-id: as fn:id, but an element whose own typed content is the ID gives its parent.</summary>
    public class ElementWithId : Id
    {
        protected override bool selectParent() => true;
    }
}
