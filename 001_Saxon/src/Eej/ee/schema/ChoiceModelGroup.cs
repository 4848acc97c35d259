using Saxon.Hej.expr.parser;
using Saxon.Hej.type;


namespace Saxon.Eej.ee.schema
{
    /**
     * A model group of compositor "choice"
     */

    public class ChoiceModelGroup : ModelGroup
    {
        /**
         * Ask whether the content model is emptiable, that is, if it can match an empty sequence
         *
         * @return true if the model can match an empty sequence
         */

        public override bool isEmptiable()
        {
            // A choice is emptiable when any one branch can match the empty sequence. An empty
            // choice has no branch, so it is not emptiable.
            foreach (Particle p in contentModel)
            {
                if (p.isEmptiable())
                {
                    return true;
                }
            }
            return false;
        }

        /**
         * Determine whether this (a model group that has passed particle restriction checking)
         * is pointless relative to a containing model group which is expected to have the same
         * emptiability and matching particle. Note that matching can take into account
         * minOccurs and maxOccurs values that differ between the two.
         *
         * @param container the containing model group, or null in the case of a group that appears
         *                  directly as an occurrence in the type definition
         * @return true if this group is pointless
         */

        public override bool isPointless(ModelGroup container)
        {
            // With zero or one branch the choice adds nothing, and a choice nested directly in a
            // choice can be merged into its parent.
            return (contentModel.Count == 0 || contentModel.Count == 1 || container is ChoiceModelGroup);
        }

        /**
         * Mark vulnerable sub-particles. A sub-particle is vulnerable if peer particles in a repeating
         * choice or all group could be mistaken for one another when consuming the content of an element
         *
         * @param isRepeatable true if this model group can occur multiple times
         */

        public override void markVulnerableSubParticles(bool isRepeatable)
        {
            // When the choice repeats, every branch may follow any other, so each branch is marked
            // as vulnerable.
            if (isRepeatable)
            {
                foreach (Particle p in contentModel)
                {
                    p.setVulnerable(true);
                }
            }
            // we now ignore the isRepeating flag
            foreach (Particle p in contentModel)
            {
                // Nested groups are always searched for vulnerable particles, whether or not this
                // group repeats.
                if (p is ModelGroupParticle)
                {
                    p.markVulnerableSubParticles();
                }
            }
        }

        /**
         * Validate the model group against the consistency rules
         * @param compiler the Schema compiler
         * */

        public override bool validate(SchemaCompiler compiler)
        {
            // An xs:all group is not allowed anywhere inside a choice; this check runs before the
            // general model group checks.
            if (containsAll(false))
            {
                compiler.error("An <xs:choice> model group must not contain an <xs:all> model group", this);
                return false;
            }
            return base.validate(compiler);
        }

        /**
         * Get the name of the compositor, for display diagnostics
         *
         * @return the name of the compositor
         */

        public override string getCompositorName()
        {
            return "choice";
        }
    }
}
