using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// A FieldWatch watches within a selected elment for the descendant element or
    /// attribute matching the constraint's field xpath, and notifies its parent
    /// selector watch when the value of the field is determined.
    /// 
    /// <para>A field watch only exists when there is a selected element within 
    /// the scope of its parent selector. Since the parent selector has only one
    /// level (because the XSD constraint does not allow paths within a selector),
    /// this already implies the existance of a selected element in the scope of
    /// the selector.</para>
    /// 
    /// </summary>
    public class FieldWatch : PatternWatch
    {
        private readonly SelectorWatch parentWatch;

        private readonly AtomicSequence[] currentRow;

        private readonly int column;

        public FieldWatch(SelectorWatch parentWatch,
                          Pattern selection,
                          AtomicSequence[] currentRow,
                          int column)
        {
            this.parentWatch = parentWatch;
            setSelection(selection);
            this.currentRow = currentRow;
            this.column = column;
        }

        /// <summary>
        /// A new checker is created for each selected element, so no buffer, depth or type state is
        /// shared between field matches.
        /// </summary>
        public override FieldChecker startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            FieldChecker checker = new FieldChecker(parentWatch, getSelection(), currentRow, column);
            checker.setPipelineConfiguration(getPipelineConfiguration());
            // The namespace resolver is handed over here because QName-valued fields must be
            // resolved in the context of the watched element.
            checker.setNamespaceResolver(getNamespaceResolver());
            return checker;
        }

        /// <summary>
        /// Nothing to do here: the checker records its own value when the element ends.
        /// </summary>
        public override void endSelectedParentNode(Location locationId)
        {
        }

        /// <summary>
        /// Attributes are handled as single items, so a throwaway checker is built only to convert
        /// the value and record it.
        /// </summary>
        public override void processItem(Item item)
        {
            FieldChecker checker = new FieldChecker(parentWatch, getSelection(), currentRow, column);
            checker.setPipelineConfiguration(getPipelineConfiguration());
            checker.setNamespaceResolver(getNamespaceResolver());
            checker.notifySelectedAttribute((FleetingNode)item, Loc.NONE);
        }
    }
}
