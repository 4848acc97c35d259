using Saxon.Ejava.lang;

namespace Saxon.Ejava.util
{
    /// <summary>
    /// Null checks on arguments.
    /// </summary>
    public static class Objects
    {
        /// <summary>
        /// Returns obj, or throws NullPointerException if it is null.
        /// </summary>
        public static T requireNonNull<T>(T obj)
        {
            if (obj == null)
            {
                throw new NullPointerException();
            }
            return obj;
        }

        /// <summary>
        /// Returns obj if it is not null, otherwise defaultObj, which must not be null.
        /// </summary>
        public static T requireNonNullElse<T>(T obj, T defaultObj)
        {
            return obj != null ? obj : requireNonNull(defaultObj);
        }
    }
}
