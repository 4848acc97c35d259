using System.Collections.Generic;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.tree.linked;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc;

/// <summary>
/// A transformer for schema documents. It takes an input schema document, in the source form prescribed by the
/// XSD specification, and applies a pre-processing transformation to convert it to a different form (expected to
/// consist of a tree of Saxon constraint components). The transformation is specified as an XSLT script held
/// in a (compiled, and schema-aware) PreparedStylesheet.
/// </summary>
public class SchemaDocumentTransformer {

        private PreparedStylesheet pss;

        public SchemaDocumentTransformer(Configuration config, string filename) {
            compileStylesheet(config, filename);
        }


        private void compileStylesheet(Configuration config, string filename) {
            try {
                // The stylesheet is located as a platform resource by name, not as a file path,
                // and compiled once per transformer instance.
                Source source = new StreamSource(Saxon.Hej.Version.platform.locateResource(filename, new List<string>()), filename);
                CompilerInfo info = config.getDefaultXsltCompilerInfo();
                pss = Compilation.compileSingletonPackage(config, info, source);
            } catch (XPathException e) {
                // Compilation failures are rethrown as SchemaException, so constructing the
                // transformer either succeeds completely or throws.
                throw new SchemaException(e);
            }
        }

        /*@NotNull*/

    public TreeInfo transform(SchemaCompiler compiler, PipelineConfiguration pipe, SchemaElement referrer, NodeInfo input, GlobalParameterSet @params) {
            try {
                XsltController controller = pss.newController();
                controller.initializeController(@params);
                // Durability.LASTING is requested because the result tree survives as a schema
                // document beyond this call.
                LinkedTreeBuilder build = new LinkedTreeBuilder(pipe, Durability.LASTING);
                // The node factory lets the builder create schema-aware element nodes tied to this
                // compiler and referring element.
                build.setNodeFactory(new SchemaNodeFactory(compiler, pipe, referrer));
                // Relative output URIs in the stylesheet resolve against the input document's
                // system ID.
                controller.setBaseOutputURI(input.getSystemId());
                controller.setGlobalContextItem(input);
                controller.applyTemplates(input, new TreeReceiver(build));
                // The result is the tree built by the factory, not any principal output of the
                // controller.
                return build.getCurrentRoot().getTreeInfo();
            } catch (TransformerException e) {
                throw new SchemaException(e);
            }
    }
}
