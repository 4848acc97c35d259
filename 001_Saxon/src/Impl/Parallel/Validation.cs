using System.Collections.Generic;
using System.Threading.Tasks;
using Saxon.Eej.ee.s9api;
using Saxon.Eej.ee.validate;
using Saxon.Hej.lib;
using Saxon.Hej.s9api;
using Saxon.Ejavax.xml.transform;

namespace Saxon.Impl.Parallel
{

    /// <summary>
    /// <c>Validation</c> provides multithreading support for schema validation.
    /// </summary>
    public class Validation
    {
        public Validation()
        {

        }

        internal static void ValidateMultiple(
            Processor processor,
            XsdSchema schema,
            IEnumerable<Source> sources,
            InvalidityHandler invalidityHandler,
            SchemaValidatorImpl.ReportList reportDocs,
            int threads)
        {

            // Each source gets its own validator, so no validator is shared between threads.
            // reportDocs.add is called from several threads, in completion order rather than
            // source order.
            System.Threading.Tasks.Parallel.ForEach(sources, source =>
            {
                var validator = schema.newValidator();
                var invalidityHandlerForDoc = invalidityHandler;
                if (invalidityHandler is InvalidityReportGenerator)
                {
                    var reporter = (InvalidityReportGeneratorEE)processor.getUnderlyingConfiguration().createValidityReporter();
                    XdmDestination dest = new XdmDestination();
                    reporter.setDestination(dest);
                    validator.setInvalidityHandler(reporter);
                    invalidityHandlerForDoc = reporter;
                }
                else
                {
                    validator.setInvalidityHandler(invalidityHandler);
                }
                try
                {
                    // A failure on one document is swallowed, so it does not stop validation of
                    // the others.
                    validator.validate(source);
                }
                catch (Saxon.Api.SaxonApiException)
                {
                    // exceptions already handled via the invalidity handler
                }

                if (invalidityHandlerForDoc is InvalidityReportGeneratorEE gen)
                {
                    reportDocs.add(new Saxon.Api.XdmNode(((XdmDestination)gen.getDestination()).getXdmNode()));
                }
            });
        }
    }
}
