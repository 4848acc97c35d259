namespace Saxon.Hej.query
{
    using System.Collections.Generic;
    using Saxon.Hej.expr.instruct;

    /// <summary>
    /// A library module compiled on its own (a licensed feature, see StaticQueryContext.compileLibrary), which
    /// importing modules are linked to rather than compiling it again.
    /// </summary>
    public abstract class QueryLibrary : QueryModule
    {
        protected QueryLibrary(StaticQueryContext sqc) : base(sqc)
        {
            setIsMainModule(false);
        }

        /// <summary>Make the functions and global variables of this library available to a module that imports it.</summary>
        public abstract void link(QueryModule importer);

        /// <summary>The global variables of the library, which importing modules are given copies of.</summary>
        public IEnumerable<GlobalVariable> getImportedGlobalVariables() => getModuleVariables();
    }
}
