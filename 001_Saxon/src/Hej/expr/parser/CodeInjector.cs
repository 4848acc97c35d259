namespace Saxon.Hej.expr.parser
{
    /// <summary>Lets a tool (a tracer or debugger) wrap or replace each expression as the parser builds it.</summary>
    public interface CodeInjector
    {
        /// <summary>The expression to put in the tree in place of the one just parsed (often a wrapper around it).</summary>
        Expression inject(Expression exp);

        /// <summary>Process a template rule once its body is compiled; by default nothing is done.</summary>
        void process(instruct.TemplateRule rule)
        {
        }

        /// <summary>Process a compiled query once its body is compiled; by default nothing is done.</summary>
        void process(query.XQueryExpression query)
        {
        }
    }
}
