using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// Interface representing a schema component that can have a value constraint
    /// </summary>
    public interface ComponentWithValueConstraint
    {

        /// <summary>
        /// Returns null when the component has neither a fixed nor a default value.
        /// </summary>
        ValueConstraint getValueConstraint();

        /// <summary>
        /// Set the value constraint (creating a new one if there is no value constraint at present)
        /// </summary>
        /// <param name="vc"></param>

        void setValueConstraint(ValueConstraint vc);

        /// <summary>
        /// Get the fixed value constraint, if there is one
        /// </summary>
        /// <returns></returns>

        ValueConstraint getFixedValueConstraint();

        /// <summary>
        /// Get the default value constraint, if there is one
        /// </summary>
        /// <returns></returns>
        ValueConstraint getDefaultValueConstraint();

        /// <summary>
        /// Create a closure that gets the value constraint as an atomic value
        /// </summary>
        /// <param name="att"></param>
        /// <returns></returns>
        Sequence getValueConstraintAsFunction(ComponentWithValueConstraint att);

        /// <summary>
        /// Returns the value of the 'fixed' constraint as a string,
        /// or null if no 'fixed' constraint is present
        /// </summary>
        /// <returns></returns>
        UnicodeString getFixedValueLexicalForm();

        /// <summary>
        /// Get the value of the 'fixed' constraint as an atomic value,
        /// or null if no 'fixed' constraint is present
        /// </summary>
        /// <returns></returns>

        AtomicSequence getFixedValue();

        /// <summary>
        /// Returns the value of the 'default' constraint as a string,
        /// or null if no 'default' constraint is present
        /// </summary>
        /// <returns></returns>

        UnicodeString getDefaultValueLexicalForm();

        /// <summary>
        /// Returns the value of the 'default' constraint as an atomic value,
        /// or null if no 'default' constraint is present
        /// </summary>
        /// <returns></returns>

        AtomicSequence getDefaultValue();

        /// <summary>
        /// Get the namespace resolver for the lexical form, so it can be converted to
        /// an atomic value
        /// </summary>
        /// <returns></returns>

        NamespaceResolver getNamespaceResolver();
    }
}
