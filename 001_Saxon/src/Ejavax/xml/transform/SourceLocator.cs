using System.Diagnostics.CodeAnalysis;

namespace Saxon.Ejavax.xml.transform {

/// <summary>
/// Provides implementation of <c>SourceLocator</c> interface in Java <c>javax.xml.transform</c> API.
/// </summary>
    [SuppressMessage("Design", "IDE1006:Naming Styles", Justification = "Mimic Java API")]
public interface SourceLocator {

    /// <summary>
    /// Return the line number where the current document event ends.
    /// </summary>
    /// <returns>The line number, or -1 if none is available.</returns>
    int getLineNumber();

    /// <summary>
    /// Return the column number where the current document event ends.
    /// </summary>
    /// <returns>The column number, or -1 if none is available.</returns>
    int getColumnNumber();

    /// <summary>
    /// Return the system identifier for the current document event.
    /// </summary>
    /// <returns>A string containing the system identifier, or null if none is available.</returns>
    string getSystemId();

    /// <summary>
    /// Return the public identifier for the current document event.
    /// </summary>
    /// <returns>A string containing the public identifier, or null if none is available.</returns>
    string getPublicId();
}
}
