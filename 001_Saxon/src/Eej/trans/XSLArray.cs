/*
 * Compiles an xsl:array or saxon:array element into an ArrayInstr that builds one array at run
 * time. prepareAttributes records the select and for-each expressions, and compile then chooses
 * how the operands are laid out. With for-each, select is evaluated once for each for-each item,
 * with that item as the focus. For example, for-each="1 to 2" select="(., .)" gives [(1,1),
 * (2,2)].
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.trans;

  /**
  * An xsl:array element in the stylesheet. <br>
  *
  * The xsl:array element takes an optional attribute select, a sequence of
  * (array member) values.
  */
public class XSLArray : XSLSequence, AutoDocumentInhibitor {

    /// <summary>
    /// Set from the for-each attribute. It stays null when the attribute is absent, and compile
    /// handles that case separately.
    /// </summary>
    private Expression forEachExpression;

    public override bool isInstruction() {
        return true;
    }

    public ItemType getItemType() {
        return ArrayItemType.ANY_ARRAY_TYPE;
    }

    public override bool isInXsltNamespace() {
        return getNodeName().hasURI(NamespaceUri.XSLT);
    }

    protected internal override void prepareAttributes() {
        foreach (AttributeInfo att in attributes()) {
            NodeName attName = att.getNodeName();
            String attValue = att.getValue();
            String f = attName.getDisplayName();
            switch (f) {
                case "select":
                    setSelectExpression(makeExpression(attValue, att));
                    break;
                case "for-each":
                    forEachExpression = makeExpression(attValue, att);
                    break;
                default: {
                    // composite is accepted, with a warning, only on the Saxon-namespace element;
                    // on xsl:array it is checked like any other unknown attribute.
                    if (getNodeName().hasURI(NamespaceUri.SAXON) && f.Equals("composite")) {
                        compileWarning("Attribute saxon:array/@composite is ignored and deprecated", "SXWN9055");
                        continue;
                    } else {
                        checkUnknownAttribute(attName);
                    }

                    break;
                }
            }
        }

    }

    public override void validate([NotNull] ComponentDeclaration decl) {
        base.validate(decl);
    }

    public override Expression compile(Compilation exec, [NotNull] ComponentDeclaration decl) {
        if (isInXsltNamespace()) {
            requireXslt40Element();
        } else {
            // Note, saxon:array is licensed under the PE/EE license, so we need to check here.
            if (!getConfiguration().isLicensedFeature(8)) {
                compileError("saxon:array requires a Saxon-PE or -EE license");
            }
        }

        Expression select = getSelectExpression();
        Expression forEach = forEachExpression;

        // Without select, the element's contained sequence constructor supplies the values
        // instead.
        if (select == null) {
            select = compileSequenceConstructor(exec, decl, false);
        }

        // Without for-each, the select value is itself iterated and each item becomes one member,
        // so select="1, 2" yields [1, 2].
        if (forEach == null) {
            return new ArrayInstr(select, new ContextItemExpression());
        }

        return new ArrayInstr(forEach, select);
    }
}
