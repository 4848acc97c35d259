/*
 * Compiles an xsl:record element into a single map:merge call that builds a record map.
 * prepareAttributes turns every no-namespace attribute into a named field and reads the as and
 * duplicates options from the XSLT namespace. compile then places one map:entry per field ahead of
 * the maps produced by the contained sequence constructor, and merges them all. For <xsl:record
 * a="1" b="2"> with content yielding map{'c':3}, the result is map{'a':1,'b':2,'c':3}.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Saxon.Ejava.util.function;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using System.Collections.Generic;

namespace Saxon.Eej.trans;

/**
 * This class implements the XSLT 4.0 xsl:record element
 */
public class XSLRecord : StyleElement, AutoDocumentInhibitor {

    /// <summary>
    /// Fields are kept in attribute order, and compile turns each one into a map:entry argument
    /// placed ahead of the content.
    /// </summary>
    private IList<Field> fields = new List<Field>();
    private ItemType @as;
    /// <summary>
    /// Expression from xsl:duplicates; when it is null, compile uses a fixed duplicates action
    /// instead.
    /// </summary>
    private Expression onDuplicates;

    private record Field(string name, Expression value);

    public override bool isInstruction() {
        return true;
    }

    public ItemType getItemType() {
        return MapType.ANY_MAP_TYPE;
    }

    protected internal override bool mayContainSequenceConstructor() {
        return true;
    }

    protected internal override void prepareAttributes() {
        foreach (AttributeInfo att in attributes()) {
            NodeName attName = att.getNodeName();
            String attValue = att.getValue();

            // Every no-namespace attribute names a field, so the instruction's own options must
            // sit in the XSLT namespace to avoid clashing with field names.
            if (attName.hasURI(NamespaceUri.XSLT)) {
                if (attName.getLocalPart().Equals("as")) {
                    try {
                        SequenceType requiredItemType = makeSequenceType(attValue);
                        @as = requiredItemType.getPrimaryType();
                        // xsl:as describes exactly one record, so an occurrence indicator such as
                        // map(*)* is rejected with XTSE0010.
                        if (requiredItemType.getCardinality() != StaticProperty.EXACTLY_ONE) {
                            compileErrorInAttribute("No occurrence indicator is allowed", "XTSE0010", "xsl:as");
                        }
                    } catch (XPathException e) {
                        compileErrorInAttribute(e, "as");
                    }
                    continue;
                }

                if (attName.getLocalPart().Equals("duplicates") && requireXslt40Attribute("duplicates")) {
                    onDuplicates = makeExpression(attValue, att);
                    continue;
                }

            } else if (attName.hasURI(NamespaceUri.NULL)) {
                fields.Add(new Field(attName.getLocalPart(), makeExpression(attValue, att)));
                continue;
            }

        }
    }

    public override void validate([NotNull] ComponentDeclaration decl) {
        base.validate(decl);
    }

    public override Expression compile(Compilation exec, [NotNull] ComponentDeclaration decl) {
        Expression content = compileSequenceConstructor(exec, decl, false);

        TypeChecker tc = getConfiguration().getTypeChecker(false);
        var role = new Supplier<RoleDiagnostic>(() => new RoleDiagnostic(20, "xsl:record sequence constructor", 0, "XTTE3375"));
        
        // The content may deliver only maps, zero or more of them; any other item fails this check
        // with XTTE3375.
        content = tc.staticTypeCheck(content,
            SequenceType.zeroOrMore(MapType.ANY_MAP_TYPE),
            role, makeExpressionVisitor());

        Expression mapReducer;
        // In both branches mapReducer is the options map for map:merge and holds one duplicates
        // entry; with xsl:duplicates, that entry's value is computed at run time.
        if (onDuplicates != null) {
            mapReducer = MapFunctionSet.getInstance(31).makeFunction("entry", 2)
                .makeFunctionCall(new StringLiteral("duplicates"), onDuplicates);
        } else {
            GeneralMapBuilder builder = AbstractFixedMap
                .getBuilder(getCompilation().getCompilerInfo().getXsltVersion());
            builder.put(new StringValue("duplicates"), MapItem.xslRecordDuplicatesAction);
            mapReducer = Literal.makeLiteral(builder.getCompletedMap());
        }

        Expression[] args = new Expression[fields.Count + 1];
        
        MapFunctionSet map40 = MapFunctionSet.getInstance(40);
        
        for (int i = 0; i < fields.Count; ++i) {
            Field field = fields[i];
            args[i] = map40.makeFunction("entry", 2).makeFunctionCall(new StringLiteral(field.name), field.value);
        }

        // The content goes last, after all the field entries, so the Block yields the field maps
        // followed by the content maps as the first merge argument.
        args[fields.Count] = content;
        Block block = new Block(args);
        Expression mapOp = map40.makeFunction("merge", 2).makeFunctionCall(block, mapReducer);
        mapOp.setRetainedStaticContext(makeRetainedStaticContext());
        // With xsl:as, the constructed record is checked against the declared item type.
        if (@as != null) {
            // The merged map must then match the declared type exactly once.
            mapOp = tc.staticTypeCheck(mapOp, SequenceType.one(@as),
                new Supplier<RoleDiagnostic>(() => new RoleDiagnostic(RoleDiagnostic.INSTRUCTION, "xsl:record/xsl:as", 0)),
                makeExpressionVisitor());
        }
        return mapOp;
    }
}
