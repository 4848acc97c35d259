using System.IO;
using Saxon.Hej.trans;
using Xunit;
using Verifier = Saxon.Impl.Overrides.Verifier;

namespace Saxon.Tests.Licence
{
    public class VerifierTest
    {
        private static int Reason(string file)
        {
            return Assert.Throws<LicenseException>(() => new Verifier().loadLicense(file)).getReason();
        }

        [Fact]
        public void LicenceFilesAreRefusedWithTheReasonOfTheirFault()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                // A missing file gives reason 3.
                Assert.Equal(3, Reason(Path.Combine(dir, "saxon-license.lic")));
                // A directory in place of a file gives reason 5.
                Assert.Equal(5, Reason(dir));
                string forged = Path.Combine(dir, "forged.lic");
                File.WriteAllText(forged, "Serial=T1\nIssued=2026-08-01\nSignature2024=" + new string('0', 128) + "\n");
                Assert.Equal(2, Reason(forged));
                // The second signature form is refused with the same reason, 2.
                File.WriteAllText(forged, "Serial=T1\nIssued=2026-08-01\nSignature=302c0214" + new string('1', 40) + "0214" + new string('2', 40) + "\n");
                Assert.Equal(2, Reason(forged));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
