using System;
using System.IO;
using Saxon.Hej.str;
using Saxon.Hej.@event;
using Saxon.Hej.serialize;



using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.value;

using File = Saxon.Ejava.io.File;
using FileNotFoundException = Saxon.Ejava.io.FileNotFoundException;
using IllegalArgumentException = Saxon.Ejava.lang.IllegalArgumentException;

namespace Saxon.Eej.serialize
{


	/// <summary>
	/// This <b>Emitter</b> provides a minimal serialization method (Q{http://saxon.sf.net/}base64binary or Q{http://saxon.sf.net/}hexbinary), which extracts text 
	/// node children and decodes them into bytes using the appropriate encoding.
	/// </summary>

	public abstract class BinaryEmitter : Emitter
	{

		/// <summary>
		/// Either taken from the StreamResult or opened by makeOutputStream; close only closes it
		/// in the second case.
		/// </summary>
		protected internal Stream outputStream;
		/// <summary>
		/// True only when this emitter opened the file itself, so a stream supplied by the caller
		/// is left open for the caller.
		/// </summary>
		private bool mustClose;

        /// <summary>
        /// Create a BinaryEmitter </summary>
        /// <param name="streamResult"> The destination of the serialized output </param>
        /// <param name="pipe"> Pipeline configuration </param>

        public BinaryEmitter(Saxon.Ejavax.xml.transform.stream.StreamResult streamResult,
		    PipelineConfiguration pipe)
        {
            setPipelineConfiguration(pipe);
            // The destination is resolved during construction. A missing destination therefore
            // fails here, and a file named by system ID is created even if no text is ever
            // written.
            outputStream = makeOutputStream(streamResult);
        }

        
		/// <summary>
		/// Open, document, element, PI and comment events are all ignored. Only text content
		/// produces bytes.
		/// </summary>
		public override void open()
		{
		}

		/// <summary>
		/// Output start of document notification.
		/// </summary>
		/// <exception cref="XPathException"> if an error occurs </exception>

		public override void startDocument(int properties)
		{
		}

		/// <summary>
		/// End of document
		/// </summary>
		/// <exception cref="XPathException"> if an error occurs </exception>

		public override void endDocument()
		{
		}

		/// <summary>
		/// Output element start tag
		/// </summary>
		/// <param name="elemName">   The element name (tag) </param>
		/// <param name="type">       The schema type of the element, or
		///                       <seealso cref="Hej.type.Untyped#getInstance()"/> if unknown </param>
		/// <param name="attributes"> The element's attributes </param>
		/// <param name="namespaces"> The in-scope namespaces </param>
		/// <param name="location">   A location identifier for the instruction.
		/// 
		/// 
		/// </param>
		/// <exception cref="XPathException"> if an error occurs </exception>

		public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Hej.s9api.Location location, int properties)
		{
		}

		/// <summary>
		/// Output element end tag
		/// </summary>
		/// <exception cref="XPathException"> if an error occurs </exception>

		public override void endElement()
		{
		}

        /// <summary>
        /// Character data
        /// </summary>
        /// <param name="chars">      The characters to be output </param>
        /// <param name="locationId"> </param>
        /// <param name="properties"> Bit field holding additional properties </param>
        /// <exception cref="XPathException"> if an error occurs </exception>

        public override void characters(UnicodeString chars, Hej.s9api.Location locationId, int properties)
        {
            // Each text event is decoded on its own and appended. Content split across events must
            // therefore break on a whole-byte boundary, for example an even number of hex digits
            // per chunk.
            byte[] content = textNodeToBinary(chars.tidy());
            try
            {
                outputStream.Write(content, 0, content.Length);
            }
            catch (IOException e)
            {
                // I/O failures are rethrown as XPathException so callers deal with one error type.
                throw new XPathException((Exception)e);
            }
        }

		/// <summary>
		/// Abstract method to be supplied by subclasses: decode a string into a sequence of bytes. Note that whitespace
		/// removal is always applied to the input string before calling this method.
		/// </summary>
		/// <param name="chars"> the string to be decoded </param>
		/// <returns> the decoded result </returns>

		protected internal abstract byte[] textNodeToBinary(UnicodeString chars);

        /// <summary>
        /// Output a processing instruction
        /// </summary>
        /// <param name="name">       The PI name </param>
        /// <param name="data">       The data portion of the processing instruction </param>
        /// <param name="locationId"> </param>
        /// <param name="properties"> Bit field holding additional properties (currently unused) </param>
        /// <exception cref="XPathException"> if an error occurs </exception>

        public override void processingInstruction(string name, UnicodeString data, Hej.s9api.Location locationId, int properties)
        {
        }

        /// <summary>
        /// Handle a comment.
        /// </summary>
        /// <param name="content">    The characters making up the content of the comment (without the &lt;!-- and --&gt; delimiters) </param>
        /// <param name="locationId"> </param>
        /// <param name="properties"> </param>
        /// <exception cref="XPathException"> if an error occurs </exception>

        public override void comment(UnicodeString content, Hej.s9api.Location locationId, int properties)
        {
        }

		/// <summary>
		/// Close the output file
		/// </summary>

		public override void close()
		{
			try
			{
				// Only a stream this emitter created is closed; a stream taken from the
				// StreamResult stays open.
				if (mustClose && outputStream != null)
				{
					outputStream.Close();
				}
			}
			catch (IOException err)
			{
				throw new XPathException((Exception)err);
			}
		}

        public override bool usesTypeAnnotations()
        {
            // Only text is written, so schema type annotations on the result nodes have no effect.
            return false;
        }

		/// <summary>
		/// Make an output stream from a StreamResult. Note that we don't use any Writer that the
		/// StreamResult might hold, because this is binary output.
		/// </summary>
		/// <param name="streamResult"> the destination </param>
		/// <returns> an OutputStream </returns>
		/// <exception cref="XPathException"> if any failure occurs </exception>

		protected internal Stream makeOutputStream(Saxon.Ejavax.xml.transform.stream.StreamResult streamResult)
		{
			// A stream already held by the StreamResult takes precedence over its system ID.
			if (streamResult.getOutputStream() != null)
			{
				return streamResult.getOutputStream();
			}

			string systemId = streamResult.getSystemId();

			if (systemId == null)
			{
				// With neither a stream nor a system ID there is nowhere to write.
				throw new XPathException("BinaryEmitter result has no system ID or output stream defined",
					"SXRD0004");
			}
			else
			{
				try
				{
					File f = ExpandedStreamResult.makeWritableOutputFile(systemId);
					// FileMode.Create replaces any existing file at that path.
					outputStream = new FileStream(f.getPath(), FileMode.Create); 
					// Once recorded here, a later call with the same StreamResult returns this
					// stream through the first branch instead of reopening the file.
					streamResult.setOutputStream(outputStream);
					mustClose = true;
				}
                catch (Exception ex) when (ex is FileNotFoundException || ex is System.UriFormatException || ex is IllegalArgumentException)
                {
                    // Only these three exception types are translated to SXRD0004; other
                    // exceptions from opening the file propagate as thrown.
                    throw new XPathException("Unable to write to output destination", ex).withErrorCode("SXRD0004");
                }
			}
			return outputStream;
		}

    }

}
