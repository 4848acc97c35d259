/*
 * Supplies the function sets used in use-when expressions as two shared instances, one built with
 * version 40 and one with 31, which getInstance hands out. The version goes to the base
 * constructor. addXPathFunctions imports the XPath 4.0 function set for version 40 and the XPath
 * 3.1 set otherwise.
 */
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;

namespace Saxon.Eej.functions.registry
{
	/// <summary>
	/// This class defines additional functions available as standard when processing
	/// XSLT 4.0 stylesheets (XSTML files with xsl:version="4.0").
	/// </summary>

	public class UseWhen40FunctionSet : UseWhen30FunctionSet
	{

		private static readonly UseWhen40FunctionSet THE_INSTANCE_31 = new UseWhen40FunctionSet(31);
		private static readonly UseWhen40FunctionSet THE_INSTANCE_40 = new UseWhen40FunctionSet(40);

		public static UseWhen30FunctionSet getInstance(int version)
		{
			// Any version other than 40, such as 30 or 31, gets the instance built with 31.
			if (version != 40)
			{
				return THE_INSTANCE_31;
			}
			else
			{
				return THE_INSTANCE_40;
			}
		}

		protected internal UseWhen40FunctionSet(int version) : base(version)
		{
		}

		protected internal override void addXPathFunctions(int version)
		{
			BuiltInFunctionSet baseXPath;
			if (version != 40)
			{
				baseXPath = XPath31FunctionSet.getInstance();
			}
			else
			{
				baseXPath = XPath40FunctionSet.getInstance();
			}
			importFunctionSet(baseXPath);
		}

	}

}
