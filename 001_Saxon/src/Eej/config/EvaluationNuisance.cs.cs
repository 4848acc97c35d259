using System.Runtime.CompilerServices;
using Saxon.Impl.Helpers;
using Saxon.Hej.@event;
using Saxon.Hej.str;
using Saxon.Hej.s9api;
using Saxon.Hej.z;

namespace Saxon.Eej.config
{
    /// <summary>
    /// This Receiver is a nuisance: it deliberately mutilates the output as an inducement to buy a Saxon licence
    /// </summary>

    public class EvaluationNuisance : ProxyReceiver
    {

        public EvaluationNuisance(Receiver next) : base(next)
        {
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            // The extra 20 is only starting capacity; the builder grows if more asterisks are
            // needed.
            UnicodeBuilder b = new UnicodeBuilder(chars.length32() + 20);
            IntIterator it = chars.codePoints();
            int i = 0;
            while (it.hasNext())
            {
                b.append(it.next());
                // Adds an asterisk after every tenth code point, counting from the start of this
                // call only. For example, 25 code points give asterisks after the 10th and 20th,
                // so 27 come out. Text shorter than ten code points passes through unchanged.
                if (i++ % 10 == 9)
                {
                    b.append('*');
                }
            }
            // The altered text goes downstream with the original location and properties.
            base.characters(b.toUnicodeString(), locationId, properties);
        }

    }

}
