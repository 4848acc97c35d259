namespace Saxon.Hej.expr
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Used while copying an expression tree: maps each variable binding in the original to the
    /// binding that replaces it in the copy, so that references in the copy point to the copy's
    /// bindings. Bindings are matched by identity.
    /// </summary>
    public class RebindingMap
    {
        private readonly Dictionary<Binding, Binding> map = new Dictionary<Binding, Binding>(ReferenceEqualityComparer.Instance);

        public void put(Binding oldBinding, Binding newBinding)
        {
            map[oldBinding] = newBinding;
        }

        /// <summary>The binding that replaces the given one, or null if it is not rebound.</summary>
        public Binding get(Binding oldBinding)
        {
            return map.TryGetValue(oldBinding, out Binding b) ? b : null;
        }
    }
}
