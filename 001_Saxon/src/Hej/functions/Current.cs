namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>
    /// current(): the context item outside the XPath expression. The stylesheet compiler binds
    /// calls within an expression to a variable holding that item; a call left as it is stands at
    /// the outermost level, where it is the context item.
    /// </summary>
    public class Current : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments) =>
            context.getContextItem() ?? throw new XPathException("The current item is absent", "XTDE1360", context);
    }
}
