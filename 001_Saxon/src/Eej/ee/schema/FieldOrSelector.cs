using Saxon.Hej.om;
using Saxon.Hej.expr;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.serialize;
using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// An immutable object representing a field or selector
    /// in an identity constraint.<p>
    /// A Field or Selector is, in effect, a compiled XPath expression. It can
    /// be interpreted in two ways: as an XPath value expression or as a match
    /// pattern. As in the case of match patterns (XSLT 3.0), we support this
    /// by compiling a match pattern string once and for all at compile-time;
    /// when this match pattern is used as an equality comparison (to enumerate
    /// nodes that satisfy the pattern at run-time), we actually evaluate the
    /// corresponding value expression. This means that we rely on the two XPath
    /// compilations handling the value/match distinction in exactly the same
    /// way. In particular, atomization of untyped schema elements can only
    /// proceed if the element is not schema-valid and not nillable. (Allegedly).
    /// </summary>

    public abstract class FieldOrSelector : SchemaStructure {
        /// <summary>
        /// Source text of the expression, kept with the compiled pattern and expression.
        /// </summary>
        private string xpath;
        protected internal Expression selectExpression;
        /// <summary>
        /// The compiled pattern and the select expression come from the same text and must agree on
        /// how they treat typed and untyped nodes.
        /// </summary>
        private Pattern selection;
        private NamespaceResolver namespaceContext;
        /// <summary>
        /// Default namespace for unprefixed names in the XPath, taken from xpathDefaultNamespace.
        /// </summary>
        private NamespaceUri xpathDefaultNamespace;

        public string getXPath()
        {
            return xpath;
        }

        public Pattern getSelection()
        {
            return selection;
        }

        public Expression getSelectExpression()
        {
            return selectExpression;
        }

        public void setXPath(string xpath)
        {
            this.xpath = xpath;
        }

        public void setSelection(Pattern selection)
        {
            this.selection = selection;
        }

        public void setSelectExpression(Expression selectExpression)
        {
            this.selectExpression = selectExpression;
        }

        public void setNamespaceContext(NamespaceResolver resolver)
        {
            namespaceContext = resolver;
        }

        public NamespaceResolver getNamespaceContext()
        {
            return namespaceContext;
        }

        public void setXPathDefaultNamespace(NamespaceUri uri)
        {
            xpathDefaultNamespace = uri;
        }

        public NamespaceUri getXPathDefaultNamespace()
        {
            return xpathDefaultNamespace;
        }
    }
}
