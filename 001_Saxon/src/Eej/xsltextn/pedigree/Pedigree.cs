/*
 * Records where a value sits: its container, plus either a map key or a 0-based array index,
 * depending on which constructor was used.
 */
using Saxon.Hej.om;
using Saxon.Hej.value;
using Saxon.Eej.functions.qt4.pin;

namespace Saxon.Eej.xsltextn.pedigree
{
    public class Pedigree
    {
        public static readonly Pedigree PEDIGREE_ROOT = new Pedigree(null, (AtomicValue)null);

        private readonly LabeledItem container;
        private AtomicValue key;
        /// <summary>
        /// This stays -1 when the pedigree is built with a key, and key stays null when it is built
        /// with an index; PEDIGREE_ROOT has a null container.
        /// </summary>
        private int index = -1;

        public Pedigree(LabeledItem container, AtomicValue key)
        {
            this.container = container;
            this.key = key;
        }

        public Pedigree(LabeledItem container, int index)
        {
            this.container = container;
            this.index = index;
        }

        public LabeledItem getContainer() => container;

        public int getIndex() => index;

        public AtomicValue getKey() => key;
    }
}
