/*
 * Registers the EXPath binary functions as one shared built-in function set. These cover bitwise
 * logic, string encoding and decoding, searching, packing and unpacking numbers, padding, slicing
 * and shifting. Each registered name and arity maps to a nested SystemFunction subclass whose call
 * reads its arguments with head(). Results are built as base64Binary through One. The nested
 * classes share private static helpers on the outer class: index and length checks, endianness
 * parsing, long-to-byte packing, digit-string parsing and a prefix-table byte search. Failures go
 * through error, which always throws an XPathException coded in the binary error namespace.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.lib;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.resource;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.z;
using Saxon.Hej.str;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Saxon.Ejava.util.regex;
using System.Numerics;



namespace Saxon.Eej.functions.extfn;

/// <summary>
/// The EXPath binary extension function set for XPath 4.0.0 functions.
/// </summary>
public class EXPathBinaryFunctionSet : BuiltInFunctionSet
{
    /// <summary>
    /// Defines the version of EXPath binary extension function set.
    /// </summary>
    public const double VERSION = 1.0;

    /// <summary>
    /// Returns the single instance created when the type is initialized; the constructor is
    /// private, so no other instance can exist.
    /// </summary>
    public static EXPathBinaryFunctionSet getInstance()
    {
        return THE_INSTANCE;
    }

    /// <summary>
    /// Namespace for EXPath binary functions (defined by EXPath, not W3C)
    /// </summary>
    public static readonly NamespaceUri NAMESPACE = NamespaceUri.EXPATH_BINARY;

    /// <summary>
    /// Error namespace for bin functions throwing errors
    /// </summary>
    public static readonly NamespaceUri ERROR_NAMESPACE = NAMESPACE;

    /// <summary>
    /// Union of hexBinary and base64Binary, used as the declared argument type so either binary
    /// flavour is accepted; results built by One are always base64Binary whichever flavour came in.
    /// </summary>
    public static readonly ChoiceItemType ANY_BINARY = ChoiceItemType.of(new ItemType[] {BuiltInAtomicType.HEX_BINARY, BuiltInAtomicType.BASE64_BINARY});

    /// <summary>
    ///  Name used for functions in this function set in namespace declarations, and
    ///  defaulted in some situations.
    /// </summary>
    public const string PREFIX = "bin";

    /// <summary>
    /// Prefix used for the error codes of this function set.
    /// </summary>
    public const string ERROR_PREFIX = "bin";

    /// <summary>
    /// Private so that THE_INSTANCE is the only object; init fills the registry as the instance is
    /// built.
    /// </summary>
    private EXPathBinaryFunctionSet()
    {
        init();
    }


    /// <summary>
    /// Default endianness indicator = "BE" (big-endian)
    /// </summary>
    private const string defaultEndianness = "BE";


    //
    // Errors.
    //
    private const string ERROR_DIFFERENT_LENGTH_ARGUMENTS = "differing-length-arguments";
    /// <summary>
    /// Both index errors share one code string, so a caller can tell "before start" from "after
    /// end" only by the message text.
    /// </summary>
    private const string ERROR_INDEX_BEFORE_START = "index-out-of-range";
    private const string ERROR_INDEX_AFTER_END = "index-out-of-range";
    private const string ERROR_NEGATIVE_SIZE = "negative-size";
    private const string ERROR_EMPTY_SEARCH_ITEM = "empty-search-item";
    private const string ERROR_OCTET_RANGE = "octet-out-of-range";
    private const string ERROR_NON_NUMERIC_CHAR = "non-numeric-character";
    private const string ERROR_UNKNOWN_ENCODING = "unknown-encoding";
    private const string ERROR_CONVERSION = "conversion-error";
    private const string ERROR_SIGNIFICANCE_ORDER = "unknown-significance-order";
    /// <summary>
    /// C# runs static initializers in textual order, so this must stay below ANY_BINARY and
    /// NAMESPACE: the constructor's init reads ANY_BINARY, and moving this line above it would pass
    /// a null type to arg. SPACE_OR_UNDERSCORE comes later but is only read during calls, not
    /// during init.
    /// </summary>
    private static readonly EXPathBinaryFunctionSet THE_INSTANCE = new EXPathBinaryFunctionSet();

	//
	//  Quiet NaN bit patterns.
	//
	private const long QUIET_DOUBLE_NAN = 0x7FF8000000000000L;
    /// <summary>
    /// pack-double and pack-float write these fixed patterns for any NaN input, so every NaN packs
    /// to the same bytes whatever its payload.
    /// </summary>
    private const int QUIET_SINGLE_NAN = 0x7FC00000;


    /// <summary>
    /// Loads all the known function implementations into this build library at start-up
    /// </summary>
	private void init()  {
		
	// Each entry pairs a local name and arity with a factory for a fresh implementation, then
	// states the result type, the result cardinality and each argument's type and cardinality.
	// Overloads of one name share a single class, which tells them apart by arguments.Length.
	register("and", 2, e => e.populate(() => new BinaryAnd(), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
			.arg(0, ANY_BINARY, OPT, EmptySequence.INSTANCE)
			.arg(1, ANY_BINARY, OPT, EmptySequence.INSTANCE));
	register("bin", 1, e => e.populate(() => new BinaryBin(), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
			.arg(0, BuiltInAtomicType.STRING, OPT, EmptySequence.INSTANCE));

	// Four arities of decode-string: the class defaults the encoding to UTF-8 when only the binary
	// is given, and reads offset and length only when arguments 2 and 3 exist.
	register("decode-string", 1, e => e.populate(() => new BinaryDecodeString(), BuiltInAtomicType.STRING, OPT, 0)
			.arg(0, ANY_BINARY, OPT, EmptySequence.INSTANCE));

	register("decode-string", 2, e => e.populate(() => new BinaryDecodeString(), BuiltInAtomicType.STRING, OPT, 0)
			.arg(0, ANY_BINARY, OPT, EmptySequence.INSTANCE)
			.arg(1, BuiltInAtomicType.STRING, OPT, null));

	register("decode-string", 3, e => e.populate(() => new BinaryDecodeString(), BuiltInAtomicType.STRING, OPT, 0)
			.arg(0, ANY_BINARY, OPT, EmptySequence.INSTANCE)
			.arg(1, BuiltInAtomicType.STRING, OPT, null)
			.arg(2, BuiltInAtomicType.INTEGER, OPT, null));

	register("decode-string", 4, e => e.populate(() => new BinaryDecodeString(), BuiltInAtomicType.STRING, OPT, 0)
			.arg(0, ANY_BINARY, OPT, EmptySequence.INSTANCE)
			.arg(1, BuiltInAtomicType.STRING, OPT, null)
			.arg(2, BuiltInAtomicType.INTEGER, OPT, null)
			.arg(3, BuiltInAtomicType.INTEGER, OPT, null));

	register("encode-string", 1, e => e.populate(() => new BinaryEncodeString(), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
			.arg(0, BuiltInAtomicType.STRING, OPT, EmptySequence.INSTANCE));

	// In the two-argument form the encoding is ONE, so the call can take head() of argument 1
	// without a null check.
	register("encode-string", 2, e => e.populate(() => new BinaryEncodeString(), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
			.arg(0, BuiltInAtomicType.STRING, OPT, EmptySequence.INSTANCE)
			.arg(1, BuiltInAtomicType.STRING, ONE, null));


	// The offset and search item are ONE, but the haystack is OPT; the call returns empty when the
	// haystack is absent.
	register("find", 3, e => e.populate(() => new BinaryFind(), BuiltInAtomicType.INTEGER, OPT, 0)
			.arg(0, ANY_BINARY, OPT, EmptySequence.INSTANCE)
			.arg(1, BuiltInAtomicType.INTEGER, ONE, null)
			.arg(2, ANY_BINARY, ONE, null));
	
	// Takes any number of integers and always yields exactly one binary, so an empty sequence
	// gives a zero-length value.
	register("from-octets", 1, e => e.populate(() => new BinaryFromOctets(), BuiltInAtomicType.BASE64_BINARY, ONE, 0)
			.arg(0, BuiltInAtomicType.INTEGER, STAR, null));

	register("hex", 1, e => e.populate(() => new BinaryHex(), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
			.arg(0, BuiltInAtomicType.STRING, OPT, EmptySequence.INSTANCE));
		
	// Result record of infer-encoding. BinaryInferEncoding's resultShape lists the same two keys
	// in the same order, and decode-string relies on that order by reading encoding at position 0
	// and offset at position 1.
	RecordType encodingAndOffset = RecordType.nonExtensible(new RecordType.Field[] {
	    new RecordType.Field("encoding", SequenceType.SINGLE_STRING, false), 
	    new RecordType.Field("offset", SequenceType.SINGLE_INTEGER, false)});

	// Registered once with an arity range of one to two; the call checks arguments.Length to see
	// whether an encoding was supplied.
	register("infer-encoding", 1, 2, e => e.populate(() => new BinaryInferEncoding(), encodingAndOffset, OPT, 0)
			.arg(0, ANY_BINARY, ONE, null)
			.arg(1, BuiltInAtomicType.STRING, OPT, null));


	register("insert-before", 3, e => e.populate(() => new BinaryInsertBefore(), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
			.arg(0, ANY_BINARY, OPT, EmptySequence.INSTANCE)
			.arg(1, BuiltInAtomicType.INTEGER, ONE, null)
			.arg(2, ANY_BINARY, OPT, null));

	register("join", 1, e => e.populate(() => new BinaryJoin(), BuiltInAtomicType.BASE64_BINARY, ONE, 0)
			.arg(0, ANY_BINARY, STAR, null));
	
	// Declared ONE, so the call dereferences head() directly with no empty check.
	register("length", 1, e => e.populate(() => new BinaryLength(), BuiltInAtomicType.INTEGER, ONE, 0)
			.arg(0, ANY_BINARY, ONE, EmptySequence.INSTANCE));

	register("not", 1, e => e.populate(() => new BinaryNot(), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
			.arg(0, ANY_BINARY, OPT, EmptySequence.INSTANCE));

	register("octal", 1, e => e.populate(() => new BinaryOctal(), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
			.arg(0, BuiltInAtomicType.STRING, OPT, EmptySequence.INSTANCE));

	register("or", 2, e => e.populate(() => new BinaryOr(), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
			.arg(0, ANY_BINARY, OPT, EmptySequence.INSTANCE)
			.arg(1, ANY_BINARY, OPT, EmptySequence.INSTANCE));
	
	// The one-argument form leaves the order argument out, so endianness finds args.Length not
	// above position 1 and packs big-endian.
	register("pack-double", 1, e => e.populate(() => new BinaryPackDouble(), BuiltInAtomicType.BASE64_BINARY, ONE, 0)
			.arg(0, BuiltInAtomicType.DOUBLE, ONE, null));
	register("pack-double", 2, e => e.populate(() => new BinaryPackDouble(), BuiltInAtomicType.BASE64_BINARY, ONE, 0)
			.arg(0, BuiltInAtomicType.DOUBLE, ONE, null)
			.arg(1, BuiltInAtomicType.STRING, ONE, null));

	register("pack-float", 1, e => e.populate(() => new BinaryPackFloat(), BuiltInAtomicType.BASE64_BINARY, ONE, 0)
			.arg(0, BuiltInAtomicType.FLOAT, ONE, null));
	register("pack-float", 2, e => e.populate(() => new BinaryPackFloat(), BuiltInAtomicType.BASE64_BINARY, ONE, 0)
			.arg(0, BuiltInAtomicType.FLOAT, ONE, null)
			.arg(1, BuiltInAtomicType.STRING, ONE, null));

	// Value and byte length are both required; the optional third argument is the octet order read
	// by endianness at position 2.
	register("pack-integer", 2, e => e.populate(() => new BinaryPackInteger(), BuiltInAtomicType.BASE64_BINARY, ONE, 0)
			.arg(0, BuiltInAtomicType.INTEGER, ONE, null)
			.arg(1, BuiltInAtomicType.INTEGER, ONE, null));
	register("pack-integer", 3, e => e.populate(() => new BinaryPackInteger(), BuiltInAtomicType.BASE64_BINARY, ONE, 0)
			.arg(0, BuiltInAtomicType.INTEGER, ONE, null)
			.arg(1, BuiltInAtomicType.INTEGER, ONE, null)
			.arg(2, BuiltInAtomicType.STRING, ONE, null));

	register("pad-left", 2, e => e.populate(() => new BinaryPadLeft(), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
			.arg(0, ANY_BINARY, OPT, EmptySequence.INSTANCE)
			.arg(1, BuiltInAtomicType.INTEGER, ONE, null));
	register("pad-left", 3, e => e.populate(() => new BinaryPadLeft(), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
			.arg(0, ANY_BINARY, OPT, EmptySequence.INSTANCE)
			.arg(1, BuiltInAtomicType.INTEGER, ONE, null)
			.arg(2, BuiltInAtomicType.INTEGER, ONE, null));

	register("pad-right", 2, e => e.populate(() => new BinaryPadRight(), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
			.arg(0, ANY_BINARY, OPT, EmptySequence.INSTANCE)
			.arg(1, BuiltInAtomicType.INTEGER, ONE, null));
	register("pad-right", 3, e => e.populate(() => new BinaryPadRight(), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
			.arg(0, ANY_BINARY, OPT, EmptySequence.INSTANCE)
			.arg(1, BuiltInAtomicType.INTEGER, ONE, null)
			.arg(2, BuiltInAtomicType.INTEGER, ONE, null));

	register("part", 2, e => e.populate(() => new BinaryPart(), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
			.arg(0, ANY_BINARY, OPT, EmptySequence.INSTANCE)
			.arg(1, BuiltInAtomicType.INTEGER, ONE, null));

	register("part", 3, e => e.populate(() => new BinaryPart(), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
			.arg(0, ANY_BINARY, OPT, EmptySequence.INSTANCE)
			.arg(1, BuiltInAtomicType.INTEGER, ONE, null)
			.arg(2, BuiltInAtomicType.INTEGER, ONE, null));

	register("shift", 2, e => e.populate(() => new BinaryShift(), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
			.arg(0, ANY_BINARY, OPT, EmptySequence.INSTANCE)
			.arg(1, BuiltInAtomicType.INTEGER, ONE, null));

	// Returns one integer per octet, typed as unsignedByte by the implementation.
	register("to-octets", 1, e => e.populate(() => new BinaryToOctets(), BuiltInAtomicType.INTEGER, STAR, 0)
			.arg(0, ANY_BINARY, ONE, null));

	register("unpack-double", 2, e => e.populate(() => new BinaryUnpackDouble(), BuiltInAtomicType.DOUBLE, ONE, 0)
			.arg(0, ANY_BINARY, ONE, null)
			.arg(1, BuiltInAtomicType.INTEGER, ONE, null));
	register("unpack-double", 3, e => e.populate(() => new BinaryUnpackDouble(), BuiltInAtomicType.DOUBLE, ONE, 0)
			.arg(0, ANY_BINARY, ONE, null)
			.arg(1, BuiltInAtomicType.INTEGER, ONE, null)
			.arg(2, BuiltInAtomicType.STRING, ONE, null));

	register("unpack-float", 2, e => e.populate(() => new BinaryUnpackFloat(), BuiltInAtomicType.FLOAT, ONE, 0)
			.arg(0, ANY_BINARY, ONE, null)
			.arg(1, BuiltInAtomicType.INTEGER, ONE, null));
	register("unpack-float", 3, e => e.populate(() => new BinaryUnpackFloat(), BuiltInAtomicType.FLOAT, ONE, 0)
			.arg(0, ANY_BINARY, ONE, null)
			.arg(1, BuiltInAtomicType.INTEGER, ONE, null)
			.arg(2, BuiltInAtomicType.STRING, ONE, null));

	// unpack-integer and unpack-unsigned-integer take binary, offset and length, plus an optional
	// order string at position 3.
	register("unpack-integer", 3, e => e.populate(() => new BinaryUnpackInteger(), BuiltInAtomicType.INTEGER, ONE, 0)
			.arg(0, ANY_BINARY, ONE, null)
			.arg(1, BuiltInAtomicType.INTEGER, ONE, null)
			.arg(2, BuiltInAtomicType.INTEGER, ONE, null));
	register("unpack-integer", 4, e => e.populate(() => new BinaryUnpackInteger(), BuiltInAtomicType.INTEGER, ONE, 0)
			.arg(0, ANY_BINARY, ONE, null)
			.arg(1, BuiltInAtomicType.INTEGER, ONE, null)
			.arg(2, BuiltInAtomicType.INTEGER, ONE, null)
			.arg(3, BuiltInAtomicType.STRING, ONE, null));

	register("unpack-unsigned-integer", 3, e => e.populate(() => new BinaryUnpackUnsignedInteger(), BuiltInAtomicType.INTEGER, ONE, 0)
			.arg(0, ANY_BINARY, ONE, null)
			.arg(1, BuiltInAtomicType.INTEGER, ONE, null)
			.arg(2, BuiltInAtomicType.INTEGER, ONE, null));
	register("unpack-unsigned-integer", 4, e => e.populate(() => new BinaryUnpackUnsignedInteger(), BuiltInAtomicType.INTEGER, ONE, 0)
			.arg(0, ANY_BINARY, ONE, null)
			.arg(1, BuiltInAtomicType.INTEGER, ONE, null)
			.arg(2, BuiltInAtomicType.INTEGER, ONE, null)
			.arg(3, BuiltInAtomicType.STRING, ONE, null));

	register("xor", 2, e => e.populate(() => new BinaryXor(), BuiltInAtomicType.BASE64_BINARY, OPT, 0)
			.arg(0, ANY_BINARY, OPT, EmptySequence.INSTANCE)
			.arg(1, ANY_BINARY, OPT, EmptySequence.INSTANCE));

	}
        
    /// <summary>
    /// Declare the namespace for this set of functions
    /// </summary>
    public override NamespaceUri getNamespace()
    {
        // Returns the same namespace as the NAMESPACE field; function names are looked up in it.
        return NamespaceUri.EXPATH_BINARY;
    }

    /// <summary>
    /// Return conventional, default, prefix for namespace of bin functions.
    /// </summary>
    public override string getConventionalPrefix()
    {
        // The same "bin" string also prefixes the error codes built in error.
        return PREFIX;
    }

    /// <summary>
    /// Throw an XPathException with the given message and an error code in the bin error namespace.
    /// </summary>
    /// <param name="message">Content to end up in the exception</param>
    /// <param name="code">Error code</param>
    public static void error(String message, String code)
    {
        // Always ends by throwing, but its return type is void, so callers that must return a
        // value follow it with a return that is never reached.
        var exception = new XPathException(message);
        exception.setErrorCodeQName(new StructuredQName(PREFIX, ERROR_NAMESPACE, code));
        throw exception;
    }

    /// <summary>
    /// Wraps a freshly built byte array; every computed binary result in this set goes through here
    /// and so comes out as base64Binary.
    /// </summary>
    private static Base64BinaryValue One(byte[] result)
    {
        return new Base64BinaryValue(result);
    }

    ///
    /// <summary>Check the request for access of a binary value.
    /// </summary>
    ///
    /// <param name="value"> to be checked</param>
    /// <param name="offset"> to inspect</param>
    /// <param name="length"> of the inspect after offset</param>
    private static void checkIndex(BinaryValue value, int offset, int length)
    {
        // Negative offset is reported before a negative length. For this check, offset must point
        // at an existing octet: with a 4-octet value, offset 4 fails even when length is 0, and
        // offset 2 with length 3 fails because 5 > 4.
        if (offset < 0)
            error("Attempting to retrieve data before" + " the start of" +
                " a binary data type", ERROR_INDEX_BEFORE_START);
        int size = value.getLengthInOctets();

        if (length < 0)
            error("Requested length of binary " + "section is negative", ERROR_NEGATIVE_SIZE);

        if (offset >= size)
            error("Attempting to retrieve data beyond" + " the end of" +
                " a binary data type; index:" +
                    offset + " data:" + size, ERROR_INDEX_AFTER_END);
        if (offset + length > size)
            error("Attempting to retrieve data beyond" + " the end of" +
                " a binary data type; index:" +
                    (offset + length) + " data:" + size, ERROR_INDEX_AFTER_END);
    }

	///
	/// <summary>Check the request for access of a binary value.
    /// Give special treatment to index of one beyond the end. </summary>
    ///
	/// <param name="value"> to be checked</param>
	/// <param name="offset"> to inspect</param>
	/// <param name="length"> of the inspect after offset</param>
	private static void checkIndexInclusive(BinaryValue value, int offset,
			int length)
    {
		// Like checkIndex, but offset may equal the size, allowing a zero-length section at the
		// very end: with 4 octets, offset 4 and length 0 pass, while offset 3 and length 2 fail
		// since 5 > 4.
		if (offset < 0)
			error("Attempting to retrieve data before" + " the start of" +
					" a binary data type", ERROR_INDEX_BEFORE_START);
		int size = value.getLengthInOctets();

		if (length < 0)
			error("Requested length of binary " + "section is negative", ERROR_NEGATIVE_SIZE);

		if (offset > size)
			error("Attempting to retrieve data beyond" + " the end of" +
					" a binary data type; index:" + offset + " data:" + size, ERROR_INDEX_AFTER_END);
		if (offset + length > size)
			error("Attempting to retrieve data beyond" + " the end of" +
					" a binary data type; index:" +
					(offset + length) + " data:" + size, ERROR_INDEX_AFTER_END);
	}

    ///
	/// <summary>Check the requested binary sections have the same lengths.
    /// (for bitwise composition. Throw an error if not.</summary>
    ///
	/// <param name="value1"> to be checked.</param>
	/// <param name="value2"> to be checked.</param>
	private static void checkSameLength(BinaryValue value1,
			BinaryValue value2) {
		// The bitwise functions pair octets by index, so unequal lengths are rejected rather than
		// padded or truncated.
		var size1 = value1.getLengthInOctets();
		var size2 = value2.getLengthInOctets();
		if (size1 != size2) {
			error("The arguments to a bitwise" +
					" operation are differing lengths",
					ERROR_DIFFERENT_LENGTH_ARGUMENTS);
		}
	}
	
	///
	/// <summary>Determine if the argument from the string is one of
	/// the allowed ones for endianness (most significant first).
    /// If not and other cannot be interpreted, throw error.</summary>
    ///
	/// <returns>true if endianness is most significant first</returns>
	/// <param name="args"> arguments to pass to the implementing class.</param>
	/// <param name="position"> of possible endianness parameter.</param>
	private static bool endianness(Sequence[] args, int position) {
	    // position is the index of the optional order argument. When the call has no such argument
	    // the result is big-endian. Matching ignores case: "BE", "most-significant-first" and
	    // "big-endian" give true; "LE", "least-significant-first" and "little-endian" give false.
	    // Any other string raises unknown-significance-order.
	    String order;
        if (args.Length <= position) {
		    order = defaultEndianness;
		    return true;
	    }
	    order = args[position].head()
					    .getStringValue();
	    if (StringUtils.stringEqualsIgnoreCase(order, defaultEndianness)
				    || StringUtils.stringEqualsIgnoreCase(order, "most-significant-first")
				    || StringUtils.stringEqualsIgnoreCase(order, "big-endian"))
		    return true;
	    if (StringUtils.stringEqualsIgnoreCase(order, "LE")
				    || StringUtils.stringEqualsIgnoreCase(order, "least-significant-first")
				    || StringUtils.stringEqualsIgnoreCase(order, "little-endian"))
		    return false;
	    error("Unrecognized octet-order request:" + order, ERROR_SIGNIFICANCE_ORDER);
	    return false;
    }
	    
	///
	/// <summary>Common code for bin:binary-octal and bin:binary-hex</summary>
	///
	/// <returns>the binary value</returns>
	/// <param name="s"> the digits</param>
	/// <param name="base"> </param>
	/// <param name="bitLength"> bits per character</param>
	private static Base64BinaryValue inputNumber(String s, int @base, int bitLength) {
		// bitLength is the bit count per digit (1 for binary, 4 for hex). Whole octets are parsed
		// from the right-hand end, and any leftover digits form a short first octet. Trace "ABC"
		// in base 16: bitLen = 12, octLen = 2, bitLen % 8 = 4 gives end = 1, so the first octet
		// parses "A" to 0A and the next parses "BC", giving 0A BC. An empty string yields zero
		// octets.
		int bitLen = s.Length * bitLength;
		int charsPerOct = 8 / bitLength;
		int octLen = (bitLen + 7) / 8; // round upward
		int charsInLastOct = bitLen % 8;
		var bytes = new byte[octLen];
		int offset = 0;
		// The first chunk is shorter when the total bit count is not a multiple of 8, which keeps
		// the leading zero bits implied rather than appending them on the right.
		int end = (charsInLastOct == 0 ? charsPerOct : charsInLastOct / bitLength);
		int position = 0;
		try {
			while (offset < s.Length) {
				// Substring takes a length, and end - offset is that length: the first chunk's
				// size, then charsPerOct each time after.
				bytes[position++] = (byte)Utils.ParseInt(s.Substring(offset, end - offset), @base);
				offset = end;
				end = offset + charsPerOct;
			}
		} catch (Saxon.Ejava.lang.NumberFormatException) {
			// A digit that does not parse in the given base surfaces as NumberFormatException and
			// is reported as non-numeric-character.
			error("Wrong character in base " + @base +
					" binary constructor string:" + s, ERROR_NON_NUMERIC_CHAR);
		}
		return One(bytes);
	}

	///
	/// <summary>Make a string of binary constructor string with white space removed.</summary>
	///
	/// <returns>the string</returns>
	/// <param name="value"> binary constructor string</param>
	private static String removeAllWhitespaceAndUnderscore(String value) {
	    // Removes spaces, newlines, carriage returns, tabs and underscores, so "1111_0000" parses
	    // the same as "11110000".
	    return SPACE_OR_UNDERSCORE.matcher(value).replaceAll("");
	}
	    
	private static readonly Pattern SPACE_OR_UNDERSCORE = Pattern.compile("[ \\n\\r\\t_]");
	    
	    ///
	/// <summary>Vanilla string search but for binary data.</summary>
	///
	/// <returns>array index (&gt;=0) or -1 on failure.</returns>
	/// <param name="data"> (big one) to search in.</param>
	/// <param name="pattern"> (small one) to search for in data.</param>
	/// <param name="offset"> into data to start searching.</param>
	private static int find(byte[] data, byte[] pattern, int offset) {
		// Knuth-Morris-Pratt search. j counts pattern octets matched so far; on a mismatch it
		// falls back through the failure table instead of rescanning data. The pattern must be
		// non-empty, since pattern[0] is read unconditionally; BinaryFind handles empty search
		// items before calling. Trace data 01 02 01 02 03, pattern 01 02 03, offset 0: j reaches
		// 2, drops to 0 at the third octet, rematches 01 02 03, and returns 4 - 3 + 1 = 2.
		int[] failure = computeFailure(pattern);
		int j = 0;
		if (data.Length == 0)
			return -1;

		for (int i = offset; i < data.Length; i++) {
			while (j > 0 && pattern[j] != data[i]) {
				j = failure[j - 1];
			}
			if (pattern[j] == data[i]) {
				j++;
			}
			if (j == pattern.Length) {
				return i - pattern.Length + 1;
			}
		}
		return -1;
	}

	///
	/// <summary>Find maximum self-embedded patterns in pattern
	/// for more efficient matching at run-time </summary>
	///
	/// <returns>array of indices</returns>
	/// <param name="pattern"> to analyse</param>
	private static int[] computeFailure(byte[] pattern) {
		// failure[i] is the length of the longest proper prefix of pattern[0..i] that is also its
		// suffix. For 01 02 01 02 03 the table is 0 0 1 2 0, so after matching 01 02 01 02 and
		// failing on the next octet, the search resumes with 2 octets already matched.
		var failure = new int[pattern.Length];

		int j = 0;
		for (int i = 1; i < pattern.Length; i++) {
			while (j > 0 && pattern[j] != pattern[i]) {
				j = failure[j - 1];
			}
			if (pattern[j] == pattern[i]) {
				j++;
			}
			failure[i] = j;
		}

		return failure;
	}

	///
	/// <summary>Throw exception if encoding isn't one of a small known set. </summary>
	///
	/// <param name="encoding"> to check against the set.</param>
	private static void checkEncoding(String encoding) {
		// Compares in upper case against five names only: UTF-8, UTF-16, US-ASCII, ASCII and
		// ISO-8859-1.
		String upper = encoding.ToUpper();
		if (!(upper.Equals("UTF-8") ||
				upper.Equals("UTF-16") ||
				upper.Equals("US-ASCII") ||
				upper.Equals("ASCII") ||
				upper.Equals("ISO-8859-1")
				)) {
			error("Unsupported encoding in binary encode/decode:" +
					encoding, ERROR_UNKNOWN_ENCODING);
		}
	}
	    
	///
	/// <summary>Render an 8-byte number as a byte array of a given length.</summary>
	///
	/// <returns>binary rendering</returns>
	/// <param name="in"> numeric value as an int</param>
	/// <param name="length"> length of binary representation</param>
	/// <param name="big"> whether in big or littler endian</param>
	private static Base64BinaryValue pack(long @in, int length, bool big) {
		// Writes the low length octets of the value. Big-endian fills from the last index
		// backwards and little-endian from the first forwards, taking the least significant octet
		// each time. pack(0x0102, 2, true) gives 01 02 and with false gives 02 01. Because >> on
		// long is arithmetic, a negative value with length above 8 gets FF in the extra octets.
		var bytes = new byte[length];
		if (big) {
			while (length-- > 0) {
				bytes[length] = (byte)(@in & 0xFF);
				@in >>= 8;
			}
		} else {
			int offset = 0;
			while (length-- > 0) {
				bytes[offset++] = (byte)(@in & 0xFF);
				@in >>= 8;
			}
		}
		return One(bytes);
	}
	    
	///
	/// <summary>The inverse of <see cref="pack"/></summary>
    ///
	/// <returns>the value</returns>
	private static long unpack(byte[] @in, int offset, int length, bool big) {
		// Both branches read octets most significant first: big-endian walks forward from offset,
		// little-endian walks backward from offset + length. So 01 02 gives 0x0102 big and 0x0201
		// little. No sign extension is done; the callers keep length at 7 or below, so the result
		// stays non-negative.
		long value = 0;
		if (big) {
			while (length-- > 0) {
				value = (value << 8) + (@in[offset++] & 0xFF);
			}
		} else {
			int end = offset + length;
			while (length-- > 0) {
				value = (value << 8) + (@in[--end] & 0xFF);
			}
		}
		return value;
	}

	///
	/// <summary>Analogous to pack for bytes.</summary>
	///
	/// <param name="in"/>
	/// <param name="offset"/>
	/// <param name="length"/>
	/// <param name="big"/>
	/// <param name="unsigned"/>
	/// <returns></returns>
	private static byte[] unpackBytes(byte[] @in, int offset, int length, bool big, bool unsigned) {
		// Copies the section into big-endian order whatever the source order. When unsigned, a
		// leading zero octet is reserved at index 0, so a two's-complement reader sees the value
		// as non-negative.
		var ret = new byte[length + (unsigned ? 1 : 0)];
		int index = unsigned ? 1 : 0;
		if (big) {
			while (length-- > 0) {
				ret[index++] = @in[offset++];
			}
		} else {
			int end = offset + length;
			while (length-- > 0) {
				ret[index++] = @in[--end];
			}
		}
		return ret;
	}

///
/// <summary>Bitwise-and of binary</summary>
///
public class BinaryAnd : SystemFunction
{

	/// <summary>
	/// Nested inside the outer class, so it can call its private helpers. An absent operand gives
	/// an empty result; otherwise both operands must have the same length, and each result octet is
	/// the AND of the pair, e.g. F0 0F AND 3C 3C gives 30 0C.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		
		var b1 = (BinaryValue)arguments[0].head();
		var b2 = (BinaryValue)arguments[1].head();

		if (b1 == null || b2 == null) {
			return EmptySequence.INSTANCE;
		}

		EXPathBinaryFunctionSet.checkSameLength(b1, b2);
		int length = b1.getLengthInOctets();

		var v1 = b1.getBinaryValue();
		var v2 = b2.getBinaryValue();
		byte[] v3 = new byte[b1.getLengthInOctets()];
		for (int i = 0; i < length; i++) {
			v3[i] = (byte) (v1[i] & v2[i]);
		}
		
		return EXPathBinaryFunctionSet.One(v3);
	}
}

///
/// <summary>binary-bin</summary>
///
public class BinaryBin : SystemFunction {
	/// <summary>
	/// For host language version 40 and above, spaces and underscores are stripped before parsing
	/// one bit per digit. For example "1_0000_0001" becomes nine bits, so the lone leading bit
	/// forms its own octet and the result is 01 01.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		var stringValue = (StringValue)arguments[0].head();
        if (stringValue == null) {
            return EmptySequence.INSTANCE;
        }

        var value = stringValue.getStringValue();
        if (getRetainedStaticContext().getPackageData().getHostLanguageVersion() >= 40) {
            value = EXPathBinaryFunctionSet.removeAllWhitespaceAndUnderscore(value);
        }
        return EXPathBinaryFunctionSet.inputNumber(value, 2, 1);
	}
}
	    
///
/// <summary>Decode binary data as a string.</summary>
///
public class BinaryDecodeString : SystemFunction {
	
	/// <summary>
	/// Slices the input first when an offset or length is given. Next it detects any byte-order
	/// mark in the slice, then decodes the text after the mark.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		var argument0 = (BinaryValue)arguments[0].head();
        if (argument0 == null) {
            return EmptySequence.INSTANCE;
        }


        // Stays null when a second argument is given but empty; inferEncoding treats null as "no
        // preference" and falls back to the mark or UTF-8.
        String encoding = null;
		if (arguments.Length < 2) {
			encoding = "UTF-8";
		} else {
			var encodingItem = arguments[1].head();
			if (encodingItem != null)
			    encoding = encodingItem.getStringValue()
				    .ToUpper();
		}

		// check for 3 or 4 parameters
		var givenOffset = false;
		var offset = 0;
		if (arguments.Length >= 3) {
			var offsetItem = arguments[2].head();
			if (offsetItem != null) {
				offset = (int)((NumericValue)offsetItem).longValue();
				givenOffset = true;
			}
		}

		var specifiedLength = false;
		var length = 0;
		if (arguments.Length >= 4) {
			var lengthItem = arguments[3].head();
			if (lengthItem != null) {
				specifiedLength = true;
				length = (int)((NumericValue)lengthItem).longValue();
			}
		}

		byte[] argument0Value = argument0.getBinaryValue();
		if (givenOffset || specifiedLength) {
			// With an offset and no length, the rest of the value is taken: 10 octets and offset 4
			// give length 6.
			if (!specifiedLength) length = argument0Value.Length - offset;
			// The inclusive check lets offset equal the size, so slicing at the very end yields
			// empty input and decodes to an empty string.
			EXPathBinaryFunctionSet.checkIndexInclusive(argument0,
					offset, length);
			var suffix = new byte[length];

			Array.Copy(argument0.getBinaryValue(),
					offset, suffix, 0, length);

			// Replacing argument0 with the slice makes inferEncoding look for a byte-order mark at
			// the slice start, not at the start of the original value.
			argument0 = new HexBinaryValue(suffix);
			argument0Value = suffix;
		}

		var encodingInfo =
				BinaryInferEncoding.inferEncoding(argument0,
						encoding);
		// The offset is now the mark's length within the slice (0, 2 or 3), and the decoded length
		// is what remains after the mark.
		offset = (int)((NumericValue)encodingInfo.getByPosition(1)).longValue();
		length = argument0.getLengthInOctets() - offset;
		encoding = ((StringValue)encodingInfo.getByPosition(0)).getStringValue();

		try {
			return new StringValue(BinaryResource.decode(argument0Value,
					offset, length, encoding));
		} catch (XPathException e) {
			// The same exception is rethrown with a binary error code, chosen by message prefix:
			// "Unsupported encoding" becomes unknown-encoding and anything else conversion-error.
			e.setErrorCodeQName(
					new StructuredQName(
							EXPathBinaryFunctionSet.PREFIX,
							EXPathBinaryFunctionSet.ERROR_NAMESPACE,
							e.Message.StartsWith("Unsupported encoding")?
								EXPathBinaryFunctionSet.ERROR_UNKNOWN_ENCODING
								: EXPathBinaryFunctionSet.ERROR_CONVERSION));
			throw;
		}
	}
}
	    
///
/// <summary>Encode a string into bytes.</summary>
///
public class BinaryEncodeString : SystemFunction {
   /// <summary>
   /// The encoding defaults to UTF-8 and is required in the two-argument form. UTF-16 in any case
   /// is sent as UTF-16BE, matching inferEncoding, which reads UTF-16 without a mark as big-endian.
   /// </summary>
   public override Sequence call(XPathContext context, Sequence[] arguments) {
		var stringValue = (StringValue)arguments[0].head();
        if (stringValue == null) {
            return EmptySequence.INSTANCE;
        }

        // stringValue.head() is the string value itself, so this reads the same text as the first
        // argument.
        var immutableString = ((AtomicValue)stringValue.head()).getStringValue();

		String encoding;
		if (arguments.Length < 2) {
			encoding = "UTF-8";
		} else {
			encoding = arguments[1].head().getStringValue();
		}
		if (StringUtils.stringEqualsIgnoreCase(encoding, "UTF-16")) {
			encoding = "UTF-16BE";
		}

		byte[] binarizedString;
		try {
			binarizedString = BinaryResource.encode(immutableString, encoding);
		} catch (XPathException e) {
			// Maps the failure to a binary error code by message prefix in the same way as
			// decode-string, then rethrows the original exception.
			e.setErrorCodeQName( new StructuredQName(
					EXPathBinaryFunctionSet.PREFIX,
					EXPathBinaryFunctionSet.ERROR_NAMESPACE,
					e.Message.StartsWith("Unsupported encoding")?
					     EXPathBinaryFunctionSet.ERROR_UNKNOWN_ENCODING
						: EXPathBinaryFunctionSet.ERROR_CONVERSION));
			throw;
		}
		return EXPathBinaryFunctionSet.One(binarizedString);
	}
}
	    
///
/// <summary>Find something in a binary.</summary>
///
public class BinaryFind : SystemFunction
{
	/// <summary>
	/// The offset and search item are read before the empty check because both are declared ONE.
	/// The result is the zero-based octet position of the first match at or after offset, or empty
	/// when there is none.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		var argument0 = (BinaryValue)arguments[0].head();
		var offsetValue = (IntegerValue)arguments[1].head();
		var offset = (int)offsetValue.longValue();
		var argument2 = (BinaryValue)arguments[2].head();

        if (argument0 == null) {
            return EmptySequence.INSTANCE;
        }

        var haystack = argument0.getBinaryValue();

		// short-circuit trivial search
		if (argument2.getLengthInOctets() == 0) {
			// A zero-length search item matches at once, so the supplied offset is returned
			// without any range check.
			return offsetValue;
		}

		// there must be data following start index
		EXPathBinaryFunctionSet.checkIndex(argument0, offset, 0);

		//searching for
		var needle = argument2.getBinaryValue();
        var index = EXPathBinaryFunctionSet.find(haystack, needle, offset);

        return index == -1 ? EmptySequence.INSTANCE : new Int64Value(index);
	}
}
	    
///
/// <summary>Copy an integer sequence to a binary stream</summary>
///
public class BinaryFromOctets : SystemFunction {
	/// <summary>
	/// Materializes the input so its length sizes the array up front; each integer must be 0 to
	/// 255, and 256 or -1 raises octet-out-of-range.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		// integers
		GroundedValue input = arguments[0].materialize();
		var binary = new byte[input.getLength()];
		var iterator = input.iterate();
		int index = 0;
		Item octet;
		while((octet = iterator.next()) != null) {
			var octetValue = ((IntegerValue)octet).longValue();
			if (0 <= octetValue && octetValue <= 255) {
				binary[index++] = (byte) octetValue;
			} else {
				EXPathBinaryFunctionSet.error("Integer outside octet" + 
						" range in binary constructor:" + 
						octetValue, EXPathBinaryFunctionSet.ERROR_OCTET_RANGE);
			}
		}
		return EXPathBinaryFunctionSet.One(binary);
	}
}
	    
/// <summary>Binaryify a numeric string given in hex.</summary>
///
public class BinaryHex : SystemFunction {
	/// <summary>
	/// Parses hex digits at 4 bits each, stripping spaces and underscores for version 40 and above.
	/// An odd number of digits puts the first digit alone in a leading octet, as "ABC" gives 0A BC.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		var stringValue = (StringValue)arguments[0].head();
        if (stringValue == null) {
            return EmptySequence.INSTANCE;
        }


		var value = stringValue.getStringValue();
		if (getRetainedStaticContext().getPackageData().getHostLanguageVersion() >= 40) {
			value = EXPathBinaryFunctionSet.removeAllWhitespaceAndUnderscore(value);
		}
		return EXPathBinaryFunctionSet.inputNumber(value, 16, 4);

	}
}
	    
///
/// <summary> Infer an encoding (either by guessing or examining byte-order
/// marks</summary>
///
public class BinaryInferEncoding : SystemFunction {
	/// <summary>
	/// Byte-order marks checked by inferEncoding, in the order UTF-8, then UTF-16 big-endian, then
	/// little-endian.
	/// </summary>
	private static readonly byte[] UTF8_BOM = { 0xEF, 0xBB, 0xBF };
	private static readonly byte[] UTF16_BE_BOM = { 0xFE, 0xFF };
	private static readonly byte[] UTF16_LE_BOM = { 0xFF, 0xFE };

	/// <summary>
	/// Key order must match the record type registered for infer-encoding and the value array built
	/// in inferEncoding.
	/// </summary>
	private static readonly Shape resultShape = new Shape(new UnicodeString[] {
		new Twine8("encoding"), new Twine8("offset")});

	/// <summary>
	/// A supplied encoding is first checked with EncodingForName; any exception from that lookup
	/// becomes unknown-encoding before inference runs.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		var binaryValue = (BinaryValue)arguments[0].head();
		String suppliedEncoding = null;
		if (arguments.Length >= 2) {
			var encoding = arguments[1].head();
			if (encoding != null) {
				suppliedEncoding = encoding.getStringValue();
				try {
					StringUtils.EncodingForName(suppliedEncoding);
				} catch (Exception ) {
					EXPathBinaryFunctionSet.error("Unsupported encoding " + suppliedEncoding, EXPathBinaryFunctionSet.ERROR_UNKNOWN_ENCODING);
				}
			}
		}
		return inferEncoding(binaryValue, suppliedEncoding);
	}

	/// <summary>
	/// A mark counts only when no encoding is supplied or the supplied one agrees with it. Generic
	/// UTF-16 agrees with either UTF-16 mark. Otherwise the supplied name is used with offset 0,
	/// with UTF-16 read as UTF-16BE, and UTF-8 is used when nothing is supplied. Example: a
	/// little-endian mark with "utf-16" gives UTF-16LE and offset 2, while a UTF-8 mark with
	/// "ISO-8859-1" gives ISO-8859-1 and offset 0.
	/// </summary>
	public static ShapedMap inferEncoding(BinaryValue value,
										   String suppliedEncoding) {
		String bomEncoding = null;
		// The upper-case copy is used only for comparisons; a supplied name with no matching mark
		// is returned in its original case.
		String suppliedEncodingUpper = suppliedEncoding?.ToUpper();
		int bomLength = 0;
		if (value.startsWith(UTF8_BOM)) {
			if (suppliedEncodingUpper == null ||
					suppliedEncodingUpper.Equals("UTF-8")) {
				bomEncoding = "UTF-8";
				bomLength = 3;
			}
		} else if (value.startsWith(UTF16_BE_BOM)) {
			if (suppliedEncodingUpper == null ||
					suppliedEncodingUpper.Equals("UTF-16") ||
					suppliedEncodingUpper.Equals("UTF-16BE")) {
				bomEncoding = "UTF-16BE";
				bomLength = 2;
			}
		} else if (value.startsWith(UTF16_LE_BOM)) {
			if (suppliedEncodingUpper == null ||
					suppliedEncodingUpper.Equals("UTF-16") ||
					suppliedEncodingUpper.Equals("UTF-16LE")) {
				bomEncoding = "UTF-16LE";
				bomLength = 2;
			}
		}

		String encoding = null;
		if (bomEncoding == null) {
			if (suppliedEncodingUpper != null) {
				encoding = suppliedEncodingUpper.Equals("UTF-16")
								? "UTF-16BE"
								: suppliedEncoding;
			} else {
				encoding = "UTF-8";
			}
		} else {
			if (suppliedEncodingUpper == null ||
					suppliedEncodingUpper.Equals(bomEncoding) ||
					(suppliedEncodingUpper.Equals("UTF-16") &&
							bomEncoding.StartsWith("UTF-16"))) {
				encoding = bomEncoding;
			} else {
				encoding = "UTF-8";
			}
		}

		// Builds the record directly with encoding then offset, the order decode-string reads back
		// by position.
		return new ShapedMap(resultShape, new GroundedValue[]
				{new StringValue(encoding),
				 Int64Value.makeIntegerValue(bomLength)});
	}
}
	    
///
/// <summary>Concatenation of BinaryValues.</summary>
///
public class BinaryInsertBefore : SystemFunction
{
	/// <summary>
	/// The offset may equal the input length, which appends. The result holds the prefix, then the
	/// inserted octets, then the suffix: 01 02 03 with offset 1 and AA gives 01 AA 02 03.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		var v1 = (BinaryValue)arguments[0].head();

        if (v1 == null) {
            return EmptySequence.INSTANCE;
        }

        var size1 = v1.getLengthInOctets();
		var offset = (int)((IntegerValue)arguments[1].head()).longValue();
		var v2 = (BinaryValue)arguments[2].head();
		// The range is checked before the absent-insert shortcut, so a bad offset raises an error
		// even when nothing would be inserted.
		EXPathBinaryFunctionSet.checkIndexInclusive(v1, offset, 0);

		// nothing to insert: return the input unchanged
		if (v2 == null) {
			// Returns the input object itself, so a hexBinary input stays hexBinary in this case.
			return v1;
		}

		// compose the result
		var size2 = v2.getLengthInOctets();
		var b3 = new byte[size1 + size2];
		Array.Copy(v1.getBinaryValue(), 0, b3, 0, offset);
		Array.Copy(v2.getBinaryValue(), 0, b3, offset, size2);
		Array.Copy(v1.getBinaryValue(), offset, b3, offset + size2, 
                size1 - offset);

		return EXPathBinaryFunctionSet.One(b3);
	}
}
	    
///
/// <summary>Concatenation of BinaryValues.</summary>
///
public class BinaryJoin : SystemFunction {	
	/// <summary>
	/// Makes two passes over the materialized sequence: the first sums the lengths to size the
	/// array and the second copies each value in order. An empty sequence gives a zero-length
	/// binary.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		var lengths = 0;

		// can't use an atomic sequence iterator because input is not binary 
		GroundedValue args = arguments[0].materialize();
		var iterator = args.iterate();
		BinaryValue argument;
		while((argument = (BinaryValue)iterator.next()) != null) {
			lengths += argument.getLengthInOctets();
		}
		var result = new byte[lengths];
		int offset = 0;
		iterator = args.iterate();
		while((argument = (BinaryValue)iterator.next()) != null) {
			var length = argument.getLengthInOctets();
			Array.Copy(argument.getBinaryValue(), 0, 
					result, offset, length);
			offset += length;
		}
		return EXPathBinaryFunctionSet.One(result);
	}
}
	    
///
/// <summary>Length of a binary stream.</summary>
///
public class BinaryLength : SystemFunction
{
	/// <summary>
	/// Argument is declared ONE, so head() is expected to be present.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		return new Int64Value(((BinaryValue)arguments[0].head()).getLengthInOctets());
	}
}
	    
///
/// <summary>Invert all bits in a virtual stream</summary>
///
public class BinaryNot : SystemFunction {
	/// <summary>
	/// An absent argument gives empty; otherwise every bit of every octet is flipped, so 0F F0
	/// becomes F0 0F.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		var argument0 = (BinaryValue)arguments[0].head();

        if (argument0 == null) {
            return EmptySequence.INSTANCE;
        }

        int length = argument0.getLengthInOctets();
		var v1 = argument0.getBinaryValue();
		var v2 = new byte[length];
		int index = 0;
		while (index < length) {
			// C# evaluates the left-hand index before the right-hand side, so both sides use the
			// same index and the increment takes effect after.
			v2[index] = (byte)~v1[index++];
		}
		return EXPathBinaryFunctionSet.One(v2);
	}
}
	    
/// <summary>Handler for bin:binary-octal()</summary>
///
public class BinaryOctal : SystemFunction {
	/// <summary>
	/// Builds a string of bits, three per octal digit, and then parses it in base 2 through
	/// inputNumber.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		var stringValue = (StringValue)arguments[0].head();
		if (stringValue == null) {
			return EmptySequence.INSTANCE;
		}

		// From version 4.0 on, whitespace and underscores are skipped.
		var hostLanguageVersion40 = getRetainedStaticContext().getPackageData().getHostLanguageVersion() >= 40;

		// Temporary accumulate bit string and convert to number
		var accumulator = new Saxon.Ejava.lang.StringBuilder();
			
		var codepoints = stringValue.getUnicodeStringValue().codePoints();
		while (codepoints.hasNext()) {
            var codepoint = codepoints.next();
			// A character outside 0 to 7 is an error unless version 40 and above is in effect and
			// it is an underscore or whitespace, which is skipped.
			if (codepoint < '0' || codepoint > '7') {
				if (hostLanguageVersion40 && (codepoint == '_' || Saxon.Hej.value.Whitespace.isWhite(codepoint))) {
					continue;
				}
				EXPathBinaryFunctionSet.error("Wrong character in base 8 binary constructor string:" + codepoint, EXPathBinaryFunctionSet.ERROR_NON_NUMERIC_CHAR);
			}
			// The digits '0' to '7' have code points whose low three bits equal their value, so
			// masking with 4, 2 and 1 yields the digit's bits, most significant first.
			accumulator.append(((codepoint & 4) == 0) ? "0" : "1");
			accumulator.append(((codepoint & 2) == 0) ? "0" : "1");
			accumulator.append(((codepoint & 1) == 0) ? "0" : "1");
		}

		// A bit count of the form 8k+1 with a leading zero drops that zero so no extra octet is
		// made: "377" gives 011111111, which becomes 11111111 and then FF. "777" keeps its leading
		// 1, giving 01 FF.
		if (accumulator.length() % 8 == 1 && accumulator.charAt(0) == '0') {
			accumulator.deleteCharAt(0);
		}

		if (accumulator.length() % 8 == 1 && accumulator.charAt(0) == '0') {
			accumulator.deleteCharAt(0);
		}

		return EXPathBinaryFunctionSet.inputNumber(accumulator.ToString(), 2, 1);
	}
}
	    
///
/// <summary>Bitwise-or of binaries</summary>
///
public class BinaryOr : SystemFunction
{

	/// <summary>
	/// An absent operand gives an empty result. Otherwise both operands must have the same length,
	/// and each octet is the OR of the pair, as F0 00 OR 0F 01 gives FF 01.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		var b1 = (BinaryValue)arguments[0].head();
		var b2 = (BinaryValue)arguments[1].head();

		if (b1 == null || b2 == null) {
			return EmptySequence.INSTANCE;
		}

		EXPathBinaryFunctionSet.checkSameLength(b1, b2);
		int length = b1.getLengthInOctets();
		
		var v1 = b1.getBinaryValue();
		var v2 = b2.getBinaryValue();
		byte[] v3 = new byte[b1.getLengthInOctets()];
		for (int i = 0; i < length; i++) {
			v3[i] = (byte) (v1[i] | v2[i]);
		}
		
		return EXPathBinaryFunctionSet.One(v3);
	}
}
	    
///
/// <summary>Pack doubles into fixed length binary streams</summary>
///
public class BinaryPackDouble : SystemFunction
{
	/// <summary>
	/// NaN is replaced by the fixed quiet pattern; any other double is packed from its IEEE 754
	/// bits into 8 octets. The octet order comes from argument 1, so 1.0 packs to 3F F0 00 00 00 00
	/// 00 00 in big-endian order.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		var var0 = (DoubleValue)arguments[0].head();
		long v0;
		if(var0.isNaN()) {
			v0 = EXPathBinaryFunctionSet.QUIET_DOUBLE_NAN;
		} else {
			v0 = BitConverter.DoubleToInt64Bits(var0.getDoubleValue()); 
		}
		return EXPathBinaryFunctionSet.pack(v0, 8, EXPathBinaryFunctionSet.endianness(arguments, 1));
	}
}

///
/// <summary>Pack floats into fixed length binary streams</summary>
///
public class BinaryPackFloat : SystemFunction {
	/// <summary>
	/// Same as pack-double for 4-octet floats. The int bits widen to long, but pack writes only the
	/// low 4 octets, so sign extension does not reach the result.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		var var0 = (FloatValue)arguments[0].head();
		int v0;
		if(var0.isNaN()) {
			v0 = EXPathBinaryFunctionSet.QUIET_SINGLE_NAN;
		} else {
			v0 = BitConverter.SingleToInt32Bits(var0.getFloatValue());
		}
		return EXPathBinaryFunctionSet.pack(v0, 4, EXPathBinaryFunctionSet.endianness(arguments, 1));
	}
}
	
    
///
/// <summary>Pack integers into fixed length binary streams</summary>
///
public class BinaryPackInteger : SystemFunction
{
	/// <summary>
	/// The value becomes minimal big-endian two's-complement octets, which are copied into a result
	/// of exactly the requested length. Negative values pre-fill it with FF so extra width is
	/// sign-extended. When the value needs more octets than length, only the low-order ones are
	/// kept: 256 at length 1 gives 00.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		var value = (IntegerValue)arguments[0].head();
		var length = (int)((IntegerValue)arguments[1].head()).longValue();
		if(length < 0) {
			EXPathBinaryFunctionSet.error("Requested length of" + 
					" integer packing is negative", 
					EXPathBinaryFunctionSet.ERROR_NEGATIVE_SIZE);
		}
		BigInteger intValue = value.asBigInteger();
		var bytes = intValue.ToByteArray(isUnsigned: false, isBigEndian: true);
		var ret = new byte[length];
		if (BigIntegerUtils.Signum(intValue) == -1)
			Array.Fill(ret, (byte)0xFF);
		var bsize = bytes.Length;
		if (EXPathBinaryFunctionSet.endianness(arguments, 2)) {
			var end = Math.Min(bsize, length);
			// Copies the low end octets right-aligned: value 1 at length 4 gives 00 00 00 01.
			Array.Copy(bytes, bsize - end, ret, length - end, end);
		} else {
			// Writes octets least significant first until either the result is full or the source
			// runs out: -2 at length 3 gives FE FF FF.
			var i = 0;
			while(i < length && bsize > 0) ret[i++] = bytes[--bsize];
		}
		return EXPathBinaryFunctionSet.One(ret);
	}
}
	    
///
/// <summary>Add "harmless data" bytes so left of the binary
/// for convenient gluing with other values</summary>
///
public class BinaryPadLeft : SystemFunction
{
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		var argument0 = (BinaryValue)arguments[0].head();
		if (argument0 == null) {
            return EmptySequence.INSTANCE;
        }

		// The third argument, when present, is the pad octet; it defaults to 0, which a new array
		// already holds, so filling is only needed when it is non-zero.
		int leader = (int)((NumericValue)arguments[1].head()).longValue();
		int padByte = 0;
		if (arguments.Length > 2) {
			padByte = (int)((NumericValue)arguments[2].head()).longValue();
		}

		if (leader < 0) {
			EXPathBinaryFunctionSet.error("Pad size is negative", EXPathBinaryFunctionSet.ERROR_NEGATIVE_SIZE);
			// error always throws; this return is never reached.
			return null;
		}

		if (padByte < 0 || 255 < padByte) {
			EXPathBinaryFunctionSet.error("Integer outside octet range in padding:" + padByte, EXPathBinaryFunctionSet.ERROR_OCTET_RANGE);
			return null;
		}

		if (leader == 0) {
			// Zero padding returns the input object unchanged, keeping its original binary type.
			return argument0;
		}

		var size = argument0.getLengthInOctets();
		var argument0Value = argument0.getBinaryValue();
        var output = new byte[size + leader];
		if (padByte != 0)
			Array.Fill(output, (byte)padByte, 0, leader);

		// Original octets follow the pad, so 01 02 with two pads of 255 gives FF FF 01 02.
		Array.Copy(argument0Value, 0, output, leader, size);
		return EXPathBinaryFunctionSet.One(output);
	}
}

///
/// <summary>Add "harmless" data bytes on the right of a binary data blob.</summary>
///
public class BinaryPadRight : SystemFunction {
	/// <summary>
	/// Mirrors pad-left but appends: 01 02 with two pads of 255 gives 01 02 FF FF. Zero padding
	/// returns the input itself.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		var argument0 = (BinaryValue)arguments[0].head();

        if (argument0 == null) {
            return EmptySequence.INSTANCE;
        }


        int trailer = (int)((NumericValue)arguments[1].head()).longValue();
		int padByte = 0;
		if (arguments.Length > 2) {
			padByte = (int)((NumericValue)arguments[2].head()).longValue();
		}

		if (trailer < 0) {
			EXPathBinaryFunctionSet.error("Pad size is negative", EXPathBinaryFunctionSet.ERROR_NEGATIVE_SIZE);
			return null;
		}

		if (padByte < 0 || 255 < padByte) {
			EXPathBinaryFunctionSet.error("Integer outside octet range in padding:" + padByte, EXPathBinaryFunctionSet.ERROR_OCTET_RANGE);
			return null;
		}

		if (trailer == 0) {
			return argument0;
		}

		var size = argument0.getLengthInOctets();
		var argument0Value = argument0.getBinaryValue();
		var output = new byte[size + trailer];
		Array.Copy(argument0Value, 0, output, 0, size);
		if (padByte != 0)
			Array.Fill(output, (byte)padByte, size, trailer);
		return EXPathBinaryFunctionSet.One(output);
	}
}
	    
///
/// <summary>Part of binary data.</summary>
///
public class BinaryPart : SystemFunction {
	/// <summary>
	/// In the two-argument form length is whatever remains after offset, clamped at 0, e.g. 5
	/// octets and offset 2 give 3. The inclusive check lets offset equal the size, which yields an
	/// empty binary.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		var argument0 = (BinaryValue)arguments[0].head();
        if (argument0 == null) {
            return EmptySequence.INSTANCE;
        }

		int offset = (int)((NumericValue)arguments[1].head()).longValue();
		int length;
		if (arguments.Length == 2) {
			length = Math.Max(0, argument0.getLengthInOctets() - offset);
		} else {
			length = (int)((NumericValue)arguments[2].head()).longValue();
		}
		EXPathBinaryFunctionSet.checkIndexInclusive(argument0, offset, length);

		// Short-circuit when section is the whole value
		if (offset == 0 && length == argument0.getLengthInOctets()) {
			// Returns the input object itself when the section covers it all, so its binary type
			// is kept.
			return argument0;
		}

		var fragment = new byte[length];
		Array.Copy(argument0.getBinaryValue(), offset, fragment, 0, length);
		return EXPathBinaryFunctionSet.One(fragment);
	}
}
	    
///
/// <summary>Shift bits of a binary rightwards or leftwards</summary>
///
public class BinaryShift : SystemFunction {
	/// <summary>
	/// A positive shift moves bits toward index 0 (left) and a negative one toward the end (right),
	/// with vacated bits zero. The shift splits into whole octets and remaining bits, and each
	/// output octet merges bits from two adjacent source octets. A shift of at least the total bit
	/// count leaves every octet zero.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		var argument0 = (BinaryValue)arguments[0].head();
		if (argument0 == null) {
			return EmptySequence.INSTANCE;
		}

		int shift = (int)((NumericValue)arguments[1].head()).longValue();
		if (shift == 0) {
			return argument0;
		}

		int size = argument0.getLengthInOctets();
		var argument0Value = argument0.getBinaryValue();
		var output = new byte[size];

		// amount to shift by
		int shiftAbs = Math.Abs(shift);
		int octetShift = shiftAbs / 8;
		int bitShift = shiftAbs % 8;

		int index = 0;
		int j = 0;
		byte carry = 0;
		if (shift > 0) {
			j = octetShift;
			int bitShiftAlt = 8 - bitShift;
						
			if (bitShift == 0) {
				while(j < size) { output[index++] = argument0Value[j++]; }
			} else {
				// Each output octet takes source octet j shifted left, plus the top bits of octet
				// j+1 carried in; the last source octet has nothing after it. For example 01 80
				// shifted by 1 gives 03 00.
				while (j < size) {
					carry = (j == size - 1) ? (byte)0 : (byte)Utils.unsignedRightShift(argument0Value[j + 1] & 0xFF, bitShiftAlt);
					// The byte widens to int for the shift, and the cast back to byte drops the
					// bits moved past the top.
					output[index] = (byte)(((argument0Value[j]) << bitShift) | carry);
					index++;
					j++;
				}
			}
		} else {
			// Output starts octetShift positions in, and each octet takes source octet j shifted
			// right, plus the low bits of the previous source octet carried into its top. For
			// example 01 80 shifted by -1 gives 00 C0.
			index = octetShift;
			int bitShiftAlt = 8 - bitShift;
			while(index < size) {
				output[index] = (byte) (Utils.unsignedRightShift((argument0Value[j] & 0xFF), bitShift) | carry);
				// With a zero bit shift bitShiftAlt is 8, so the carry casts to 0 and whole octets
				// are simply moved.
				carry = (byte) ((argument0Value[j] & 0xFF) << bitShiftAlt);
				index++;
				j++;
			}
		}
		return EXPathBinaryFunctionSet.One(output);
	}
}
	    
///
/// <summary>Convert binary octets to integers (predominantly for middleware)</summary>
///
public class BinaryToOctets : SystemFunction
{
	/// <summary>
	/// Emits one unsignedByte integer per octet in order, each from 0 to 255; a zero-length binary
	/// gives an empty sequence.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) 
    {
        BinaryValue binary = (BinaryValue)arguments[0].head();
        IList<IntegerValue> results = new List<IntegerValue>();
        foreach (var b in binary.getBinaryValue())
        {
            results.Add(new Int64Value(b & 0xFF, BuiltInAtomicType.UNSIGNED_BYTE));
        }
        return SequenceExtent.makeSequenceExtent(results);
	}
}
	    
///
/// <summary>Access double from a binary</summary>
///
public class BinaryUnpackDouble : SystemFunction
{
	/// <summary>
	/// Always reads 8 octets, so offset + 8 must fit within the value. Any NaN bit pattern is
	/// returned as the shared DoubleValue.NaN.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		var argument = (BinaryValue)arguments[0].head();
		int offset = (int)((NumericValue)arguments[1].head()).longValue();
		int length = 8;
		EXPathBinaryFunctionSet.checkIndex(argument, offset, length);
		double value = toDouble(argument.getBinaryValue(), offset, length, EXPathBinaryFunctionSet.endianness(arguments, 2));
		return Double.IsNaN(value) ? DoubleValue.NaN : new DoubleValue(value);
	}

	private static double toDouble(byte[] bytes, int offset, int len, bool bigEndian) {
		return Utils.bytesToDouble(bytes, offset, bigEndian);
    }
}

///
/// <summary>Access float from a binary</summary>
///
public class BinaryUnpackFloat : SystemFunction {

	/// <summary>
	/// Always reads 4 octets at offset, with the order taken from argument 2; any NaN pattern maps
	/// to the shared FloatValue.NaN.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		var argument = (BinaryValue)arguments[0].head();
		int offset = (int)((NumericValue)arguments[1].head()).longValue();
		int length = 4;
		EXPathBinaryFunctionSet.checkIndex(argument, offset, length);
		float value = toFloat(argument.getBinaryValue(), offset, length, EXPathBinaryFunctionSet.endianness(arguments, 2));
		if (!float.IsNaN(value))
			return new FloatValue(value);
		return FloatValue.NaN;
	}

	private float toFloat(byte[] bytes, int offset, int len, bool bigEndian) {
		return Utils.bytesToFloat(bytes, offset, bigEndian);
    }
}
	    
///
/// <summary>Access signed integer from a binary</summary>
///
public class BinaryUnpackInteger : SystemFunction
{
	/// <summary>
	/// The range check runs before the zero-length shortcut, so even length 0 needs offset inside
	/// the value. The sign bit is taken from the most significant octet, which is the first octet
	/// in big-endian order and the last in little-endian.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		var argument = (BinaryValue)arguments[0].head();
		int offset = (int)((NumericValue)arguments[1].head()).longValue();
		int length = (int)((NumericValue)arguments[2].head()).longValue();
		EXPathBinaryFunctionSet.checkIndex(argument, offset, length);
		bool bigEnd = EXPathBinaryFunctionSet.endianness(arguments, 3);

		if (length == 0) {
			return Int64Value.ZERO;
		}

		byte[] octets = argument.getBinaryValue();
		bool signBit = 0 != (octets[bigEnd ? offset : offset + length - 1] & 0x80);
		// Eight or more octets go through BigInteger; keeping length at 7 or below keeps length <<
		// 3 at 56 or less, so the seed shift stays within a long.
		if (length > 7) {
			return new BigIntegerValue(bigIntegerFromBytes(offset, length, octets, bigEnd));
		}
		// For a negative value the seed sets every bit above the unpacked width, sign-extending
		// the unsigned result. FF FE big-endian unpacks to 65534; OR with -(1 << 16) gives -2.
		long seed = signBit ? -(1L << (length << 3)) : 0;
		return new Int64Value(EXPathBinaryFunctionSet.unpack(octets, offset, length, bigEnd) | seed);
	}

	private BigInteger bigIntegerFromBytes(int offset, int len, byte[] @in, bool bigEnd) {
		return BigIntegerUtils.FromBytes(@in, offset, len, false, bigEnd);
	}
}
	    
///
/// <summary> Access unsigned integer from a binary</summary>
///
public class BinaryUnpackUnsignedInteger : SystemFunction {

	/// <summary>
	/// Reads length octets as a non-negative integer. Lengths of 8 or more use BigInteger, since an
	/// 8-octet unsigned value can exceed long.MaxValue; shorter ones fit unpack's non-negative long
	/// directly.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		var argument = (BinaryValue)arguments[0].head();
		int offset = (int)((NumericValue)arguments[1].head()).longValue();
		int length = (int)((NumericValue)arguments[2].head()).longValue();
		EXPathBinaryFunctionSet.checkIndex(argument, offset, length);
		var octets = argument.getBinaryValue();
		var bigEnd = EXPathBinaryFunctionSet.endianness(arguments, 3);

		EXPathBinaryFunctionSet.checkIndex(argument, offset, length);
		if (length == 0) {
			return Int64Value.ZERO;
		} else if (length > 7) {
			return new BigIntegerValue(bigIntegerFromBytes(octets, offset, length, bigEnd));
		}

		return new Int64Value(EXPathBinaryFunctionSet.unpack(octets, offset, length, bigEnd));
	}

	private static BigInteger bigIntegerFromBytes(byte[] @in, int offset, int len, bool bigEnd) {
		return BigIntegerUtils.FromBytes(@in, offset, len, true, bigEnd);
	}
}
	    
///
/// <summary>Bitwise-xor of binaries</summary>
///
public class BinaryXor : SystemFunction
{

	/// <summary>
	/// An absent operand gives an empty result. Otherwise both operands must have the same length,
	/// and each octet is the XOR of the pair: FF 0F with 0F 0F gives F0 00.
	/// </summary>
	public override Sequence call(XPathContext context, Sequence[] arguments) {
		var b1 = (BinaryValue)arguments[0].head();
		var b2 = (BinaryValue)arguments[1].head();

		if (b1 == null || b2 == null) {
			return EmptySequence.INSTANCE;
		}

		EXPathBinaryFunctionSet.checkSameLength(b1, b2);
		int length = b1.getLengthInOctets();

		var v1 = b1.getBinaryValue();
		var v2 = b2.getBinaryValue();
		byte[] v3 = new byte[b1.getLengthInOctets()];
		for (int i = 0; i < length; i++) {
			v3[i] = (byte) (v1[i] ^ v2[i]);
		}
		return EXPathBinaryFunctionSet.One(v3);
	}
}
}
