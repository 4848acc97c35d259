/*
 * Adds two parser hooks: type patterns parsed as a plain item type, and a compile-time check on
 * external function declarations. The check looks the declared name and arity up in the static
 * context's function library, refuses disabled functions, gets the bound function item, and
 * compares its result and argument types with the declaration, reporting each mismatch through the
 * parser's grumble method.
 */
using Saxon.Hej.query;
using Saxon.Hej.type;
using Saxon.Hej.expr;
using Saxon.Hej.trans;
using Saxon.Hej.expr.parser;
using Saxon.Hej.pattern;
using Saxon.Hej.om;
using Saxon.Hej.functions;

namespace Saxon.Eej.expr
{
    /// <summary>
    /// Saxon syntax extensions implemented in SaxonEE only
    /// </summary>
    public class SaxonSyntaxExtension : ParserExtension
    {

        /// <summary>
        /// Parse a type pattern, consisting of an item type.
        /// </summary>
        public override Expression parseTypePattern(XPathParser p) {
            return new ItemTypePattern(p.parseItemType());
        }

        /// <summary>
        /// Handle an external function declaration at parsing (compile) time.
        /// </summary>
        /// <param name="p">the parser instance</param>
        public override void handleExternalFunctionDeclaration(XQueryParser p, XQueryFunction func)
        {
            QueryModule env = (QueryModule)p.getStaticContext();
            SymbolicName.F name = new SymbolicName.F(func.getFunctionName(), func.getNumberOfParameters());
            // Availability depends on the module's imported schema and XPath version as well as
            // the name and arity.
            if (!env.getFunctionLibrary().isAvailable(name, env.getImportedSchema(), env.getXPathVersion()))
            {
                p.grumble("External function " + name + " is not available", "XPST0017");
            }
            if (env.getConfiguration().isDisabledFunction(func.getFunctionName()))
            {
                throw new XPathException("The function " + name + " has been disabled");
            }
            // A second lookup is needed because isAvailable only answers yes or no; the function
            // item supplies the actual signature compared below.
            FunctionItem e = env.getFunctionLibrary().getFunctionItem(name, env);
            if (e == null)
            {
                p.grumble("External function " + name + " is not available", "XPST0017");
                return; //cannot occur.
            }
            TypeHierarchy th = env.getConfiguration().getTypeHierarchy();
            // Types are compared with isSameType under the configuration's type hierarchy.
            if (!e.getFunctionItemType().getResultType().isSameType(func.getResultType(), th))
            {
                p.grumble("The declared return type of the external function (" + e.getFunctionItemType().getResultType() +
                        ") does not match the return type of the actual function (" + func.getResultType());
            }

            // The name lookup already matched the declared parameter count, so both argument type
            // arrays can be indexed by i; positions in messages are zero-based, so the first
            // argument is reported as argument 0.
            for (int i = 0; i < e.getArity(); i++)
            {
                if (!e.getFunctionItemType().getArgumentTypes()[i].isSameType(func.getArgumentTypes()[i], th))
                {
                    p.grumble("The declared type of argument " + i + " of the external function (" +
                            e.getFunctionItemType().getArgumentTypes()[i] + ") does not match the argument type of the actual function (" +
                            func.getArgumentTypes()[i]);
                }
            }

        }
    }
}
