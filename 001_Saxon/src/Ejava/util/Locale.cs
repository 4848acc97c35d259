namespace Saxon.Ejava.util
{
    /// <summary>
    /// A language, with an optional country and variant.
    /// </summary>
    public sealed class Locale
    {
        private readonly string language;
        private readonly string country;
        private readonly string variant;

        public Locale(string language, string country, string variant)
        {
            this.language = language.ToLowerInvariant();
            this.country = country.ToUpperInvariant();
            this.variant = variant;
        }

        /// <summary>
        /// The parts joined by underscores, for example "en", "en_US" or "en_US_POSIX"; an empty
        /// country between a language and a variant leaves a double underscore ("de__POSIX").
        /// </summary>
        public override string ToString()
        {
            if (variant.Length > 0)
            {
                return language + "_" + country + "_" + variant;
            }
            return country.Length > 0 ? language + "_" + country : language;
        }
    }
}
