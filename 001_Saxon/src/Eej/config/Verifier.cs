/*
 * Verifies Saxon license files and keys, and answers feature queries from them. License text is
 * parsed into name/value properties. Its signature is checked by the abstract verify or verify2
 * that a subclass supplies. It is then checked against a serial list, its expiry date and the
 * release dates of this build. The primary license is loaded lazily through loadPrimaryLicense,
 * which calls the subclass's loadLicense(Configuration); the status field records the outcome so a
 * failure is not retried. Secondary licenses are stored under integer handles returned by
 * registerSecondaryLicense and are queried with isFeatureAllowedBySecondaryLicense.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Saxon.Ejava.io;
using Saxon.Ejava.lang;
using Saxon.Eej.trans;
using Saxon.Hej;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.config
{
    public abstract class Verifier
    {
        private const bool DISABLED = false;

        private const int MS_A_DAY = 86400000;

        /// <summary>
        /// configure checks this string with Contains against each license's Serial feature, and a
        /// match rejects the license with code 1.
        /// </summary>
        private static String blacklist = "A012673"; // cancelled licenses

        /// <summary>
        /// Set by setPrimaryLicense, loadLicense(string) or supplyLicenseKey, and reset to null
        /// whenever status becomes UNAVAILABLE.
        /// </summary>
        private License primaryLicense = null;

        /// <summary>
        /// Starts as UNREAD and moves to AVAILABLE or UNAVAILABLE. Once it is UNAVAILABLE,
        /// loadPrimaryLicense throws on every call without reading the license again.
        /// </summary>
        protected internal int status = UNREAD;

        private const int UNREAD = 0;

        private const int AVAILABLE = 1;

        private const int UNAVAILABLE = 2;

        /// <summary>
        /// Holds secondary licenses keyed by the handle that registerSecondaryLicense returns;
        /// reads and writes happen under lock(this).
        /// </summary>
        private readonly Saxon.Hej.z.IntHashMap<License> secondaryLicenses = new Saxon.Hej.z.IntHashMap<License>();

        protected internal const string LICENSE_FILE_NAME = "saxon-license.lic";

        internal Verifier()
        {
        }

        protected internal void setPrimaryLicense(License license)
        {
            primaryLicense = license;
        }

        protected internal License getPrimaryLicense()
        {
            return primaryLicense;
        }

        protected internal abstract void loadLicense(Configuration config);

        /// <summary>
        /// Check data/signature pair.
        /// This uses the old PKCS#1 signature (SHA1) and should no longer be
        /// be required after all current licences have expired.
        /// </summary>
        /// <param name="data">the signed data</param>
        /// <param name="signature">its signature</param>
        /// <returns>the verification result</returns>
        protected internal abstract bool verify(String data, String signature);

        /// <summary>
        /// Check data/signature pair.
        /// </summary>
        /// <param name="data">the signed data</param>
        /// <param name="signature">its signature</param>
        /// <returns>the verification result</returns>
        protected internal abstract bool verify2(String data, String signature);

        /// <summary>
        /// Expiry messages appear only when 1 to 29 days are left. A daysLeft of 0, as for an OEM
        /// or non-expiring license, prints nothing. If no license can be loaded, the exception from
        /// loadPrimaryLicense propagates.
        /// </summary>
        internal void displayLicenseMessage(Configuration config)
        {
            loadPrimaryLicense(config);
            if (config.isTiming())
            {
                config.getLogger().info("Using license serial number " + getSerialNumber());
            }
            if (!config.getConfigurationProperty(Saxon.Hej.lib.Feature<bool>.SUPPRESS_EVALUATION_EXPIRY_WARNING))
            {
                int daysLeft = primaryLicense.daysLeft();
                if (daysLeft == 1)
                {
                    config.getLogger().info("****** Saxon license expires tomorrow! ******");
                }
                else if (daysLeft > 0 && daysLeft < 30)
                {
                    config.getLogger().info("Saxon license expires in " + daysLeft + " days");
                }
            }
        }

        /// <summary>
        /// Get the value of a license feature
        /// </summary>
        /// <param name="name">The name of the desired feature</param>
        /// <param name="config">The Saxon configuration</param>
        /// <returns>The feature value, as a string.  Return null if the
        /// feature is not present in the license.</returns>
        public string getFeature(string name, Configuration config)
        {
            // Returns null for a name the license lacks; a LicenseException from loading
            // propagates to the caller.
            loadPrimaryLicense(config);
            return primaryLicense.getFeature(name);
        }

        /// <summary>
        /// Get the license features as properties
        /// </summary>
        /// <param name="config">The Saxon configuration</param>
        /// <returns>The properties, or null if there are none (no license, or no features)</returns>
        public Saxon.Ejava.util.Properties getLicenseFeatures(Configuration config)
        {
            loadPrimaryLicense(config);
            // getProperties returns a copy, so callers cannot alter the license's own properties.
            return primaryLicense.getProperties();
        }

        /// <summary>
        /// This method takes no lock. loadLicense(Configuration) runs only while status is UNREAD.
        /// A LicenseException from it sets status to UNAVAILABLE before being rethrown, so every
        /// later call fails at once with code 3.
        /// </summary>
        internal void loadPrimaryLicense(Configuration config)
        {
            if (status == UNAVAILABLE)
            {
                throw new LicenseException("Saxon license disabled", 3);
            }
            if (status == UNREAD)
            {
                try
                {
                    loadLicense(config);
                    status = AVAILABLE;
                }
                catch (LicenseException)
                {
                    primaryLicense = null;
                    status = UNAVAILABLE;
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads the primary license from a path or a file: URI, replacing any current one. IO,
        /// access and URI-format failures mark licensing unavailable and are rethrown as a
        /// LicenseException with code 5 if the file existed, or 3 if it did not.
        /// </summary>
        internal void loadLicense(string filename)
        {
            lock (this)
            {
                Stream @is;
                // This stays false if the failure happens before the existence test, which makes
                // the error code 3 (not found).
                bool exists = false;
                try
                {
                    if (filename.StartsWith("file:"))
                    {
                        // A file: URI is converted to a plain path before the existence test and
                        // the open.
                        filename = new Saxon.Ejava.io.File(new Uri(filename, UriKind.RelativeOrAbsolute)).getPath();
                    }
                    // The existence test comes before opening the file, so a missing file reports
                    // code 3 (not found) and an unreadable one reports code 5.
                    exists = new Saxon.Ejava.io.File(filename).exists();
                    @is = System.IO.File.OpenRead(filename);
                    primaryLicense = readLicenseFile(@is);
                    status = AVAILABLE;
                    @is.Close();
                }
                catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException || e is UriFormatException)
                {
                    primaryLicense = null;
                    status = UNAVAILABLE;
                    throw new LicenseException("Failed to read license file " + filename, exists ? 5 : 3);
                }
            }
        }

        /// <summary>
        /// Decodes a base64 key, validates it as an embedded license and stores it under a new
        /// handle. The handle starts as the key's string hash masked to 18 bits (0 to 262143) and
        /// is incremented past any handle already in use: if the masked hash is 5 and 5 is taken,
        /// the handle is 6. String hashes vary between .NET processes, so a handle means something
        /// only within one run.
        /// </summary>
        internal int registerSecondaryLicense(string dmk)
        {
            lock (this)
            {
                try
                {
                    Base64BinaryValue bin = new Base64BinaryValue(Saxon.Hej.str.StringView.of(dmk).tidy());
                    Stream s = new MemoryStream(bin.getBinaryValue());
                    License lic = configure(new StreamReader(s, System.Text.Encoding.UTF8), true);
                    int license = dmk.GetHashCode() & 0x3ffff;
                    while (secondaryLicenses.get(license) != null)
                    {
                        // in the unlikely event of a hash collision, try another integer
                        license++;
                    }
                    secondaryLicenses.put(license, lic);
                    return license;
                }
                catch (XPathException e)
                {
                    throw new LicenseException(e.Message, 2);
                }
            }
        }

        /// <summary>
        /// After this call, loadPrimaryLicense throws on every call.
        /// </summary>
        internal void disableLicensing()
        {
            primaryLicense = null;
            status = UNAVAILABLE;
        }

        /// <summary>
        /// An unknown handle gives false. Codes 2, 4 and 1 require the matching feature to equal
        /// exactly "yes". Code 8 is allowed for any registered license, and any other code is
        /// refused.
        /// </summary>
        internal bool isFeatureAllowedBySecondaryLicense(int license, int feature)
        {
            lock (this)
            {
                License lic = secondaryLicenses.get(license);
                if (lic == null)
                {
                    return false;
                }
                switch (feature)
                {
                    case 2: {
                            return "yes".Equals(lic.getFeature("SAT"));
                        }

                    case 4: {
                            return "yes".Equals(lic.getFeature("SAQ"));
                        }

                    case 1: {
                            return "yes".Equals(lic.getFeature("SAV"));
                        }

                    case 8:
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Reads the stream as UTF-8 and does not close it; loadLicense(string) closes it after
        /// parsing.
        /// </summary>
        protected internal License readLicenseFile(Stream @is)
        {
            return configure(new StreamReader(@is, System.Text.Encoding.UTF8), false);
        }

        /// <summary>
        /// Accepts only a license whose Company feature starts with "OEM", even when its signature
        /// is valid. On rejection the primary license is cleared and status is set to UNAVAILABLE
        /// before the exception. Failures raised inside configure propagate without changing
        /// status.
        /// </summary>
        internal void supplyLicenseKey(TextReader reader)
        {
            lock (this)
            {
                License lic = configure(reader, false);
                string company = lic.getFeature("Company");
                if (company == null || !company.StartsWith("OEM"))
                {
                    primaryLicense = null;
                    status = UNAVAILABLE;
                    throw new IllegalArgumentException("License key supplied is not a valid OEM license key");
                }
                primaryLicense = lic;
                status = AVAILABLE;
            }
        }

        /// <summary>
        /// Parses a properties-style license and rejects it unless the signature verifies and the
        /// serial, expiry, upgrade and maintenance checks pass. Every pair goes into the
        /// properties. The signed text leaves out the Signature and Signature2024 lines and is
        /// rebuilt as trimmed name=value lines in file order: "Serial = X" then "Company=Y" gives
        /// "Serial=X\nCompany=Y\n". The embedded flag changes only the wording of messages.
        /// </summary>
        private License configure(TextReader reader, bool embedded)
        {
            License lic;
            TextReader userIs = makeLineReader(reader);
            try
            {
                string line;
                StringBuilder contents = new StringBuilder(80);
                Saxon.Ejava.util.Properties p = new Saxon.Ejava.util.Properties();
                lic = new License(p);
                string signature = "";
                string signature2 = "";
                while ((line = readLine(userIs)) != null)
                {
                    // Lines whose first non-blank character is # or ! are skipped.
                    if (line.Trim().IndexOf('#') == 0 || line.Trim().IndexOf('!') == 0)
                    {
                        // it is a comment line
                    }
                    else
                    {
                        int delim = line.IndexOf('=');
                        string name;
                        string value;
                        // A line with no '=', or one starting with '=', becomes a whole name with
                        // an empty value. A blank line gives an empty name and is dropped.
                        if (delim > 0)
                        {
                            name = line.Substring(0, delim).Trim();
                            value = line.Substring(++delim).Trim();
                        }
                        else
                        {
                            name = line.Trim();
                            value = "";
                        }
                        if (name.Length != 0)
                        {
                            p.setProperty(name, value);
                            if ("Signature2024".Equals(name))
                            {
                                signature2 = value;
                            }
                            else if ("Signature".Equals(name))
                            {
                                signature = value;
                            }
                            else
                            {
                                contents.append(name).append('=').append(value).append('\n');
                            }
                        }
                    }
                }
                bool valid;
                // Signature2024 is checked first. If verify2 throws, the older check runs over the
                // content with the Signature2024 line appended, so that signature is covered too.
                if (signature2.Length != 0)
                {
                    bool v;
                    try
                    {
                        v = verify2(contents.ToString(), signature2);
                    }
                    catch (Exception e)
                    {
                        // fallback to old signature
                        contents.append("Signature2024=").append(signature2).append('\n');
                        v = verify(contents.ToString(), signature);
                    }
                    valid = v;
                }
                else
                {
                    valid = verify(contents.ToString(), signature);
                }
                string desc = embedded ? "embedded license" : "license file";
                if (!valid)
                {
                    throw new LicenseException("Invalid " + desc + " found", 2);
                }
                string serial = lic.getFeature("Serial");
                desc = desc + " (serial number " + serial + ")";

                if (blacklist.Contains(serial))
                {
                    throw new LicenseException("The " + desc + " has been disabled because of a data breach", 1);
                }

                // daysLeft itself may throw (see License.daysLeft). A negative result is handled
                // by range. An evaluation license, or any value below -45, is rejected. Values
                // from -16 to -45 print a warning and sleep 2 seconds per day, so -20 sleeps 40
                // seconds. Values from -1 to -15 only print a warning.
                int daysLeft = lic.daysLeft();
                if (daysLeft < 0)
                {

                    string trial = p.getProperty("Evaluation");
                    if ("yes".Equals(trial) || daysLeft < -45)
                    {
                        lic.clearFeatures();
                        throw new LicenseException("The " + desc + " has expired", 1);
                    }
                    if (daysLeft < -15)
                    {
                        Console.Error.WriteLine("Saxon " + desc + " has expired. \n*** You are using the software without lawful authority. ***" +
                                                "\nYou must obtain a new license immediately; meanwhile a delay of " + (Math.Abs(daysLeft) * 2) + " seconds will be imposed. This delay will increase every day.");
                        try
                        {
                            Thread.sleep(Math.Abs(daysLeft) * 2000);
                        }
                        catch (System.Threading.ThreadInterruptedException) {
                            throw new LicenseException("Saxon license " + desc + " has expired", 1);
                        }
                    }
                    else
                    {
                        Console.Error.WriteLine("Saxon " + desc + " has expired. \n*** You are using the software without lawful authority. ***" +
                                                "\nYou must obtain a new license immediately.");
                    }
                }

                // Only the first 10 characters of Issued are used, with Z appended as the
                // timezone. A shorter value makes Substring throw, and an unparsable date becomes
                // code 2 through the XPathException handler.
                DateValue issued = DateValue.parseDate(p.getProperty("Issued").Substring(0,10) + "Z");
                DateValue softwareRelease = DateValue.parseDate(Saxon.Hej.Version.getMajorReleaseDate() + "Z");
                string upgradeDays = p.getProperty("UpgradeDays");
                // By default a license covers a major release dated up to 366 days after issue.
                // For example, a license issued 400 days before this build's major release date is
                // rejected unless UpgradeDays is at least 400.
                int upgradeInterval = 366;
                if (upgradeDays != null)
                {
                    upgradeInterval = Utils.ParseInt(upgradeDays.Trim());
                }
                if (softwareRelease.subtract(issued, null).getLengthInSeconds() > 86400 * upgradeInterval)
                {
                    throw new LicenseException("The " + desc + " does not cover upgrade to this Saxon version", 1);
                }

                DateValue maintRelease = DateValue.parseDate(Saxon.Hej.Version.getReleaseDate() + "Z");
                string maintDays = p.getProperty("MaintenanceDays");
                // The maintenance allowance defaults to the upgrade allowance, including any value
                // taken from UpgradeDays, and is measured against this build's own release date.
                int maintInterval = upgradeInterval;
                if (maintDays != null)
                {
                    maintInterval = Utils.ParseInt(maintDays.Trim());
                }
                if (maintRelease.subtract(issued, null).getLengthInSeconds() > 86400 * maintInterval)
                {
                    throw new LicenseException("The " + desc + " does not cover this Saxon maintenance release", 1);
                }


            }
            catch (UnsupportedEncodingException err)
            {
                // Each failure kind maps to a code: encoding and date problems give 2, read errors
                // give 3.
                throw new LicenseException("License file uses windows-1252, which is an unsupported encoding", 2);
            }
            catch (System.IO.IOException io)
            {
                throw new LicenseException(io.Message, 3);
            }
            catch (XPathException err)
            {
                throw new LicenseException("Invalid date in license file", 2);
            }
            return lic;
        }

        /// <summary>
        /// Returns the reader unchanged. configure reads lines through it with readLine, which
        /// yields null at end of input.
        /// </summary>
        TextReader makeLineReader(TextReader reader)
        {
            return reader;
        }

        static string readLine(TextReader reader)
        {
            return reader.ReadLine();
        }

        /// <summary>
        /// Assumes a primary license is present; displayLicenseMessage calls loadPrimaryLicense
        /// before using this.
        /// </summary>
        internal string getSerialNumber()
        {
            return primaryLicense.getFeature("Serial");
        }

        /// <summary>
        /// Convert.FromHexString maps each pair of hex digits to one byte, so "0aFF" gives {0x0A,
        /// 0xFF}. An odd length or a non-hex character throws FormatException.
        /// </summary>
        protected internal static byte[] convertHexToBinary(string hex)
        {
            return Convert.FromHexString(hex);
        }

        /// <summary>
        /// Wraps the properties parsed from one license. clearFeatures empties them in place, after
        /// which every feature lookup returns null.
        /// </summary>
        protected internal class License
        {

            protected internal readonly Saxon.Ejava.util.Properties features;

            public License(Saxon.Ejava.util.Properties features)
            {
                this.features = features;
            }

            /// <summary>
            /// Ask when this license expires
            /// </summary>
            /// <returns>days remaining.<br/>
            /// 0 for OEM copy<br/>
            /// -1 for perpetual license<br/>
            /// </returns>
            internal int daysLeft()
            {
                // The checks run in order: an OEM Company gives 0, a missing Expiration gives -1,
                // and a blank or "never" expiry gives 0, all before any date parsing. Otherwise
                // the result is 1 plus the whole days left, truncated toward zero, so 2.5 days
                // left gives 3.
                string company = features.getProperty("Company");
                if (company != null && company.StartsWith("OEM"))
                {
                    return 0;
                }
                string expiry = features.getProperty("Expiration");
                if (expiry == null)
                {
                    return -1;
                }
                if (expiry.Trim().Length == 0 || expiry.Contains("never"))
                {
                    return 0;
                }
                try
                {
                    string trial = features.getProperty("Evaluation");
                    long now = Ejava.lang.System.currentTimeMillis();
                    long expires = (long)DateValue.parseDate(expiry).toDateTime().secondsSinceEpoch() * 1000L;
                    long msLeft = expires - now;

                    // The test is true when the number of whole 5-minute intervals left is a
                    // multiple of 151. For example, 45,300,000 ms left is 151 intervals and
                    // triggers it, and so does anything under 5 minutes, which is 0 intervals.
                    if ("yes".Equals(trial) && (msLeft / (5 * 60 * 1000)) % 151 == 0)
                    {
                        // Something odd done with expiry dates on evaluation licences, we've seen it before.
                        // Check again occasionally: once every 151 intervals of 5 minutes
                        clearFeatures();
                        throw new LicenseException("Evaluation license temporarily suspended: please try again later", 1);
                    }
                    return 1 + (int)(msLeft / MS_A_DAY);
                }
                catch (XPathException e)
                {
                    // An unparsable Expiration clears the features and is reported with code 2.
                    clearFeatures();
                    throw new LicenseException("Invalid expiry date found in license (serial " + getFeature("Serial") + ')',
                                               2);
                }
            }

            public string getFeature(string name)
            {
                lock (this)
                {
                    // Returns null when the name is absent or the features have been cleared.
                    return features.getProperty(name);
                }
            }
            public void clearFeatures()
            {
                if (features != null)
                {
                    features.clear();
                }
            }

            /// <summary>
            /// Copies into a new Properties object, so changes to the result leave the license
            /// untouched.
            /// </summary>
            public Saxon.Ejava.util.Properties getProperties()
            {
                Saxon.Ejava.util.Properties props = new Saxon.Ejava.util.Properties();
                props.putAll(features);
                return props;
            }
        }
    }
}
