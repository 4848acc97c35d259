using System;
using System.Collections.Generic;
using Saxon.Callbacks;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Saxon.Ejava.util;
using Saxon.Ejava.util.function;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.dom;
using Saxon.Ejavax.xml.transform.sax;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej.s9api;
using Saxon.Hej.trans.packages;
using Saxon.Hej.tree.linked;
using Saxon.Hej.z;

using Action = Saxon.Hej.s9api.Action;

namespace Saxon.Api
{
    /// <summary>
    /// An <c>XsltExecutable</c> represents the compiled form of an XSLT stylesheet.
    /// To execute the stylesheet, it must first be loaded to form an <see cref="XsltTransformer"/>.
    /// </summary>
    /// <remarks>
    /// <para>An <c>XsltExecutable</c> is immutable, and therefore thread-safe.
    /// It is simplest to load a new <c>XsltTransformer</c> each time the
    /// stylesheet is to be run. However, the <c>XsltTransformer</c> is serially reusable
    /// within a single thread.</para>
    /// </remarks>


    [Serializable]
    public class XsltExecutable
    {

        private Processor processor;

        private Saxon.Hej.s9api.XsltExecutable jExecutable;

        /// <summary>
        /// processor stays null until InternalProcessor is assigned. Every constructing path in
        /// these files assigns it immediately.
        /// </summary>
        internal XsltExecutable(Saxon.Hej.s9api.XsltExecutable executable)
        {
            this.jExecutable = executable;
        }

        /// <summary>
        /// This is write-only and internal, so callers outside the assembly cannot re-point an
        /// executable at another processor.
        /// </summary>
        internal Processor InternalProcessor
        {
            set { this.processor = value; }
        }

        /// <summary>
        /// Gets the processor to which this executable belongs.
        /// </summary>
        public Processor Processor
        {
            get { return processor; }
        }

        /// <summary>
        /// Load the stylesheet to prepare it for execution.
        /// </summary>
        /// <returns>An XsltTransformer. It is necessary to call methods on the XsltTransformer to supply the values of
        /// any required parameters and to set the initial context node, before running
        /// the transformation.</returns>

        public XsltTransformer Load()
        {
            // Each call makes a new transformer. The executable is shared; transformers are not.
            return new XsltTransformer(jExecutable.load());
        }

        /// <summary>
        /// Load the stylesheet to prepare it for execution using the XSLT 3.0 invocation interface.
        /// </summary>
        /// <returns>A Xslt30Transformer. It is necessary to call methods on the Xslt30Transformer to supply the values of
        /// any required parameters and to set the initial context node, before running
        /// the transformation.</returns>

        public Xslt30Transformer Load30()
        {
            return new Xslt30Transformer(jExecutable.load30());
        }


        /// <summary>
        /// Generates an expression tree representation of the compiled XSLT package.
        /// </summary>
        /// <param name="destination">The destination for the XML output representing
        /// the expression tree.</param>

        public void Explain(IDestination destination)
        {
            jExecutable.explain(destination.UnderlyingDestination);
        }

        private Saxon.Hej.s9api.XsltExecutable Implementation
        {
            get { return this.jExecutable; }
        }


        /// <summary>
        /// Return a map giving details of all the global parameters defined in this package.
        /// This method enables a wrapper for a processor to be generated which will provide
        /// strong typing.
        /// </summary>
        /// <remarks>
        /// <para>This is a Saxon extension method.</para>
        /// </remarks>
        /// <returns>a map whose key is the name of the global parameter, and whose
        /// value is an instance of ParameterDetails giving the required type and cardinality.</returns>
        public Dictionary<QName, ParameterDetails> GetGlobalParameters()
        {
            Dictionary<QName, Saxon.Hej.s9api.XsltExecutable.ParameterDetails> compParams =
                jExecutable.getGlobalParameters();
            Dictionary<QName, ParameterDetails> tenParams = new Dictionary<QName, ParameterDetails>();

            foreach (KeyValuePair<QName, Saxon.Hej.s9api.XsltExecutable.ParameterDetails> kvp in compParams)
            {
                Saxon.Hej.value.SequenceType st = kvp.Value.getUnderlyingDeclaredType();
                // This needs processor to be set, because MakeXdmItemType uses its configuration.
                XdmItemType itemType = XdmItemType.MakeXdmItemType(st.getPrimaryType(), processor.Implementation);
                // The trailing space makes index 0 exist even when the indicator string is empty.
                // For example, "*" gives '*' and "" (exactly one) gives ' '.
                char occur = (Cardinality.getOccurrenceIndicator(st.getCardinality()) + " ")[0];
                XdmSequenceType seqType = new XdmSequenceType(itemType, occur);
                tenParams.Add(kvp.Key, new ParameterDetails(seqType, kvp.Value.isRequired()));
            }

            return tenParams;
        }
    }
}
