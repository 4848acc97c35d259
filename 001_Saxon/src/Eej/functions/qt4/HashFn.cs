/*
 * Computes a hash of a string or binary value and returns it as hexBinary. Strings are hashed as
 * their UTF-8 bytes. The algorithm name, MD5 by default, is trimmed and upper-cased; CRC-32 and
 * BLAKE3 are computed here, and any other name is looked up through MessageDigest.
 */
using System;
using Saxon.Ejava.security;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

using System.Security.Cryptography;
using System.Text;
using System.IO.Hashing;

namespace Saxon.Eej.functions.qt4;

public class HashFn : SystemFunction {

    /// <summary>
    /// Declares no allowed options.
    /// </summary>
    public static OptionsParameter getOptionDetails() {
        return new OptionsParameter( 40);
    }

    public override Sequence call(XPathContext context, Sequence[] arguments) {
        string algorithm = "MD5";
        try {
            var binaryInput = (AtomicValue)arguments[0].head();
            if (binaryInput == null) {
                return EmptySequence.INSTANCE;
            }
            byte[] binaryOutput;
            if (binaryInput is StringValue) {
                binaryOutput = Encoding.UTF8.GetBytes(binaryInput.getStringValue());
            }
            else {
                binaryOutput = ((BinaryValue)binaryInput).getBinaryValue();
            }
            if (arguments.Length > 1) {
                var alg = (StringValue)arguments[1].head();
                if (alg != null) {
                    algorithm = alg.getStringValue();
                    algorithm = Whitespace.trim(algorithm).ToUpper();
                }
            }
            MapItem options = null;
            if (arguments.Length > 2) {
                options = (MapItem)arguments[2].head();
            }
            if (options == null) {
                options = EmptyMap.INSTANCE_40;
            }
            // Supplied options are validated against the declared option set; an absent map is
            // treated as empty.
            getDetails().optionDetails.processSuppliedOptions(options, context, 40);

            if (algorithm.Equals("CRC-32")) {
                return crc32(binaryOutput);
            } else if (algorithm.Equals("BLAKE3")) {
                Blake3 hasher = Blake3.initHash();
                hasher.update(binaryOutput);
                byte[] result = new byte[32];
                hasher.doFinalize(result);
                return new HexBinaryValue(result);
            } else {
                var crytoHashAlgorithm = MessageDigest.getInstance(algorithm);
                var bytes = crytoHashAlgorithm.digest(binaryOutput);

                return new HexBinaryValue(bytes);
            }
        } catch (UncheckedXPathException) {
            throw new XPathException("Hash algorithm " + algorithm + " not available", "FOHA0001");
        }
    }

    /// <summary>
    /// Crc32.Hash returns the checksum little-endian; reversing the four bytes gives the big-endian
    /// hex form, so a checksum 0x12345678 comes out as 12345678.
    /// </summary>
    private static HexBinaryValue crc32(byte[] binaryInput) {
        return new HexBinaryValue(reverseBytes(Crc32.Hash(binaryInput)));
    }

    private static byte[] reverseBytes(byte[] input) {
        return new byte[] {input[3], input[2], input[1], input[0]};
    }


}
