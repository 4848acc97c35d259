namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>
    /// A global parameter (xsl:param at the top level, or an external variable of a query): its
    /// value is the one supplied for the execution if any, else that of its default expression.
    /// </summary>
    public class GlobalParam : GlobalVariable
    {
        private bool required;
        private bool isStatic;

        public bool isRequiredParam() => required;

        public void setRequiredParam(bool required)
        {
            this.required = required;
        }

        public bool isStaticParam() => isStatic;

        public void setStatic(bool isStatic)
        {
            this.isStatic = isStatic;
        }

        public override Sequence evaluateVariable(XPathContext context)
        {
            Controller controller = context.getController();
            Bindery bindery = controller.getBindery(getPackageData());
            // A value already in the bindery is returned at once, so a parameter is converted or
            // defaulted at most once per bindery.
            GroundedValue value = bindery.getGlobalVariableValue(this);
            if (value != null)
            {
                return value;
            }
            try
            {
                // This is the supplied value converted to the required type, or null when nothing
                // was supplied under this name.
                value = controller.getGlobalParameters().convertParameterValue(getVariableQName(), getRequiredType(),
                    controller.isApplyFunctionConversionRulesToExternalVariables(), context);
            }
            catch (XPathException e)
            {
                // Conversion errors are rethrown through maybeWithLocation(this), tying them to
                // this declaration.
                throw e.maybeWithLocation(this);
            }
            if (value != null)
            {
                bindery.setGlobalVariable(this, value);
                return value;
            }
            if (required)
            {
                throw new XPathException("No value supplied for required parameter $" + getVariableQName().getDisplayName(),
                    getPackageData()?.getHostLanguage() == Saxon.Api.HostLanguage.XQUERY ? "XPDY0002" : "XTDE0050", this);
            }
            // The default expression is used only when nothing was supplied and the parameter is
            // not required.
            return actuallyEvaluate(context, bindery);
        }
    }
}
