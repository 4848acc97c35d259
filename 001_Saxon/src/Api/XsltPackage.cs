using System;
using System.IO;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej.style;
using Saxon.Hej.trace;
using Saxon.Hej.trans;

namespace Saxon.Api
{
    /// <summary>
    /// An <c>XsltPackage</c> represents a compiled XSLT library package. It may be imported into
    /// other packages, linked into an executable, or saved in exported form.
    /// </summary>

    [Serializable]
    public class XsltPackage
    {
        private Saxon.Hej.s9api.XsltPackage package;

        /// <summary>
        /// The processor is kept so XsltCompiler.ImportPackage can check, by reference, that the
        /// package came from the same Processor.
        /// </summary>
        internal XsltPackage(Processor p, Saxon.Hej.s9api.XsltPackage pp)
        {
            package = pp;
            this.Processor = p;
        }

        /// <summary>
        /// Gets the processor on which this package was compiled.
        /// </summary>
        public Processor Processor
        {
            get;
        }

        /// <summary>
        /// Gets the name of the package.
        /// </summary>
        public string PackageName
        {
            get { return package.getName(); }
        }

        /// <summary>
        /// Gets the version of the package.
        /// </summary>
        public string Version
        {
            get { return package.getVersion(); }
        }

        /// <summary>
        /// Link this package into an executable stylesheet.
        /// </summary>
        /// <returns>The executable stylesheet.</returns>
        /// <exception cref="SaxonApiException">If linking fails.</exception>
        public XsltExecutable Link()
        {
            try
            {
                // The executable is given this package's processor. XPathException from linking is
                // rethrown as SaxonApiException.
                return new XsltExecutable(package.link()) { InternalProcessor = this.Processor };
            }
            catch (XPathException e)
            {
                throw new SaxonApiException(e);
            }
        }

        /// <summary>
        /// Write the package in exported form to the supplied stream.
        /// </summary>
        /// <param name="stream">The destination stream.</param>
        /// <exception cref="SaxonApiException">If the export fails.</exception>
        public void Save(Stream stream)
        {
            // The exported form is written to the caller's stream using the configuration of the
            // processor that compiled the package.
            ExpressionPresenter presenter = new ExpressionPresenter(
                package.getProcessor().getUnderlyingConfiguration(), new StreamResult(stream), true);
            try
            {
                package.getUnderlyingPreparedPackage().export(presenter);
            }
            catch (XPathException e)
            {
                throw new SaxonApiException(e);
            }
        }

        /// <summary>
        /// Get the underlying compiled stylesheet package.
        /// </summary>
        public StylesheetPackage getUnderlyingPreparedPackage()
        {
            return package.getUnderlyingPreparedPackage();
        }

        internal Saxon.Hej.s9api.XsltPackage GetUnderlyingXsltPackage()
        {
            return package;
        }
    }
}
