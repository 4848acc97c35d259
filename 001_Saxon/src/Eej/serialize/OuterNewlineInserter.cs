using Saxon.Hej.str;
using Saxon.Hej.serialize;


using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.om;
using Saxon.Hej.@event;

namespace Saxon.Eej.serialize
{

	/// <summary>
	/// This class is an <seealso cref="Receiver"/>; it inserts a linefeed character before and after
	/// any top-level element node, in an XML document. It assumes that it receives no
	/// other nodes (that is, it acts at the level below the document node).
	/// It is used on the output side of a transformation, after construction
	/// of the final result tree.
	/// </summary>


	public class OuterNewlineInserter : ProxyReceiver
	{
		/// <summary>
		/// Counts open elements, so zero means the next event sits at document top level, outside
		/// the root element.
		/// </summary>
		private int level = 0;
		/// <summary>
		/// Becomes false at the first startElement and stays false, even after that element closes.
		/// It decides which side of a top-level comment or PI gets the newline.
		/// </summary>
		private bool beforeFirstElement = true;

		/// <summary>
		/// Create an OuterNewlineInserter </summary>
		/// <param name="next"> the XMLEmitter where the serialized output is sent </param>

		public OuterNewlineInserter(XMLEmitter next) : base(next)
		{
		}

		public override void open()
		{
			nextReceiver.open();
		}

		/// <summary>
		/// Output an element start tag. </summary>
		/// <param name="elemName">   The element name (tag) </param>
		/// <param name="type">       The element's type annotation, as a fingerprint </param>
		/// <param name="attributes"> The element's attributes </param>
		/// <param name="namespaces"> The in-scope namespaces (only relevant for elements since they can declare namespaces) </param>
		/// <param name="location">   The location of the node in the source </param>
		/// <param name="properties"> Bit field holding any special properties of the element (for internal use) </param>

		public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Hej.s9api.Location location, int properties)
		{
			nextReceiver.startElement(elemName, type, attributes, namespaces, location, properties);
			level++;
			beforeFirstElement = false;
		}

		/// <summary>
		/// Output an element end tag.
		/// </summary>
		public override void endElement()
		{
			level--;
			nextReceiver.endElement();
		}

		/// <summary>
		/// Notify a processing instruction
		/// </summary>
		/// <param name="target"> The PI name </param>
		/// <param name="data">   The data portion of the processing instruction </param>
		/// <param name="locationId"> </param>
		/// <param name="properties"> </param>

		public override void processingInstruction(string target, UnicodeString data, Hej.s9api.Location locationId, int properties)
		{
			// Before the first element a top-level PI is followed by a newline; after it, one is
			// preceded by a newline. So comment, root, comment gives
			// "<!--a-->\n<root/>\n<!--b-->".
			if (level == 0 && !beforeFirstElement)
			{
				characters(NEWLINE, locationId, 0);
			}
			nextReceiver.processingInstruction(target, data, locationId, properties);
			if (level == 0 && beforeFirstElement)
			{
				characters(NEWLINE, locationId, 0);
			}
		}

		/// <summary>
		/// Notify a comment. </summary>
		/// <param name="chars"> The content of the comment </param>
		/// <param name="locationId"> </param>
		/// <param name="properties"> </param>

		public override void comment(UnicodeString chars, Hej.s9api.Location locationId, int properties)
		{
			// Same placement rule as for processing instructions. Comments inside elements (level
			// above zero) pass through untouched.
			if (level == 0 && !beforeFirstElement)
			{
				characters(NEWLINE, locationId, 0);
			}
			nextReceiver.comment(chars, locationId, properties);
			if (level == 0 && beforeFirstElement)
			{
				characters(NEWLINE, locationId, 0);
			}
		}

		private static readonly UnicodeString NEWLINE = StringConstants.NEWLINE;

	}

}
