namespace Saxon.Hej.value
{
    using Saxon.Hej.om;

    /// <summary>An item wrapping an object of the host platform.</summary>
    public interface AnyExternalObject : Item
    {
        /// <summary>The wrapped object.</summary>
        object getWrappedObject();
    }
}
