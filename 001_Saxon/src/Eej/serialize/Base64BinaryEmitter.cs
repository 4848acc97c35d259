using System;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.value;

namespace Saxon.Eej.serialize;

/**
 * Extension to Emitter to support the base64Binary output method. The text content of the result
 * is base64-encoded; it is decoded to obtain the binary output.
 */
public class Base64BinaryEmitter : BinaryEmitter {

    /**
     * Create an emitter that writes the decoded binary content to the supplied destination.
     *
     * @param stream the output destination (stream, writer, uri, file, etc)
     * @param pipe   Pipeline configuration
     */
    public Base64BinaryEmitter(StreamResult stream, PipelineConfiguration pipe) : base(stream, pipe) {

    }

    /**
     * Convert the characters of a text node, after whitespace normalization, from base64 into
     * their binary representation.
     *
     * @param chars the characters in a character node delivered to the serializer
     * @return the decoded binary value
     */
    protected internal override byte[] textNodeToBinary(UnicodeString chars) {
        // Whitespace is normalized before decoding, so spaces or line breaks inside the text do
        // not reach the base64 decoder. Each text node is decoded as one unit.
        return new Base64BinaryValue(Whitespace.normalizeWhitespace(chars)).getBinaryValue();
    }
}
