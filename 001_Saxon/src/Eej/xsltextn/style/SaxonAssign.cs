using Saxon.Eej.xsltextn.instruct;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;

namespace Saxon.Eej.xsltextn.style
{
    /// <summary>
    /// saxon:assign: gives a new value (select attribute or content) to a global variable declared
    /// with saxon:assignable="yes".
    /// </summary>
    public class SaxonAssign : ExtensionInstruction
    {
        private StructuredQName name;
        private Expression select;
        private SourceBinding binding;

        protected internal override bool mayContainSequenceConstructor() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName attName = att.getNodeName();
                // An attribute in any namespace maps to an empty name, so it is passed to
                // checkUnknownAttribute.
                string f = attName.hasURI(NamespaceUri.NULL) ? attName.getLocalPart() : "";
                if (f == "name")
                {
                    name = makeQName(att.getValue(), null, "name");
                }
                else if (f == "select")
                {
                    select = makeExpression(att.getValue(), att);
                }
                else
                {
                    checkUnknownAttribute(attName);
                }
            }
            if (name == null)
            {
                // The absence is reported here, and validate then skips binding the variable.
                reportAbsence("name");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            getConfiguration().checkLicensedFeature(
                Configuration.LicenseFeature.PROFESSIONAL_EDITION, "saxon:assign", getPackageData().getLocalLicenseId());
            // Having both a select attribute and content is XTSE0620.
            checkNoSelectAndContent(select, "XTSE0620");
            select = typeCheck("select", select);
            if (name == null)
            {
                return;
            }
            binding = bindVariable(name);
            // Only global variables may be assigned. A local or unresolved name is XTSE0020.
            if (binding == null || !binding.isGlobal())
            {
                compileError("Variable in saxon:assign must be a global variable", "XTSE0020");
            }
            else if (!binding.getSourceElement().isAssignable())
            {
                compileError("Variable " + name.getDisplayName() + " is not marked as assignable", "XTSE0020");
            }
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            // select takes precedence over content. With neither, the variable is given the empty
            // sequence.
            Expression value = select ?? compileSequenceConstructor(exec, decl, false) ?? Literal.makeEmptySequence();
            Assign assign = new Assign(value);
            // Null binding means the name was missing and already reported, so there is no
            // variable to register with.
            binding?.registerReference(assign);
            return assign;
        }
    }
}
