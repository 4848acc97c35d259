namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>A sequence of function libraries searched in order: the first that knows a function supplies it.</summary>
    public class FunctionLibraryList : FunctionLibrary
    {
        /// <summary>
        /// Order is significant: when several libraries can supply the same name and arity, the
        /// earliest one wins.
        /// </summary>
        private readonly List<FunctionLibrary> libraryList = new List<FunctionLibrary>();

        /// <summary>Adds a library at the end of the list, returning its position.</summary>
        public int addFunctionLibrary(FunctionLibrary lib)
        {
            libraryList.Add(lib);
            // The index is the library's place in the search order. It stays valid because
            // libraries are only ever appended.
            return libraryList.Count - 1;
        }

        /// <summary>
        /// This is the live list, so a caller that changes it changes the search order.
        /// </summary>
        public IList<FunctionLibrary> getLibraryList() => libraryList;

        public Expression bind(SymbolicName.F functionName, Expression[] staticArgs, IDictionary<StructuredQName, int> keywords, StaticContext env, IList<string> reasons)
        {
            foreach (FunctionLibrary lib in libraryList)
            {
                // A library that cannot bind the name returns null and the next one is tried.
                // Libraries may add explanations to reasons along the way.
                Expression call = lib.bind(functionName, staticArgs, keywords, env, reasons);
                if (call != null)
                {
                    return call;
                }
            }
            return null;
        }

        public FunctionItem getFunctionItem(SymbolicName.F functionName, StaticContext staticContext)
        {
            foreach (FunctionLibrary lib in libraryList)
            {
                FunctionItem f = lib.getFunctionItem(functionName, staticContext);
                if (f != null)
                {
                    return f;
                }
            }
            return null;
        }

        public bool isAvailable(SymbolicName.F functionName, type.Schema schema, int languageLevel) =>
            libraryList.Exists(lib => lib.isAvailable(functionName, schema, languageLevel));

        /// <summary>A new list holding a copy of each library.</summary>
        public FunctionLibrary copy()
        {
            FunctionLibraryList list = new FunctionLibraryList();
            foreach (FunctionLibrary lib in libraryList)
            {
                // The copies are added in the same order, so the new list resolves names the same
                // way.
                list.addFunctionLibrary(lib.copy());
            }
            return list;
        }
    }
}
