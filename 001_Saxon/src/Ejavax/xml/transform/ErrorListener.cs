using System.Diagnostics.CodeAnalysis;
using Saxon.Hej.trans;

namespace Saxon.Ejavax.xml.transform {

/// <summary>
/// Provides implementation of <c>ErrorListener</c> interface in Java <c>javax.xml.transform</c> API.
/// </summary>
    [SuppressMessage("Design", "IDE1006:Naming Styles", Justification = "Mimic Java API")]
public interface ErrorListener {

    /// <summary>
    /// Receive notification of a warning.
    /// </summary>
    void warning(XPathException err);

    /// <summary>
    /// Receive notification of a recoverable error.
    /// </summary>
    void error(XPathException err);

    /// <summary>
    /// Receive notification of a non-recoverable error.
    /// </summary>
    void fatalError(XPathException err);
}
}
