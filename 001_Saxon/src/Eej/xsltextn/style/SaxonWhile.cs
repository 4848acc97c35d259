/*
 * Compiles a saxon:while element in a stylesheet into a While instruction: it reads the required
 * test attribute, type-checks it during validation, and uses the element's content as the loop
 * body.
 */
using Saxon.Eej.xsltextn.instruct;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.style;

namespace Saxon.Eej.xsltextn.style
{
    /**
     * Handler for saxon:while elements in stylesheet
     */

    public class SaxonWhile : ExtensionInstruction
    {
        Expression test;

        protected internal override bool mayContainSequenceConstructor()
        {
            return true;
        }

        protected internal override void prepareAttributes()
        {
            test = XSLIf.prepareTestAttribute(this);
            if (test == null)
            {
                reportAbsence("test");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            getConfiguration().checkLicensedFeature(
                8, "saxon:while", getPackageData().getLocalLicenseId());
            test = typeCheck("test", test);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            Expression body = compileSequenceConstructor(exec, decl, true);
            if (body == null) {
                // An empty body becomes an empty-sequence literal, so the instruction always has
                // an action to evaluate.
                body = Literal.makeEmptySequence();
            }
            return new While(test, body);
        }
    }
}
