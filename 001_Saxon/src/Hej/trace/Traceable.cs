namespace Saxon.Hej.trace
{
    using Saxon.Hej.s9api;

    /// <summary>A construct whose evaluation a trace listener can be told about: an expression or a component.</summary>
    public interface Traceable
    {
        Location getLocation();
    }
}
