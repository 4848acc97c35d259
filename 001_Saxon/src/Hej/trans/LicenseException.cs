using Saxon.Ejava.lang;

namespace Saxon.Hej.trans
{
    /// <summary>
    /// Thrown when a licensed feature cannot be used: no license was found, or the license is
    /// invalid, expired or does not cover the feature. The reason code says which, so callers
    /// can tell a missing license from a bad one.
    /// </summary>
    public class LicenseException : Throwable
    {
        private readonly int reason;

        public LicenseException(string message, int reason) : base(message)
        {
            this.reason = reason;
        }

        public int getReason()
        {
            return reason;
        }
    }
}
