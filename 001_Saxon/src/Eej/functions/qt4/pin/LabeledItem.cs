using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4.pin
{
    /// <summary>
    /// A LabeledItem is an item (typically a sequence of nodes) combined with a label value provided
    /// by a Label Extraction Callback function, which is a function defined by the user code;
    /// the LabeledItem is passed to the Accumulator Initial Value Callback and is written to the
    /// output feed only if the Accumulator Acceptance Callback returns true.
    /// </summary>
    public interface LabeledItem : Item
    {
        /// <summary>
        /// Returns the item without its label.
        /// </summary>
        Item getSubject();
    }
}
