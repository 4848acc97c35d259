using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// This class represents a unique constraint in a schema
    /// </summary>

    public class Unique : IdentityConstraint
    {

        /// <summary>
        /// Differs from other identity constraints only in the category name it reports.
        /// </summary>
        public override string getConstraintCategory()
        {
            return "unique";
        }
    }

}
