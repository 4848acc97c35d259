using Saxon.Hej.expr;

namespace Saxon.Eej.ee.trans
{


    /// <summary>
    /// A characteristic of a node. The main characteristic is the node kind, but it may
    /// also include things such as whether the item has a specific named attribute, or whether
    /// its string-value matches a given regex
    /// </summary>
    public abstract class Characteristic {

        /// <summary>
        /// This is the slot where the characteristic's evaluated value is kept; it is assigned
        /// through setSlotNumber.
        /// </summary>
        internal int slotNumber;

        public Characteristic() {
        }

        public abstract object evaluate(XPathContext context);

        public int getSlotNumber() {
            return slotNumber;
        }

        public void setSlotNumber(int slotNumber) {
            this.slotNumber = slotNumber;
        }
    }
}
