/*
 * Hashes a byte array with an algorithm chosen by name when the instance is built. The name is
 * checked only when digest runs, so an unsupported name fails there with an XPath error carrying
 * code FOHA0001.
 */
using System.Security.Cryptography;
using Saxon.Hej.trans;

namespace Saxon.Ejava.security {
   public class MessageDigest {
        string algorithm;
        
        public static MessageDigest getInstance(string algorithm) {
            return new MessageDigest(algorithm);
        }

        public MessageDigest(string algorithm) {
            this.algorithm = algorithm;
        }

        public byte[] digest(byte[] input) {
            // Names must match exactly, case and hyphen included, so "SHA256" or "sha-256" reaches
            // the default.
            switch (algorithm) {
                case "MD5":
                    return MD5.Create().ComputeHash(input);
                case "SHA-1":
                    return System.Security.Cryptography.SHA1.Create().ComputeHash(input);
                case "SHA-256":
                    return System.Security.Cryptography.SHA256.Create().ComputeHash(input);
                    default: 
                    throw new Hej.trans.UncheckedXPathException(new Hej.trans.XPathException( "Unknown hash algorithm: " + algorithm, "FOHA0001"));
            }
        }
    }
}
