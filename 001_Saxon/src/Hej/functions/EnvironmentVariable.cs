namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:environment-variable($name): the value of the process's environment variable, or empty if it is not set.</summary>
    public class EnvironmentVariable : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            string value = System.Environment.GetEnvironmentVariable(arguments[0].head().getStringValue());
            return value == null ? EmptySequence.getInstance() : new StringValue(value);
        }
    }
}
