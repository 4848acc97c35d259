using System;
using Saxon.Eej.xsltextn;
using Saxon.Hej;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.z;
using Saxon.Impl.Helpers;
using Type = System.Type;

namespace Saxon.Eej.config.pe
{
    /// <summary>
    /// Implementation of the ConfigurationReader to use when running Saxon-EE.
    /// </summary>
    public class ConfigurationReaderPE : ConfigurationReader
    {

        /// <summary>
        /// Handler for extension elements within a saxon.cfg file.
        /// </summary>
        /// <param name="atts"></param>
        protected internal override void readExtensionElement(Saxon.Hej.om.AttributeMap atts)
        {
            // No additional syntax is supported in this release
            base.readExtensionElement(atts);
        }
    }
}
