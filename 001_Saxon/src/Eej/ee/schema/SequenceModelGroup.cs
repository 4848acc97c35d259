using System;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// This class represents an xs:sequence;
    /// The class is used both for model group definitions (xs:group) which contain an xs:sequence child,
    /// and for direct references to xs:sequence occurring in content model expressions.
    /// </summary>

    public class SequenceModelGroup : ModelGroup
    {

        /// <summary>
        /// A sequence is emptiable only if every particle in it is. An empty sequence is emptiable.
        /// </summary>
        public override bool isEmptiable()
        {
            foreach (Particle p in contentModel)
            {
                if (!p.isEmptiable())
                {
                    return false;
                }
            }
            return true;
        }

        public override bool isPointless(ModelGroup container)
        {
            // A sequence with zero or one particle, or one nested directly in another sequence,
            // adds no structure of its own.
            return contentModel.Count == 0 || contentModel.Count == 1 || container is SequenceModelGroup;
        }

        public override bool validate(SchemaCompiler compiler) {
            // This error is checked before the base validation runs, and the method returns false
            // straight away.
            if (containsAll(false)) {
                compiler.error("An <xs:sequence> model group must not contain an <xs:all> model group", this);
                return false;
            }
            return base.validate(compiler);
        }

        public override String getCompositorName()
        {
            return "sequence";
        }

    }
}
