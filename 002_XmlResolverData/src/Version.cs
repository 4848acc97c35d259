using System;

namespace XmlResolverData
{
    /// <summary>
    /// Const is copied into callers at compile time; rebuild them after changing.
    /// </summary>
    public class Version
    {
        /// <summary>
        /// This constant string represents the version of the data.
        /// </summary>
        public const string DataVersion = "0.0.2";
    }
}
