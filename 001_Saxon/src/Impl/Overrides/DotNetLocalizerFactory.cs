using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.om;

namespace Saxon.Impl.Overrides;

/// <summary>
/// This class is <see cref="LocalizerFactory"/> that returns a <see cref="Numberer"/> that uses the International
/// Components for Unicode (ICU).
/// </summary>
public class DotNetLocalizerFactory : LocalizerFactory
{
    private Configuration config;

    /// <summary>
    /// Create the factory.
    /// </summary>
    /// <param name="config">The configuration supplying the default language and country</param>
    public DotNetLocalizerFactory(Configuration config)
    {
        this.config = config;
    }
    
    /// <summary>
    /// Get a localizer capable of formatting numbers and date/time values for a given language
    /// </summary>
    /// <param name="language">ISO language code.</param>
    /// <param name="country">ISO country code.</param>
    /// <returns>the requested localizer.</returns>
    public override Numberer getNumberer(string language, string country)
    {
        // A null language or country falls back to the configuration's default, so callers may
        // pass either as null. Each call builds a new LocalNumberer.
        return new LocalNumberer(language ?? config.getDefaultLanguage(), country ?? config.getDefaultCountry());
    }
}
