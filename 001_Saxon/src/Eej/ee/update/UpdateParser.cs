/*
 * Parses the XQuery Update expressions once the parser extension has recognised their leading
 * keywords. Each static method reads the remaining tokens from the XPathParser and reads settings
 * from the QueryModule static context, such as construction mode, namespace inheritance and
 * preservation, and revalidation mode. It then builds the update expression and wraps it in a
 * tracer. For copy/modify/return, each copy binding becomes a LetExpression nested around a
 * CopyModifyExpression. The variables are declared while the clauses are parsed and undeclared
 * afterwards, so the declare and undeclare calls must stay balanced.
 */
using System.Collections.Generic;
using Saxon.Ejava.util.function;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.query;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.update
{

    /// <summary>
    /// Parser for the XQuery Update expressions: transform (copy/modify/return), insert, delete,
    /// replace node, replace value of node, and rename
    /// </summary>
    public class UpdateParser {

        /// <summary>
        /// The class holds only static methods and is never instantiated.
        /// </summary>
        private UpdateParser() {
        }

        /// <summary>
        /// Holds one copy binding and the source offset of its clause.
        /// </summary>
        private class CopyClause {
            public LetExpression binding;
            public int offset;
        }

        /// <summary>
        /// Parse a transform expression. Supports both the XQuery and XPath syntax.
        /// </summary>
        /// <returns>An expression that results from parsing the transform expression</returns>
        /// <exception cref="XPathException">If a static error is detected</exception>
        public static Expression parseTransformExpression(XPathParser p)  {
            Tokenizer t = p.getTokenizer();
            int offset = t.currentTokenStartOffset;
            IList<CopyClause> copyVars = new List<CopyClause>(4);
            // Each call consumes one "copy" keyword and all the comma-separated bindings that
            // follow it, adding one CopyClause per binding.
            while (p.isKeyword("copy")) {
                parseCopyClause(p, copyVars);
            }
            p.readKeyword("modify");
            Expression action = p.parseExprSingle();
            action = p.makeTracer(action, null);
            int offset2 = t.currentTokenStartOffset;
            p.readKeyword("return");
            Expression returnExp = p.parseExprSingle();
            returnExp = p.makeTracer(returnExp, null);

            // Gets the mode set by "declare revalidation", or the module's default if there was no
            // declaration.
            int revalidationMode = ((QueryModule)p.getStaticContext()).getRevalidationMode();

            CopyModifyExpression copyModify = new CopyModifyExpression(action, returnExp, revalidationMode);
            Expression nested = copyModify;
            // Add the copy bindings to the expression in reverse order
            IList<Expression> v = new List<Expression>(copyVars.Count);
            // The nest is built inside-out, so the first clause ends up outermost. For example,
            // "copy $a := A, $b := B" becomes let $a return (let $b return copyModify). The
            // reference list is filled in reverse, giving [$b, $a].
            for (int v1 = copyVars.Count - 1; v1 >= 0; v1--) {
                LetExpression let = copyVars[v1].binding;
                VariableReference reference = new LocalVariableReference(let);
                v.Add(reference);
                let.setAction(nested);
                nested = let;
            }
            // These references tell CopyModifyExpression which variables hold the copied nodes.
            copyModify.setCopyBindings(Block.makeBlock(v));
            // One range variable is undeclared for each clause, matching the declarations in
            // parseCopyClause, so the copy variables go out of scope after the return clause.
            for (int i = copyVars.Count - 1; i >= 0; i--) {
                p.undeclareRangeVariable();
            }
            // The position of the first "copy" token is assigned to the outermost let.
            p.setLocation(nested, offset);
            return p.makeTracer(nested, null);
        }

        private static void parseCopyClause(XPathParser p, IList<CopyClause> clauseList) {
            bool first = true;
            Tokenizer t = p.getTokenizer();
            // One binding is read per pass, and the loop repeats while a comma follows the select
            // expression.
            do {
                CopyClause clause = new CopyClause();
                if (first) {
                    // For the first binding the offset is taken at the "copy" keyword, before it
                    // is skipped. Later bindings use the position after the comma.
                    clause.offset = t.currentTokenStartOffset;
                }
                clauseList.Add(clause);

                // Moves past either "copy" or the comma.
                p.nextToken();
                if (first) {
                    first = false;
                } else {
                    clause.offset = t.currentTokenStartOffset;
                }
                p.readToken(Token.DOLLAR);
                string varName = p.readName();
                LetExpression let = new LetExpression();
                StructuredQName varQName = p.makeStructuredQName(varName, NamespaceUri.NULL);
                let.setRequiredType(SequenceType.SINGLE_NODE);
                let.setVariableQName(varQName);
                clause.binding = let;
                p.readToken(Token.COLON_EQUALS);
                Expression select = p.parseExprSingle();
                // The same diagnostic is used for both checks, so a select yielding no items,
                // several items, or a non-node all raise XUTY0013. For example, "copy $x := (a,
                // b)" fails.
                Supplier<RoleDiagnostic> role = () => new RoleDiagnostic(RoleDiagnostic.UPDATING_EXPR, "copyModify", 0, "XUTY0013");
                Expression checker = CardinalityChecker.makeCardinalityChecker(
                        new ItemChecker(select, AnyXNodeType.getInstance(), role),
                        StaticProperty.EXACTLY_ONE, role);
                bool preserveNS = ((QueryModule)p.getStaticContext()).isPreserveNamespaces();
                // Type annotations are preserved on the copy; the copy is marked for update so that the
                // modify clause can change it.
                CopyOf copy = new CopyOf(checker, preserveNS, Validation.PRESERVE, null, true);
                // The copy is flagged for update so that the modify clause may change it.
                copy.setCopyForUpdate(true);
                let.setSequence(copy);
                // The variable is declared only after its select is parsed, so a select cannot
                // refer to its own variable, but later bindings and the modify and return clauses
                // can.
                p.declareRangeVariable(let);
            } while (t.currentToken == Token.COMMA);
        }

        public static Expression parseInsertExpression(XPathParser p) {
            Tokenizer t = p.getTokenizer();
            t.currentTokenStartOffset.ToString();
            p.readKeyword("insert");
            // Skips the "node" or "nodes" keyword.
            p.nextToken();
            Expression source = p.parseExprSingle();
            // INTO is the default when none of the position keywords follows the source. After
            // "as", only "first" or "last" is accepted, and "into" must follow.
            InsertPosition position = InsertPosition.INTO;
            if (p.tryKeyword("after")) {
                position = InsertPosition.AFTER;
            } else if (p.tryKeyword("before")) {
                position = InsertPosition.BEFORE;
            } else if (p.tryKeyword("into")) {
                position = InsertPosition.INTO;
            } else if (p.tryKeyword("as")) {
                if (p.tryKeyword("first")) {
                    position = InsertPosition.FIRST;
                } else if (p.tryKeyword("last")) {
                    position = InsertPosition.LAST;
                } else {
                    p.grumble("insert position must be one of: before | after | as first into | as last into | into");
                }
                p.readKeyword("into");
            }
            Expression destination = p.parseExprSingle();
            QueryModule env = (QueryModule)p.getStaticContext();
            int constructionMode = env.getConstructionMode();
            bool inheritNamespaces = env.isInheritNamespaces();
            bool preserveNamespaces = env.isPreserveNamespaces();
            // Construction mode and both namespace flags are taken from the module when the
            // expression is parsed.
            Expression insert = new InsertExpression(source, destination, position, constructionMode, inheritNamespaces,
                    preserveNamespaces);
            return p.makeTracer(insert, null);
        }

        public static Expression parseDeleteExpression(XPathParser p) {
            Tokenizer t = p.getTokenizer();
            t.currentTokenStartOffset.ToString();
            // The two calls move past "delete" and then past "node" or "nodes".
            p.nextToken();
            p.nextToken(); // skip the "nodes" token
            Expression target = p.parseExprSingle();
            Expression del = new DeleteExpression(target);
            return p.makeTracer(del, null);
        }


        public static Expression parseReplaceNodeExpression(XPathParser p) {
            Tokenizer t = p.getTokenizer();
            t.currentTokenStartOffset.ToString();
            p.readKeyword("replace");
            p.readKeyword("node");
            Expression target = p.parseExprSingle();
            p.readKeyword("with");
            Expression replacement = p.parseExprSingle();
            QueryModule env = (QueryModule)p.getStaticContext();
            // Construction mode and namespace inheritance come from the module; namespace
            // preservation is not passed here.
            Expression replace = new ReplaceNodeExpression(target, replacement, env.getConstructionMode(),
                env.isInheritNamespaces());
            return p.makeTracer(replace, null);
        }

        public static Expression parseReplaceValueExpression(XPathParser p) {
            Tokenizer t = p.getTokenizer();
            t.currentTokenStartOffset.ToString();
            // Moves past "replace"; the tokens "value of node" must then follow in that order.
            p.nextToken();
            p.readKeyword("value");
            p.readKeyword("of");
            p.readKeyword("node");
            Expression target = p.parseExprSingle();
            p.readKeyword("with");
            Expression replacement = p.parseExprSingle();
            Expression replace = new ReplaceValueExpression(target, replacement);
            return p.makeTracer(replace, null);
        }

        public static Expression parseRenameExpression(XPathParser p) {
            Tokenizer t = p.getTokenizer();
            t.currentTokenStartOffset.ToString();
            QueryModule env = (QueryModule)p.getStaticContext();
            p.nextToken(); // we know "rename" follows
            p.readKeyword("node");
            Expression target = p.parseExprSingle();
            p.readKeyword("as");
            Expression newName = p.parseExprSingle();
            bool inheritNamespaces = env.isInheritNamespaces();
            // The module's namespace resolver and default element namespace are captured at parse
            // time and handed to RenameExpression together with the namespace-inheritance flag.
            Expression rename = new RenameExpression(target, newName, env.getNamespaceResolver(),
                    env.getDefaultElementNamespace(), inheritNamespaces);
            return p.makeTracer(rename, null);
        }
    }
}
