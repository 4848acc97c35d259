/*
 * Passes a subtree on without validating it. Elements are forwarded as untyped and attributes as
 * untypedAtomic, with ID and IDREF property bits set from their incoming types, or cleared when
 * the host language is XQuery. getChildValidator returns this same object, so every descendant is
 * skipped as well, and no constraint checker is supplied.
 */
using Saxon.Api;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.validate
{
	/**
	 * An "ContentValidator" that performs no validation actions at all.
	 */

	public class SkipValidator : ContentValidator
	{
		private const int IS_ID = 2048;
		private const int IS_IDREF = 4096;
		private const int ID_IDREF_CHECKED = 8192;

		private bool stripIdProperty;

		public SkipValidator(Receiver next) : base(next)
		{
			setPipelineConfiguration(next.getPipelineConfiguration());
		}


		public override void setPipelineConfiguration(PipelineConfiguration pipe)
		{
			base.setPipelineConfiguration(pipe);
			// Under XQuery, ID and IDREF marks are removed rather than derived from types.
			stripIdProperty = pipe.getHostLanguage() == HostLanguage.XQUERY;
		}

		public override SchemaType getSchemaType()
		{
			return null;
		}

		protected internal override ConstraintChecker getConstraintChecker()
		{
			return null;
		}

		public override void startElement(NodeName elemName, SchemaType type,
                                          AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties)
		{

			int props = properties;
			if (!stripIdProperty)
			{
				// Types are inspected only once: an element already carrying ID_IDREF_CHECKED
				// keeps its bits, and untyped elements get none.
				if (type != Untyped.INSTANCE && !ReceiverOption.contains(properties, ID_IDREF_CHECKED))
				{
					if (type.isIdType())
					{
						props |= IS_ID;
					}
					else if (type.isIdRefType())
					{
						props |= IS_IDREF;
					}
					props |= ID_IDREF_CHECKED;
				}
			}
			// The value 16 is always masked out of the element properties before forwarding.
			props &= ~16;

            AttributeMap atts2;
            try
            {
                atts2 = attributes.apply(att => {
                    int p = att.getProperties();
                    if (!stripIdProperty && !ReceiverOption.contains(p, ID_IDREF_CHECKED))
                    {
                        SimpleType t = att.getType();
                        if (t.isIdType())
                        {
                            p |= IS_ID;
                        }
                        else if (t.isIdRefType())
                        {
                            p |= IS_IDREF;
                        }
                        p |= ID_IDREF_CHECKED;
                    }
                    if (stripIdProperty)
                    {
                        p &= ~(IS_ID | IS_IDREF);
                        p |= ID_IDREF_CHECKED;
                    }
                    // The type annotation is replaced by untypedAtomic, while the name, value,
                    // location and adjusted properties are kept.
                    return new AttributeInfo(att.getNodeName(), BuiltInAtomicType.UNTYPED_ATOMIC, att.getValue(), att.getLocation(), p);
                });
            }
            catch (UncheckedXPathException e)
            {
                // Errors raised inside the lambda arrive wrapped as unchecked exceptions and are
                // rethrown as the XPathException they carry.
                throw e.getXPathException();
            }

            getNextReceiver().startElement(elemName, Untyped.INSTANCE, atts2, namespaces, location, props);
		}


		protected internal override ContentValidator getChildValidator()
		{
			return this;
		}

        public override void append(Item item, Location locationId, int copyNamespaces)
        {
            // Nodes are handed to decompose with their location and namespace option, while any
            // other item goes straight to the next receiver.
            if (item is NodeInfo ni)
            {
                decompose(ni, locationId, copyNamespaces);
            }
            else
            {
                nextReceiver.append(item, locationId, copyNamespaces);
            }
        }
	}
}
