using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

using NSec.Cryptography;
using Saxon.Eej.config;
using Saxon.Hej;
using Saxon.Hej.trans;
using static System.MemoryExtensions;

namespace Saxon.Impl.Overrides
{
    public class Verifier : Saxon.Eej.config.Verifier
    {
        private static string publicKeyPem =
            "-----BEGIN PUBLIC KEY-----\n" +
            "MIIBtzCCASwGByqGSM44BAEwggEfAoGBAP1/U4EddRIpUt9KnC7s5Of2EbdSPO9E\n" +
            "AMMeP4C2USZpRV1AIlH7WT2NWPq/xfW6MPbLm1Vs14E7gB00b/JmYLdrmVClpJ+f\n" +
            "6AR7ECLCT7up1/63xhv4O1fnxqimFQ8E+4P208UewwI1VBNaFpEy9nXzrith1yrv\n" +
            "8iIDGZ3RSAHHAhUAl2BQjxUjC8yykrmCouuEC/BYHPUCgYEA9+GghdabPd7LvKtc\n" +
            "NrhXuXmUr7v6OuqC+VdMCz0HgmdRWVeOutRZT+ZxBxCBgLRJFnEj6EwoFhO3zwky\n" +
            "jMim4TwWeotUfI0o4KOuHiuzpnWRbqN/C/ohNWLx+2J6ASQ7zKTxvqhRkImog9/h\n" +
            "WuWfBpKLZl6Ae1UlZAFMO/7PSSoDgYQAAoGAbKBn5Gl1Si+Y0Ill01q0ElKXT2n8\n" +
            "0mAVLPtY+U2LlW1qGpHMIToREHMB3TfIWzg92kCewGfSqMS+ZlECCmmv1TNjAXLW\n" +
            "+W+ShmfXcF1G5W02To6WcAKn2GS6ywIiX1KycbofZSLZj/gpnGJzskvEEgLIhXiX\n" +
            "5GtA/XYkqcsMyeg=\n" +
            "-----END PUBLIC KEY-----";
        
        private static string ed25519Pem = "MCowBQYDK2VwAyEAgn4Eh/0cFzMMaJj4yAB6/vlanZz57XmNuP5NiTMUg7M=";
        

        internal Verifier()
        {
        }

        protected internal override void loadLicense(Configuration config)
        {
            string dir = System.Environment.GetEnvironmentVariable("SAXON_LICENSE_DIR");

            // If SAXON_LICENSE_DIR is unset, dir is null and the path becomes
            // "/saxon-license.lic".
            string file = dir + "/saxon-license.lic";

            loadLicense(file);

        }

        /// <summary>
        /// Checks a DSA SHA-1 signature given as hex of a DER SEQUENCE of r and s, after converting
        /// it to the fixed 40-byte r||s form that VerifyData expects.
        /// </summary>
        protected internal override bool verify(string data, string signature)
        {
            var dat = Encoding.UTF8.GetBytes(data);
            var dsa = System.Security.Cryptography.DSA.Create();
            
            dsa.ImportFromPem(publicKeyPem.AsSpan());

            // decode the extracted signature to get the r and s values
            byte[] rsValues = decodeSignature(signature);
            var isValid = dsa.VerifyData(dat, rsValues, HashAlgorithmName.SHA1);
            
            return isValid;

            
        }

        protected internal override bool verify2(string data, string signature)
        {


            // Get the Ed25519 signature algorithm instance
            var algorithm = SignatureAlgorithm.Ed25519;
            
            // The constant is a base64 SubjectPublicKeyInfo (PKIX) blob; it has no PEM header
            // lines.
            var pemKey = Convert.FromBase64String(ed25519Pem);
            
            // Import the public key from PEM format
            // The PEM public key is DER encoded with a simple ASN.1 structure:
            // - First 12 bytes: ASN.1 header (30 2a 30 05 06 03 2b 65 70 03 21 00)
            // - Remaining 32 bytes: The Ed25519 public key

            // Convert hex signature to byte array
            byte[] signatureBytes = Saxon.Eej.config.Verifier.convertHexToBinary(signature);

            // Convert data to bytes
            byte[] dataBytes = Encoding.UTF8.GetBytes(data);
            
            // Create public key object and verify
            PublicKey publicKey = PublicKey.Import(algorithm, pemKey, KeyBlobFormat.PkixPublicKey);
            return algorithm.Verify(publicKey, dataBytes, signatureBytes);

        }


        
        // Decode the ASN.1 SEQUENCE containing two INTEGER values (r and s)
        // The actual signature is formed by concatenating r and s with padding to 20 bytes each
        private static byte[] decodeSignature(String signatureHex)
        {
            // Short-form DER lengths only: each length is a single byte, so blobs longer than 127
            // bytes are not handled. A malformed blob can index past the end of the array and
            // throw IndexOutOfRangeException rather than LicenseException.
            byte[] sigBytes = Saxon.Eej.config.Verifier.convertHexToBinary(signatureHex);

            // Validate ASN.1 SEQUENCE tag (0x30)
            expect(sigBytes[0] == 0x30);
            // Store total sequence length
            int totalLength = sigBytes[1];
        
            // Validate r INTEGER tag (0x02)
            expect(sigBytes[2] == 0x02);
            // Extract r's length (number of bytes)
            int rLength = sigBytes[3];
        
            // Validate s INTEGER tag following r's data
            expect(sigBytes[4 + rLength] == 0x02);
            // Extract s's length (number of bytes)
            int sLength = sigBytes[5 + rLength];
        
            // Verify total length matches sum of components plus headers
            expect(rLength + sLength + 4 == totalLength);
        
            // Create output buffer for r and s concatenated, each padded to 20 bytes
            byte[] asnBytes = new byte[40];
        
            // Pointer to current position in ASN.1 encoded data
            // Start after 'r' INTEGER header (0x30, length, 0x02, r's length)
            int asnPos = 4;
        
            // Number of bytes to copy from ASN.1 data
            int bytesToCopy = rLength;
        
            // Position in output buffer where padded 'r' begins
            int paddedPos = 0;
        
            // Handle cases where 'r' is longer than 20 bytes (unlikely but ASN.1 allows it)
            if (rLength > 20)
            {
                // Skip extra leading 0x00 byte which canonical form may add
                asnPos += (rLength - 20);
                // We'll only copy 20 bytes
                bytesToCopy = 20;
            }
            // Handle cases where 'r' is shorter than 20 bytes requiring padding
            else if (rLength < 20)
            {
                // Number of leading zero bytes so that 'r' is right-aligned in its 20 bytes
                paddedPos = 20 - rLength;
            }
        
            // Copy 'r' part to the front of the output buffer
            Array.Copy(sigBytes, asnPos, asnBytes, paddedPos, bytesToCopy);
        
            // Start reading s after r in ASN.1 blob
            asnPos = 6 + rLength;
            // Number of bytes to copy for s
            bytesToCopy = sLength;
        
            // Start padding region after 20 bytes for r
            paddedPos = 20;
        
            // Handle cases where 's' is longer than 20 bytes
            if (sLength > 20)
            {
                // Skip extra leading byte in ASN.1-encoded s
                asnPos += (sLength - 20);
                // Copy only last 20 bytes of s
                bytesToCopy = 20;
            }
            // Handle cases where 's' is shorter than 20 bytes
            else if (sLength < 20)
            {
                // Right-align shorter s within the allocated 20-byte field
                paddedPos += (20 - sLength);
            }
        
            // Copy 's' part to the output buffer starting after r
            Array.Copy(sigBytes, asnPos, asnBytes, paddedPos, bytesToCopy);
        
            // Return the raw concatenated signature with fixed-length r and s
            return asnBytes;
        }
        
        /// <summary>
        /// Any structural mismatch in the signature is reported as a LicenseException with code 2.
        /// </summary>
        private static void expect(bool assertion)
        {
            if (!assertion)
            {
                throw new LicenseException("Invalid license signature", 2);
            }
        }

    }
}
