namespace Saxon.Callbacks
{
    /// <summary>
    /// An interface to be implemented by a <c>ResourceResolver</c> that implements the
    /// <c>XmlResolver.FeatureEnumerator</c>
    /// interface allowing the <c>setFeature/getFeature</c> methods to be called.
    /// </summary>
    /// <remarks>
    /// If not implemented, the <c>resolve</c> method of the underlying <c>ResourceResolver</c>
    /// object will be called without prior
    /// invocation of <code>setFeature</code>. This interface may be implemented by classes
    /// such as XmlUrlResolver where the resolver itself has configurable features.
    /// <p/>
    /// This is an interface rather than an abstract class so that it can be implemented
    /// by existing classes that are subclasses of a system-defined base class.
    /// </remarks>
    public interface ConfigurableResourceResolver
    {

        /// <summary>
        /// The setFeature calls are made before resolve is called.
        /// </summary>
        object getFeature(XmlResolver.Features.ResolverFeature feature);

        void setFeature(XmlResolver.Features.ResolverFeature feature, object value);

    }
}
