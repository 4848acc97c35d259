using System.Diagnostics.CodeAnalysis;

namespace Saxon.Ejavax.xml.transform {

/// <summary>
/// Provides implementation of <c>Result</c> interface in Java <c>javax.xml.transform</c> API.
/// </summary>
    [SuppressMessage("Design", "IDE1006:Naming Styles", Justification = "Mimic Java API")]
public interface Result {

    /// <summary>
    /// Get the system identifier of this result.
    /// </summary>
    string getSystemId();

    /// <summary>
    /// Set the system identifier of this result.
    /// </summary>
    void setSystemId(string systemId);
}
}
