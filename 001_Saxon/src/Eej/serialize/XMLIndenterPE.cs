using Saxon.Impl.Helpers;
using System;
using Saxon.Hej.om;
using Saxon.Hej.serialize;
using Saxon.Hej.value;

using NumberFormatException = Saxon.Ejava.lang.NumberFormatException;
using Properties = Saxon.Ejava.util.Properties;
using StringTokenizer = Saxon.Ejava.util.StringTokenizer;
using Saxon.Hej.trans;
using Saxon.Hej.str;

namespace Saxon.Eej.serialize
{

	/// <summary>
	/// The XMLIndenterPE class.
	/// It covers the extra output properties supported in Professional Edition
	/// </summary>

	public class XMLIndenterPE : XMLIndenter
	{
		/// <summary>
		/// Stays null until a double-space property is seen; null means no element is
		/// double-spaced.
		/// </summary>
		private System.Collections.Generic.ISet<NodeName> doubleSpacedElements;
		private int indentSpaces = 3;
		private int lineLength = 80;

		/// <summary>
		/// Create an XMLIndenterPE and initialise variables </summary>
		/// <param name="next"> ultimate Destination for output of this XMLEmitter </param>

		public XMLIndenterPE(XMLEmitter next) : base(next)
		{
		}

		/// <summary>
		/// Set the output properties </summary>
		/// <param name="props"> The output properties </param>

		public override void setOutputProperties(Properties props)
		{
			base.setOutputProperties(props);
			string sindent = props.getProperty(SaxonOutputKeys.INDENT_SPACES);
			if (sindent == null)
			{
				indentSpaces = 3;
			}
			else
			{
				try
				{
					// Trimmed so " 4 " parses. A value that fails to parse falls back to 3.
					indentSpaces = Utils.ParseInt(Whitespace.trim(sindent));
				}
				catch (NumberFormatException)
				{
					indentSpaces = 3;
				}
			}
			sindent = props.getProperty(SaxonOutputKeys.LINE_LENGTH);
			// Unlike indent-spaces, an absent line-length keeps the current value instead of
			// resetting to 80; on first use that value is the initial 80.
			if (sindent != null)
			{
				try
				{
					lineLength = Utils.ParseInt(Whitespace.trim(sindent));
				}
				catch (NumberFormatException)
				{
					lineLength = 80;
				}
			}

			sindent = props.getProperty(SaxonOutputKeys.DOUBLE_SPACE);
			// An absent double-space keeps any earlier set, while a present one replaces it
			// entirely. An empty value gives an empty set.
			if (sindent != null)
			{
				doubleSpacedElements = new System.Collections.Generic.HashSet<Saxon.Hej.om.NodeName>(8);
                StringTokenizer tok = new StringTokenizer(sindent, " \t\r\n");
				while (tok.hasMoreTokens())
				{
					string tok2 = tok.nextToken();
					// Each token is parsed as an EQName, and the lookup in isDoubleSpaced uses
					// NodeName equality.
					doubleSpacedElements.Add(Saxon.Hej.om.FingerprintedQName.fromEQName(tok2));
				}
			}
		}

        protected internal override bool isDoubleSpaced(NodeName name)
        {
            return doubleSpacedElements != null && doubleSpacedElements.Contains(name);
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
