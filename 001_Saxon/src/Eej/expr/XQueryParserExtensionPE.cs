using Saxon.Hej.query;
using Saxon.Hej.type;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr;
using Saxon.Hej.om;

namespace Saxon.Eej.expr
{
    /// <summary>
    /// XQueryParserExtension that adds declare type syntax, for example
    /// "declare type boolean-or-empty as element(boolean-or-empty, xs:boolean?)?;"
    /// </summary>
    public class XQueryParserExtensionPE : SaxonSyntaxExtension
    {
        public override void parseItemTypeDeclaration(XQueryParser p)
        {
            // The alias name has no namespace, so a prefixed name must resolve through the
            // parser's own rules. An unprefixed name gets the null namespace.
            string typeName = p.readName();
            StructuredQName name = p.makeStructuredQName(typeName, NamespaceUri.NULL);
            p.readKeyword("as");
            ItemType type = p.parseItemType();
            // The alias is registered in the package data, so it is visible across the package and
            // not just in this module.
            p.getStaticContext().getPackageData().obtainTypeAliasManager().registerTypeAlias(name, type);
        }
    }
}
