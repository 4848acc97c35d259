/*
 * Pairs a Posture with a Sweep as one immutable value, compared and hashed on both parts so it can
 * serve as a key or be checked against the shared constants for common pairs.
 */
namespace Saxon.Eej.ee.stream
{
    public class PostureAndSweep
    {
        public static readonly PostureAndSweep ROAMING_AND_FREE_RANGING =
            new PostureAndSweep(Posture.ROAMING, Sweep.FREE_RANGING);

        public static readonly PostureAndSweep GROUNDED_AND_MOTIONLESS =
            new PostureAndSweep(Posture.GROUNDED, Sweep.MOTIONLESS);

        public static readonly PostureAndSweep CLIMBING_AND_MOTIONLESS =
            new PostureAndSweep(Posture.CLIMBING, Sweep.MOTIONLESS);

        private readonly Posture posture;
        private readonly Sweep sweep;

        public PostureAndSweep(Posture posture, Sweep sweep)
        {
            this.posture = posture;
            this.sweep = sweep;
        }

        public Posture getPosture()
        {
            return posture;
        }

        public Sweep getSweep()
        {
            return sweep;
        }

        public override int GetHashCode()
        {
            // Shifting the posture hash left by 16 bits before the XOR makes swapped or equal
            // hashes unlikely to collide or cancel to zero.
            return (posture.GetHashCode() << 16) ^ sweep.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a PostureAndSweep, null included, is unequal; otherwise both
            // the posture and the sweep must match by Equals.
            if (obj is PostureAndSweep)
            {
                if (((PostureAndSweep)obj).posture.Equals(posture))
                {
                    return ((PostureAndSweep)obj).sweep.Equals(sweep);
                }
            }
            return false;
        }

        public override string ToString()
        {
            return posture.ToString() + " and " + sweep.ToString();
        }
    }
}
