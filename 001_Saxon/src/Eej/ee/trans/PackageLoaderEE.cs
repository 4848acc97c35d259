/*
 * Extends the package loader so that enterprise-only expressions can be rebuilt from the elements
 * of a package tree. The static constructor registers one factory per element name in the shared
 * PackageLoaderHE.eMap. Each factory reads the element's attributes and child expressions through
 * the loader and returns a new expression. Some factories defer work with addCompletionAction, so
 * they depend on the loader running those actions after the tree has been read. The two overrides
 * choose a streamable function object from a flags string and attach imported schemata to the
 * package on top of the pack stack.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Eej.config;
using Saxon.Eej.ee.optim;
using Saxon.Eej.ee.schema;
using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.update;
using Saxon.Eej.ee.xtupdate;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.trans.rules;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Saxon.Eej.ee.trans;

namespace Saxon.Eej.ee.trans
{
    public class PackageLoaderEE: Saxon.Eej.trans.PackageLoaderPE
    {
        /// <summary>
        /// Runs once, before the class is first used, so these factories are in eMap before any
        /// PackageLoaderEE reads a package; every lambda receives the loader and the element being
        /// read.
        /// </summary>
        static PackageLoaderEE () {
            // Child expressions are found by their role attribute ("forEach" and "select"), not by
            // position.
            MapUtils.Put(PackageLoaderHE.eMap, "arrayInstr", (loader, element) => {
                    Expression forEach = loader.getExpressionWithRole(element, "forEach");
                    Expression select = loader.getExpressionWithRole(element, "select");
                    return new Saxon.Eej.trans.ArrayInstr(forEach, select);
                });
                MapUtils.Put(PackageLoaderHE.eMap, "arrayMember", (loader, element) => new Saxon.Eej.trans.ArrayMemberInstr(loader.getFirstChildExpression(element)));
                // The validation code is decoded from the val attribute, and the copy bindings are
                // attached after construction because the constructor takes only the modify
                // expression, the return expression and the validation.
                MapUtils.Put(PackageLoaderHE.eMap, "copyModify", (loader, element) => {
                    int validation = Validation.getCode(element.getAttributeValue(NamespaceUri.NULL, "val"));
                    Expression copies = loader.getExpressionWithRole(element, "bindings");
                    Expression modifyExpr = loader.getExpressionWithRole(element, "modify");
                    Expression returnExpr = loader.getExpressionWithRole(element, "return");
                    CopyModifyExpression result = new CopyModifyExpression(modifyExpr, returnExpr, validation);
                    result.setCopyBindings(copies);
                    return result;
                });
                MapUtils.Put(PackageLoaderHE.eMap, "delete", (loader, element) => new DeleteExpression(loader.getFirstChildExpression(element)));
                // The operator comes from the op attribute and the atomic comparer is rebuilt from
                // the comp attribute, then set on the new GeneralEqualityEE before it is returned.
                MapUtils.Put(PackageLoaderHE.eMap, "gcEE", (loader, element) => {
                    OperatorSymbol op = PackageLoaderHE.getOperator(element.getAttributeValue(NamespaceUri.NULL, "op"));
                    Expression op0 = loader.getFirstChildExpression(element);
                    Expression op1 = loader.getSecondChildExpression(element);
                    String comp = element.getAttributeValue(NamespaceUri.NULL, "comp");
                    AtomicComparer atomicComp = loader.makeAtomicComparer(comp, element);
                    GeneralEqualityEE expr = new GeneralEqualityEE(op0, op, op1);
                    expr.setAtomicComparer(atomicComp);
                    return expr;
                });

                // The first child is cast to VariableReference and the second to
                // ComparisonExpression, so any other expression kinds throw InvalidCastException;
                // a use attribute of exactly "left" gives true, and any other value or a missing
                // attribute gives false.
                MapUtils.Put(PackageLoaderHE.eMap, "indexedFilter", (loader, element) => {
                    Expression @base = loader.getFirstChildExpression(element);
                    Expression filter = loader.getSecondChildExpression(element);
                    String useType = element.getAttributeValue(NamespaceUri.NULL, "use");
                    return new IndexedFilterExpression((VariableReference)@base, (ComparisonExpression)filter, "left".Equals(useType));
                });


                // Reads its operands by role rather than position; a flags value containing "u",
                // such as "u" or "xu", makes isNumeric true, while a missing flags attribute gives
                // false.
                MapUtils.Put(PackageLoaderHE.eMap, "indexedFilter2", (loader, element) => {
                    Expression @base = loader.getExpressionWithRole(element, "base");
                    Expression use = loader.getExpressionWithRole(element, "use");
                    Expression search = loader.getExpressionWithRole(element, "search");
                    String comp = element.getAttributeValue(NamespaceUri.NULL, "comp");
                    AtomicComparer atomicComp = loader.makeAtomicComparer(comp, element);
                    String flags = element.getAttributeValue(NamespaceUri.NULL, "flags");
                    bool isNumeric = flags != null && flags.Contains("u");
                    return new IndexedFilterExpression(@base, use, search, atomicComp, isNumeric);
                });
                // A package containing this element fails to load with an XPathException that asks
                // for the stylesheet to be recompiled.
                MapUtils.Put(PackageLoaderHE.eMap, "indexedLookup", (loader, element) => throw new XPathException("indexedLookup expression is no longer supported: please recompile stylesheet"));
                // The validation mode is read as an integer attribute, the insert position is
                // interpreted from the position attribute, and the flag letters "i" and "p" become
                // the last two constructor arguments.
                MapUtils.Put(PackageLoaderHE.eMap, "insert", (loader, element) => {
                    int validation = loader.getIntegerAttribute(element, "constructionMode");
                    InsertPosition action = SaxonInsert.interpretPosition(element.getAttributeValue(NamespaceUri.NULL, "position"));
                    String flags = element.getAttributeValue(NamespaceUri.NULL, "flags");
                    Expression source = loader.getFirstChildExpression(element);
                    Expression target = loader.getSecondChildExpression(element);
                    return new InsertExpression(source, target, action, validation, flags.Contains("i"), flags.Contains("p"));
                });
                // The constructor's third and fourth arguments are passed as null; only the "i"
                // flag is read from the element.
                MapUtils.Put(PackageLoaderHE.eMap, "rename", (loader, element) => {
                    Expression node = loader.getFirstChildExpression(element);
                    Expression newNameExp = loader.getSecondChildExpression(element);
                    String flags = element.getAttributeValue(NamespaceUri.NULL, "flags");
                    return new RenameExpression(node, newNameExp, null, null, flags != null && flags.Contains("i"));
                });
                // The validation code is decoded from the constructionMode attribute with
                // Validation.getCode, and a missing flags attribute means the "i" option is false.
                MapUtils.Put(PackageLoaderHE.eMap, "replaceNodes", (loader, element) => {
                    int validation = Validation.getCode(element.getAttributeValue(NamespaceUri.NULL, "constructionMode"));
                    Expression target = loader.getFirstChildExpression(element);
                    Expression sources = loader.getSecondChildExpression(element);
                    String flags = element.getAttributeValue(NamespaceUri.NULL, "flags");
                    return new ReplaceNodeExpression(target, sources, validation, flags != null && flags.Contains("i"));
                });
                MapUtils.Put(PackageLoaderHE.eMap, "replaceValue", (loader, element) => {
                    Expression target = loader.getFirstChildExpression(element);
                    Expression sources = loader.getSecondChildExpression(element);
                    return new ReplaceValueExpression(target, sources);
                });
                // The streaming requirement is checked before anything else is read; parse options
                // are then built from the configuration's defaults plus the validation mode, the
                // loader's schema and an optional top-level type.
                MapUtils.Put(PackageLoaderHE.eMap, "stream", (loader, element) => {
                    loader.needsEELicense("streaming");
                    // When getIntegerAttribute yields int.MinValue, STRIP is used as the
                    // validation mode.
                    int validation = loader.getIntegerAttribute(element, "validation");
                    if (validation == int.MinValue) {
                        validation = Validation.STRIP;
                    }
                    SchemaType schemaType = null;
                    StructuredQName schemaTypeName = loader.getQNameAttribute(element, "schemaType");
                    // A schemaType attribute overrides any validation value with BY_TYPE, and the
                    // named type is looked up in the loader's schema to become the top-level type;
                    // without it the top-level type stays null.
                    if (schemaTypeName != null) {
                        schemaType = loader.getSchema().getSchemaType(schemaTypeName);
                        validation = Validation.BY_TYPE;
                    }
                    ParseOptions parseOptions = loader.getConfiguration().getParseOptions()
                            .withSchemaValidationMode(validation)
                            .withSchema(loader.getSchema())
                            .withTopLevelType(schemaType);
                    Expression body = loader.getExpressionWithRole(element, "body");
                    Expression href = loader.getExpressionWithRole(element, "href");
                    StreamInstr inst = new StreamInstr(href, body, parseOptions);
                    String flags = element.getAttributeValue(NamespaceUri.NULL, "flags");
                    // The space-stripping rule is read from loader.getTopLevelPackage() inside a
                    // completion action, so it is applied only when the loader runs its completion
                    // actions, not while this element is being read.
                    if (flags != null && flags.Contains("s")) {
                        loader.addCompletionAction(() => {
                            inst.setSpaceStrippingRule(loader.getTopLevelPackage().getSpaceStrippingRule());
                        });
                    }
                    String accumulators = element.getAttributeValue(NamespaceUri.NULL, "accum");
                    PackageLoaderHE.processAccumulatorList(loader, inst, accumulators);
                    // The StreamInstr is encased in a block instruction because we need to be able to make a substitution at an occurrence
                    // of the expression, and this is only possible if the expression is an operand of its parent
                    Block block = new Block(new Expression[] { inst });
                    // When completion actions run, the instruction is prepared for streaming
                    // against the package on top of the pack stack. The result is then spliced in
                    // place of the block in its parent's operand; if findOperand returns null,
                    // nothing is replaced. With no parent, the block's own operand is replaced,
                    // but only when preparation returned a different expression.
                    loader.addCompletionAction(() => {
                        Expression s = inst.prepareForStreaming((PackageData)loader.getPackStack().Peek());
                        Expression parent = block.getParentExpression();
                        if (parent != null) {
                            Operand o = ExpressionTool.findOperand(parent, block);
                            if (o != null) {
                                o.setChildExpression(s);
                            }
                        } else if (s != inst) {
                            // can happen when xsl:stream is at the outermost level in the initial template, see test si-stream2205.
                            block.getOperanda()[0].setChildExpression(s);
                        }
                    });
                    return block;
                });
                // The collation comes from the coll attribute. Each child named "case" must have a
                // Literal holding an atomic value as its first child and an action as its second,
                // so values[k] and actions[k] stay paired. makeIndex runs only after every case
                // has been added.
                MapUtils.Put(PackageLoaderHE.eMap, "switch", (loader, element) => {
                    Saxon.Eej.ee.optim.SwitchExpression.SwitchCaseInfo info = new Saxon.Eej.ee.optim.SwitchExpression.SwitchCaseInfo();
                    info.collation =
                            loader.getConfiguration().getCollation(element.getAttributeValue(NamespaceUri.NULL, "coll"));
                    info.commonlhs = loader.getExpressionWithRole(element, "value");
                    info.defaultAction = loader.getExpressionWithRole(element, "default");

                    foreach (NodeInfo c in element.children(
                        NodePredicateLambda.of((n) => ((NodeInfo)n).getLocalPart().Equals("case")))) {
                        AtomicValue value = (AtomicValue)((Literal)loader.getFirstChildExpression(c)).getGroundedValue();
                        info.values.Add(value);
                        info.actions.Add(loader.getSecondChildExpression(c));
                    }
                    info.makeIndex();
                    return new Saxon.Eej.ee.optim.SwitchExpression(info);
                });
        }

        public PackageLoaderEE(EnterpriseConfiguration config) : base(config)
        {
        }
        
        /// <summary>
        /// Any flags string containing one of the letters A, I, F, S, D or C yields a
        /// StreamableUserFunction: "pF" does, while "p" falls through to the base class.
        /// </summary>
        protected internal override UserFunction makeFunction(String flags)
        {
            if (Regex.IsMatch(flags, ".*[AIFSDC].*")) {
                return new StreamableUserFunction();
            }

            return base.makeFunction(flags);
        }
     

        /// <summary>
        /// For each child in the SCM namespace, the role attribute picks the schema, with an empty
        /// string when it is absent. A schema already in usedSchemata under that role is reused;
        /// otherwise the child is imported as schema components. Either way it is recorded on the
        /// package at the top of the pack stack, so a later child with the same role sets that role
        /// again.
        /// </summary>
        protected internal override void readSchemata(NodeInfo packageElement, IDictionary<String, Schema> usedSchemata)
        {
            foreach (NodeInfo child in 
                packageElement.children(
                    NodePredicateLambda.of(n => ((NodeInfo)n).getNamespaceUri().Equals(NamespaceUri.SCM)))) {
                String role = child.getAttributeValue(NamespaceUri.NULL, "role");
                if (role == null) {
                    role = "";
                }
                if (usedSchemata != null && usedSchemata.ContainsKey(role)) {
                    PreparedSchema schema = (PreparedSchema)MapUtils.Get(usedSchemata, role);
                    getPackStack().Peek().setImportedSchema(role, schema);
                } else {
                    PreparedSchema schema = PreparedSchema.importComponentsFrom(child.asActiveSource(), getConfiguration());
                    getPackStack().Peek().setImportedSchema(role, schema);
                }
            }
        }
    }
}
