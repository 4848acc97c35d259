using System.Collections.Generic;

namespace Saxon.Hej.om
{
    /// <summary>
    /// A set of namespace bindings, as notified to a receiver for one element.
    /// </summary>
    public interface NamespaceBindingSet : IEnumerable<NamespaceBinding>
    {
    }
}
