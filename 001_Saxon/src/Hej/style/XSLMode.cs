namespace Saxon.Hej.style
{
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.trans.rules;
    using Saxon.Hej.value;

    /// <summary>xsl:mode: declares a mode and its properties, chiefly the built-in rules applied where no template rule matches (on-no-match).</summary>
    public class XSLMode : StyleElement
    {
        private StructuredQName modeName;
        private BuiltInRuleSet onNoMatch;
        private string useAccumulators;
        private bool warningOnNoMatch, failOnMultipleMatch, warningOnMultipleMatch;
        private Visibility? visibility;

        public override bool isDeclaration() => true;

        public override void index(ComponentDeclaration decl, PrincipalStylesheetModule top)
        {
            string name = getAttributeValue(NamespaceUri.NULL, "name");
            // No name attribute means the unnamed mode.
            modeName = name == null ? Mode.UNNAMED_MODE_NAME : makeQName(name, "XTSE0280", "name");
            // streamable is read from the raw attribute here; after trimming only yes, true or 1
            // make the mode streamable, any other value leaves it non-streamable.
            top.getRuleManager().obtainMode(modeName, true).getActor().setStreamable(Whitespace.trim(getAttributeValue(NamespaceUri.NULL, "streamable")) is "yes" or "true" or "1");
        }

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName name = att.getNodeName();
                string value = Whitespace.trim(att.getValue());
                switch (name.hasURI(NamespaceUri.NULL) ? name.getLocalPart() : "")
                {
                    case "name":
                        // name is read in index, so it is skipped here.
                        break;
                    case "on-no-match":
                        onNoMatch = BuiltInRuleSet.forName(value);
                        if (onNoMatch == null)
                        {
                            invalidAttribute("on-no-match", "text-only-copy, shallow-copy, deep-copy, shallow-skip, deep-skip or fail");
                        }
                        break;
                    case "on-multiple-match":
                        // An invalid value is reported and then acts as use-last, since only fail
                        // sets the flag.
                        if (value != "use-last" && value != "fail")
                        {
                            invalidAttribute("on-multiple-match", "use-last or fail");
                        }
                        failOnMultipleMatch = value == "fail";
                        break;
                    case "warning-on-no-match":
                        warningOnNoMatch = processBooleanAttribute("warning-on-no-match", value);
                        break;
                    case "warning-on-multiple-match":
                        warningOnMultipleMatch = processBooleanAttribute("warning-on-multiple-match", value);
                        break;
                    case "streamable":
                    case "typed":
                        // Both accept the six boolean spellings; typed also accepts strict, lax
                        // and unspecified. The values are checked here and not kept.
                        if (value != "yes" && value != "no" && value != "true" && value != "false" && value != "1" && value != "0"
                            && !(name.getLocalPart() == "typed" && (value == "strict" || value == "lax" || value == "unspecified")))
                        {
                            invalidAttribute(name.getLocalPart(), "yes or no");
                        }
                        break;
                    case "use-accumulators":
                        useAccumulators = value;
                        break;
                    case "visibility":
                        visibility = interpretVisibilityValue(value, false);
                        break;
                    default:
                        checkUnknownAttribute(name);
                        break;
                }
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkTopLevel("XTSE0010", false);
            checkEmpty();
        }

        public override void compileDeclaration(Compilation compilation, ComponentDeclaration decl)
        {
            Mode mode = getPrincipalStylesheetModule().getRuleManager().obtainMode(modeName, true).getActor();
            // The built-in rules change only if on-no-match or warning-on-no-match is given; with
            // the warning alone, the mode's current rule set is wrapped rather than replaced.
            if (onNoMatch != null || warningOnNoMatch)
            {
                BuiltInRuleSet rules = onNoMatch ?? mode.getBuiltInRuleSet();
                mode.setBuiltInRuleSet(warningOnNoMatch ? new RuleSetWithWarnings(rules) : rules);
            }
            mode.setMultipleMatchPolicy(failOnMultipleMatch, warningOnMultipleMatch);
            // The package decides the visibility, given the explicit attribute if present; the
            // provenance records whether it was written or defaulted.
            mode.getDeclaringComponent().setVisibility(getPrincipalStylesheetModule().getVisibility(StandardNames.XSL_MODE, modeName, visibility), visibility == null ? VisibilityProvenance.DEFAULTED : VisibilityProvenance.EXPLICIT);
            // The mode's accumulators change only if use-accumulators is present.
            if (useAccumulators != null)
            {
                mode.setAccumulators(getAccumulators(useAccumulators));
            }
        }
    }
}
