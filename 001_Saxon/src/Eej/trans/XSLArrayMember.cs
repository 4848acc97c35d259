using System.Diagnostics.CodeAnalysis;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.style;
using Saxon.Hej.type;

namespace Saxon.Eej.trans {
/**
 * Defines an xsl:array-member element. This allows an item in an array
 * to be flagged as an array member, equivalent to writing array:of-members(member).
 */

public class XSLArrayMember : XSLSequence,  AutoDocumentInhibitor {

    /// <summary>
    /// ArrayMemberInstr attaches this annotation and ArrayInstr tests for it to recognise a parcel,
    /// so both must use this one name.
    /// </summary>
    public static readonly StructuredQName  ANNOTATION_NAME =
            new StructuredQName("xsl", NamespaceUri.XSLT, "array-member");

    public override bool isInXsltNamespace() {
        return getNodeName().hasURI(NamespaceUri.XSLT);
    }

    public override Expression compile( Compilation exec,  [NotNull] ComponentDeclaration decl) {
        if (isInXsltNamespace()) {
            requireXslt40Element();
        }

        // Without a select attribute, the body supplies the member's value.
        if (getSelectExpression() == null) {
            setSelectExpression(compileSequenceConstructor(exec, decl, false));
        }
        return new ArrayMemberInstr(getSelectExpression());
    }

    public ItemType getItemType() {
        return AnyItemType.getInstance();
    }
}

}
