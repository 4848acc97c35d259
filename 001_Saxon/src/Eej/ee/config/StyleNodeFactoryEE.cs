/*
 * Supplies the stylesheet compiler with EE objects: an AccumulatorRegistryEE, a
 * PrincipalStylesheetModuleEE and, for the one element code tested in makeXSLElement, an
 * XSLImportSchemaEE.
 */
using Saxon.Eej.ee.schema;
using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.trans;
using Saxon.Eej.config.pe;
using Saxon.Hej;
using Saxon.Hej.style;
using Saxon.Hej.tree.linked;

namespace Saxon.Eej.ee.config
{
	public class StyleNodeFactoryEE : StyleNodeFactoryPE
	{
		public StyleNodeFactoryEE(Configuration config, Compilation compilation) : base(config, compilation)
		{
		}

		public override AccumulatorRegistryEE makeAccumulatorManager()
		{
			return new AccumulatorRegistryEE();
		}

		public override PrincipalStylesheetModule newPrincipalModule(XSLPackage node)
		{
			return new PrincipalStylesheetModuleEE(node);
		}

		/// <summary>
		/// Only that code gets an EE element; the parent is not used for it, and every other code
		/// goes to the base factory with its parent unchanged.
		/// </summary>
		internal protected override StyleElement makeXSLElement(int f, NodeImpl parent)
		{
			// Add EnterpriseEdition instructions

			if (f == 164) // xsl:import-schema
			{
				return new XSLImportSchemaEE();
			}
			else
			{
				return base.makeXSLElement(f, parent);
			}
		}
	}
}
