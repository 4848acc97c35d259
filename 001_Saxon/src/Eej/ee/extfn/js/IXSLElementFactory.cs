using System.Linq;

using Saxon.Eej.ee.extfn.js;
using Saxon.Eej.xsltextn;

namespace Saxon.Eej.ee.extfn.js;

/// <summary>
/// Provides a map from names of extension instructions (such as ixsl:set-attribute) to
/// the classes that can create extension elements of that name
/// </summary>
public abstract class IXSLElementFactory {

    /// <summary>
    /// Create an element node of a given type.
    /// </summary>
    /// <param name="localname">the local name of the instruction</param> 
    /// <returns>a class that extends StyleElement, or null if the name is not recognized</returns>

    public static readonly ExtensionElementCreator FACTORY = localname => localname switch {
        "schedule-action" => new IXSLScheduleAction(),
        "set-attribute" => new IXSLSetAttribute(),
        "remove-attribute" => new IXSLRemoveAttribute(),
        "set-property" => new IXSLSetProperty(),
        "remove-property" => new IXSLRemoveProperty(),
        "set-style" => new IXSLSetStyle(),
        "promise" => new IXSLPromise(),
        _ => null,
    };
}
