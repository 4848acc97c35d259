using Saxon.Hej.serialize;
using Saxon.Impl.Helpers;


using Properties = Saxon.Ejava.util.Properties;
using IllegalArgumentException = Saxon.Ejava.lang.IllegalArgumentException;
using NumberFormatException = Saxon.Ejava.lang.NumberFormatException;
using Saxon.Hej.@event;

namespace Saxon.Eej.serialize
{
	/// <summary>
	/// The HTMLIndenterPE class.
	/// It covers the extra output properties supported in Professional Edition
	/// </summary>
	public class HTMLIndenterPE : HTMLIndenter
	{
		/// <summary>
		/// Defaults of 3 spaces and 80 columns apply until setOutputProperties runs, and again
		/// whenever a property is absent or fails to parse.
		/// </summary>
		private int indentSpaces = 3;
		private int lineLength = 80;

		/// <summary>
		/// Create an HTMLIndenter and initialise variables </summary>
		/// <param name="next"> ultimate Destination for output of this XMLEmitter </param>

		public HTMLIndenterPE(Receiver next, string method) : base(next, method)
		{
		}


		/// <summary>
		/// Set the output properties </summary>
		/// <param name="props"> The output properties </param>
		public override void setOutputProperties(Properties props)
		{
			base.setOutputProperties(props);
			string sindent = props.getProperty(SaxonOutputKeys.INDENT_SPACES);
			// Each call resets an absent value to its default rather than keeping one set by an
			// earlier call.
			if (sindent == null)
			{
				indentSpaces = 3;
			}
			else
			{
				// A malformed value does not raise an error here; it falls back to 3. No range
				// check is made on a value that parses.
				try
				{
					indentSpaces = Utils.ParseInt(sindent);
				}
				catch (NumberFormatException)
				{
					indentSpaces = 3;
				}
			}
			sindent = props.getProperty(SaxonOutputKeys.LINE_LENGTH);
			if (sindent == null)
			{
				lineLength = 80;
			}
			else
			{
				try
				{
					lineLength = Utils.ParseInt(sindent);
				}
				catch (NumberFormatException)
				{
					lineLength = 80;
				}
			}
		}

		/// <summary>
		/// Get the number of spaces by which to indent </summary>
		/// <returns> the indentation width </returns>

		protected internal override int getIndentation()
		{
			return indentSpaces;
		}

		/// <summary>
		/// Get the length of a line </summary>
		/// <returns> the line length </returns>

		protected internal override int getLineLength()
		{
			return lineLength;
		}


	}

}
