using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Saxon.Eej.config;
using Saxon.Eej.ee.s9api;
using Saxon.Eej.ee.schema;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Xunit;
using SaxonApiException = Saxon.Api.SaxonApiException;

namespace Saxon.Tests.Schema
{
    /// <summary>
    /// Schema processing behind its gate: the tests start from XsdCompilerEE, which
    /// EnterpriseConfiguration.makeXsdCompiler makes once licensed. Schema documents in XSD form stay refused
    /// at SchemaNodeFactory's check, and SchemaCompiler's import at PreparedSchema.addSchema's, so the schema
    /// is given as its component model, read by SchemaModelLoader (XsdCompiler.importComponents), then
    /// checked and compiled by XsdCompiler.combine.
    /// The unlicensed refusal of SchemaAware and xsl:import-schema is tested in tests/Licence/LicensedProcessorTest.
    /// </summary>
    public class SchemaTest
    {
        /// <summary>
        /// Keeps every reported failure, in report order, so a test can check each one. Each
        /// Invalidity is cast to ValidationFailure, so any other kind would throw
        /// InvalidCastException here.
        /// </summary>
        private class Collector : InvalidityHandler
        {
            public readonly List<ValidationFailure> Failures = new List<ValidationFailure>();
            public void startReporting(string systemId) { }
            public void reportInvalidity(Invalidity failure) { Failures.Add((ValidationFailure)failure); }
            /// <summary>
            /// No summary sequence is returned; the tests read Failures instead.
            /// </summary>
            public Sequence endReporting() { return null; }
        }

        // An XSD 1.1 schema as its component model: simple types sku (pattern) and qty (range), an attribute
        // group, itemT and refT, orderT with a repeated choice of item and ref and an assertion, the global elements
        // item and order, order with a key on item/@id and a keyref from ref/@to (ref is nillable).
        private const string Scm = @"<scm:schema xmlns:scm='http://ns.weldelia.com/schema-component-model' xsdVersion='1.1'>
  <scm:simpleType id='S1' name='sku' variety='atomic' base='#string'><scm:pattern value='[A-Z]{2}[0-9]{3}'/></scm:simpleType>
  <scm:simpleType id='S2' name='qty' variety='atomic' base='#integer'>
    <scm:minInclusive value='1'/><scm:maxInclusive value='100'/></scm:simpleType>
  <scm:attribute id='A1' name='id' type='S1'/>
  <scm:attribute id='A2' name='qty' type='S2'/>
  <scm:attribute id='A3' name='to' type='S1'/>
  <scm:attributeGroup id='G1' name='ids'><scm:attributeUse required='true' ref='A1'/></scm:attributeGroup>
  <scm:complexType id='C1' name='itemT' base='#anyType' derivationMethod='restriction' variety='empty'>
    <scm:attributeUse required='true' ref='A1'/><scm:attributeUse ref='A2'/></scm:complexType>
  <scm:complexType id='C2' name='refT' base='#anyType' derivationMethod='restriction' variety='empty'>
    <scm:attributeUse required='true' ref='A3'/></scm:complexType>
  <scm:complexType id='C3' name='orderT' base='#anyType' derivationMethod='restriction' variety='element-only'>
    <scm:modelGroupParticle minOccurs='1' maxOccurs='unbounded'>
      <scm:choice><scm:elementParticle ref='E2'/><scm:elementParticle ref='E3'/></scm:choice></scm:modelGroupParticle>
    <scm:assertion test='count(ref) le count(item)' nsContext=''/></scm:complexType>
  <scm:element id='E1' name='order' global='true' type='C3'>
    <scm:identityConstraint ref='K1'/><scm:identityConstraint ref='K2'/></scm:element>
  <scm:element id='E2' name='item' global='true' type='C1'/>
  <scm:element id='E3' name='ref' type='C2' nillable='true'/>
  <scm:key id='K1' name='itemKey'><scm:selector xpath='item' nsContext=''/><scm:field xpath='@id' nsContext=''/></scm:key>
  <scm:keyref id='K2' name='refKey' key='K1'><scm:selector xpath='ref' nsContext=''/><scm:field xpath='@to' nsContext=''/></scm:keyref>
</scm:schema>";

        /// <summary>
        /// The URI becomes the system ID. Line numbers in reports count the newlines of the text
        /// itself.
        /// </summary>
        private static StreamSource Src(string text, string uri) => new StreamSource(new StringReader(text), uri);

        /// <summary>
        /// Each call builds a new processor and configuration, so no test shares compiled state
        /// with another.
        /// </summary>
        private static XsdCompilerEE Compiler() => new XsdCompilerEE(new Processor(new EnterpriseConfiguration()));

        // The components are read, then checked and compiled (content models into automata) as a schema.
        private static XsdSchema Compile()
        {
            XsdCompilerEE c = Compiler();
            return c.combine(c.importComponents(Src(Scm, "file:///s.scm")));
        }

        /// <summary>
        /// Returns the failures for the document. The list is empty when the document is valid.
        /// When d is given, it receives the validated, typed tree.
        /// </summary>
        private static List<ValidationFailure> Validate(string doc, XdmDestination d = null)
        {
            SchemaValidator v = Compile().newValidator();
            Collector c = new Collector();
            v.setInvalidityHandler(c);
            if (d != null) v.setDestination(d);
            try
            {
                v.validate(Src(doc, "file:///i.xml"));
            }
            catch (SaxonApiException e)
            {
                // An invalid document still ends in one summary exception once the handler has had
                // each failure. Any other SaxonApiException fails the test here.
                Assert.Contains("validation errors were reported", e.Message);
            }
            return c.Failures;
        }

        [Fact]
        public void SchemaDocumentsAreRefusedAtTheInnerChecksWithoutALicence()
        {
            // Uses a new, empty temporary directory as the licence directory, so the checks below
            // find no licence.
            string dir = Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("SAXON_LICENSE_DIR", dir);
            try
            {
                // the processor asks the configuration for its schema compiler, which it makes only once licensed
                Assert.Contains("requires a licensed", Assert.ThrowsAny<Exception>(() => new Processor(new EnterpriseConfiguration()).newXsdCompiler()).Message);
                string xsd = "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='a'/></xs:schema>";
                // Both the XSD text and the component model text are refused by compile.
                Assert.Contains("A license is needed to use schema processing",
                    Assert.ThrowsAny<Exception>(() => Compiler().compile(Src(xsd, "file:///s.xsd"))).Message);
                Assert.Contains("A license is needed to use schema processing",
                    Assert.ThrowsAny<Exception>(() => Compiler().compile(Src(Scm, "file:///s.scm"))).Message);
            }
            finally
            {
                // The variable is process-wide, so it is cleared in finally whatever the asserts
                // do, before its directory is deleted.
                Environment.SetEnvironmentVariable("SAXON_LICENSE_DIR", null);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SchemaWithTypesFacetsGroupsChoiceKeysAndAssertionCompiles()
        {
            PreparedSchema s = (PreparedSchema)Compile().getUnderlyingSchema();
            // The names are in no namespace (empty prefix, NamespaceUri.NULL), like the
            // unqualified names in Scm.
            ElementDecl order = (ElementDecl)s.getElementDecl(new StructuredQName("", NamespaceUri.NULL, "order"));
            UserComplexType orderT = (UserComplexType)order.getType();
            Assert.Equal("orderT", orderT.getName());
            // The term under the repeating particle (1 to unbounded) is the choice itself.
            Assert.IsType<ChoiceModelGroup>(orderT.getParticle().getTerm());
            Assert.Single(orderT.getAssertions());
            // These are itemKey and refKey.
            Assert.Equal(2, order.getIdentityConstraints().Count);
            Assert.NotNull(s.getElementDecl(new StructuredQName("", NamespaceUri.NULL, "item")));
            Assert.NotNull(s.getAttributeGroup(new StructuredQName("", NamespaceUri.NULL, "ids")));
            UserAtomicType qty = (UserAtomicType)s.getSchemaType(new StructuredQName("", NamespaceUri.NULL, "qty"));
            Assert.NotNull(qty.getFacet(typeof(MaxInclusiveFacet)));
            // Null means no failure: 7 lies within qty's range of 1 to 100.
            Assert.Null(qty.validateContent(Saxon.Hej.str.StringView.of("7"), null, s.getConfiguration().getConversionRules()));
        }

        [Fact]
        public void ValidInstanceValidatesAndItsNodesCarryTheirTypes()
        {
            XdmDestination d = new XdmDestination();
            // AB123 matches sku's pattern [A-Z]{2}[0-9]{3}. The qty 5 is within 1 to 100. The
            // ref's to names the item's id, so the keyref resolves. One ref against one item meets
            // count(ref) le count(item). The ref may be nilled because its declaration is
            // nillable.
            Assert.Empty(Validate("<order xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'><item id='AB123' qty='5'/><ref to='AB123' xsi:nil='true'/></order>", d));
            NodeInfo order = d.getXdmNode().children().First();
            NodeInfo item = order.children().First();
            Assert.Equal("orderT", order.getSchemaType().getName());
            Assert.Equal("itemT", item.getSchemaType().getName());
            // The attribute carries the user type qty, not a built-in type.
            Assert.Equal("qty", item.attributes().get(NamespaceUri.NULL, "qty").getType().getName());
            // The last child is the ref that carries xsi:nil='true'.
            Assert.True(order.children().Last().isNilled());
            Assert.False(item.isNilled());
        }

        [Fact]
        public void InvalidInstanceIsReportedAsValidationFailures()
        {
            List<ValidationFailure> f = Validate("<order>\n<item id='AB123' qty='500'/>\n<ref to='ZZ999'/>\n<ref to='AB123'/>\n<foo/></order>");
            Assert.Equal(4, f.Count);
            Assert.Equal(("cvc-complex-type.3", "/order[1]/item[1]/@qty", 2), (f[0].getConstraintReference(), f[0].getPath().ToString(), f[0].getLineNumber()));
            Assert.Contains("maxInclusive", f[0].getMessage());
            Assert.Equal(("cvc-complex-type.2.4", "/order[1]/foo[1]", 5), (f[1].getConstraintReference(), f[1].getPath().ToString(), f[1].getLineNumber()));
            Assert.Equal("cvc-identity-constraint.4.3", f[2].getConstraintReference());
            Assert.Contains("No referenced value found for keyRef \"refKey\": ZZ999", f[2].getMessage());
            Assert.Equal(("sec-cvc-assertion.0", "/order[1]", 1), (f[3].getConstraintReference(), f[3].getPath().ToString(), f[3].getLineNumber()));
        }

        // a mixed element with a default value that is nilled gets no default, so no content to object to (cvc-elt.5 needs 3.2 not to apply)
        [Fact]
        public void NilledMixedElementTakesNoDefault()
        {
            XsdCompilerEE c = Compiler();
            // A schema of its own: a mixed type, and a nillable element with default 5.
            SchemaValidator v = c.combine(c.importComponents(Src("<scm:schema xmlns:scm='http://ns.weldelia.com/schema-component-model' xsdVersion='1.1'>" +
                "<scm:complexType id='C1' name='mixT' base='#anyType' derivationMethod='restriction' variety='mixed'/>" +
                "<scm:element id='E1' name='e' global='true' type='C1' nillable='true' default='5'/></scm:schema>", "file:///m.scm"))).newValidator();
            XdmDestination d = new XdmDestination();
            v.setDestination(d);
            v.validate(Src("<e xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xsi:nil='true'/>", "file:///i.xml"));
            Assert.True(d.getXdmNode().children().First().isNilled());
        }

        [Fact]
        public void SchemaErrorIsReportedWithItsLine()
        {
            string bad = Scm.Replace("<scm:maxInclusive value='100'/>", "<scm:maxLength value='many'/>");
            // The error is raised while the components are read, before combine.
            SaxonApiException e = Assert.Throws<SaxonApiException>(() => Compiler().importComponents(Src(bad, "file:///s.scm")));
            Assert.Contains("Value of maxLength facet \"many\" is not an integer", e.Message);
            Assert.Equal(4, e.LineNumber);
        }

        [Fact]
        public void UnprefixedTypeNamesOfTypeAttributesAreInTheXPathDefaultNamespace()
        {
            Saxon.Hej.type.Schema small = Saxon.Tests.Functions.Behind.MakeSmallSchema(Saxon.Tests.Licence.Behind.Config);
            // With the XSD namespace as the XPath default, type='integer' names xs:integer, so the
            // attribute's typed value is an integer.
            Assert.Equal("<r>true</r>", Saxon.Tests.Licence.Behind.Run(Saxon.Tests.Licence.Behind.Link(Saxon.Tests.Licence.Behind.CompilePackage(
                "<xsl:template name='main'><r xsl:xpath-default-namespace='http://www.w3.org/2001/XMLSchema'><xsl:variable name='a' as='attribute()'>" +
                "<xsl:attribute name='a' type='integer' select='3'/></xsl:variable><xsl:value-of select='data($a) instance of integer'/></r></xsl:template>", schema: small))));
        }

        // validation and type on the instructions, behind the gate: a compilation made schema-aware by the schema it preloads
        // (as XsltCompiler.Schema does once licensed); without one they stay refused.
        [Fact]
        public void InstructionsValidateInSchemaAwareCompilation()
        {
            Saxon.Hej.type.Schema small = Saxon.Tests.Functions.Behind.MakeSmallSchema(Saxon.Tests.Licence.Behind.Config);
            // $m holds an n of 50, which the small schema rejects, as the last test shows with
            // <n>50</n>.
            string Run(string body) => Saxon.Tests.Licence.Behind.Run(Saxon.Tests.Licence.Behind.Link(Saxon.Tests.Licence.Behind.CompilePackage(
                "<xsl:template name='main'><xsl:variable name='m'><n>50</n></xsl:variable>" + body + "</xsl:template>", schema: small)));
            string Code(System.Action a) => Assert.ThrowsAny<XPathException>(a).getErrorCodeQName().getLocalPart();
            // Strict validation and xsl:type both give the small type. The unvalidated literal n
            // stays untyped.
            Assert.Equal("<r>true true false</r>", Run("<xsl:variable name='e' as='element()'><xsl:element name='n' validation='strict'>5</xsl:element></xsl:variable>" +
                "<xsl:variable name='l' as='element()'><n xsl:type='small'>7</n></xsl:variable><xsl:variable name='u' as='element()'><n>7</n></xsl:variable>" +
                "<r><xsl:value-of select='$e instance of element(*, small), $l instance of element(n, small), $u instance of element(*, small)'/></r>"));
            // default-validation='preserve' keeps the type through xsl:copy-of. Under the default
            // it is stripped.
            Assert.Equal("<r>true false</r>", Run("<xsl:variable name='e' as='element()'><xsl:element name='n' validation='strict'>5</xsl:element></xsl:variable>" +
                "<xsl:variable name='p' as='element()' default-validation='preserve'><xsl:copy-of select='$e'/></xsl:variable><xsl:variable name='s' as='element()'><xsl:copy-of select='$e'/></xsl:variable>" +
                "<r><xsl:value-of select='$p instance of element(*, small), $s instance of element(*, small)'/></r>"));
            // Strict validation of an invalid n raises XTTE1510, and validation against a named
            // type raises XTTE1540, for elements and attributes alike.
            Assert.Equal("XTTE1510", Code(() => Run("<xsl:copy-of select='$m/n' validation='strict'/>")));
            Assert.Equal("XTTE1540", Code(() => Run("<xsl:variable name='c' as='element()'><xsl:copy-of select='$m/n' type='small'/></xsl:variable>")));
            Assert.Equal("XTTE1510", Code(() => Run("<xsl:document validation='strict'><xsl:sequence select='$m/n'/></xsl:document>")));
            Assert.Equal("XTTE1540", Code(() => Run("<r><xsl:attribute name='a' type='small' select='50'/></r>")));
            // These are static errors, raised at compilation, with no run.
            Assert.Equal("XTSE1520", Code(() => Saxon.Tests.Licence.Behind.CompilePackage("<xsl:template name='main'><n xsl:type='big'/></xsl:template>", schema: small)));
            Assert.Equal("XTSE1505", Code(() => Saxon.Tests.Licence.Behind.CompilePackage("<xsl:template name='main'><xsl:element name='n' type='small' validation='lax'/></xsl:template>", schema: small)));
            // Compiled without a schema, the same instruction is refused with XTSE1660.
            Assert.Equal("XTSE1660", Code(() => Saxon.Tests.Licence.Behind.CompilePackage("<xsl:template name='main'><xsl:element name='n' validation='strict'/></xsl:template>")));
        }

        // an "eq" filter that the optimizer turns into a key keeps the type error of the comparison (xs:integer key value, xs:string sought)
        [Fact]
        public void EqFilterMadeIntoKeyKeepsTypeError()
        {
            // $d is validated strictly, so its n has the typed value that is compared with the
            // string '5'.
            Assert.Equal("XPTY0004", Assert.ThrowsAny<XPathException>(() => Saxon.Tests.Licence.Behind.Run(Saxon.Tests.Licence.Behind.Link(Saxon.Tests.Licence.Behind.CompilePackage(
                "<xsl:variable name='d' as='document-node()'><xsl:document validation='strict'><n>5</n></xsl:document></xsl:variable><xsl:template name='main'><xsl:sequence select=\"$d//n[. eq '5']\"/></xsl:template>",
                schema: Saxon.Tests.Functions.Behind.MakeSmallSchema(Saxon.Tests.Licence.Behind.Config))))).getErrorCodeQName().getLocalPart());
        }

        // validation="strip", the default of a literal result element, untypes the nodes it copies; a temporary tree keeps them (XSLT 3.0 9.4)
        [Fact]
        public void StripUntypesCopiedNodesButATemporaryTreeKeepsTheirTypes()
        {
            Saxon.Hej.type.Schema small = Saxon.Tests.Functions.Behind.MakeSmallSchema(Saxon.Tests.Licence.Behind.Config);
            // $w's n is copied under the literal w, and $t's n under the temporary tree's document
            // node.
            Assert.Equal("<r>false true</r>", Saxon.Tests.Licence.Behind.Run(Saxon.Tests.Licence.Behind.Link(Saxon.Tests.Licence.Behind.CompilePackage(
                "<xsl:template name='main'><xsl:variable name='e' as='element()'><xsl:element name='n' validation='strict'>5</xsl:element></xsl:variable>" +
                "<xsl:variable name='w' as='element()'><w><xsl:sequence select='$e'/></w></xsl:variable><xsl:variable name='t'><xsl:sequence select='$e'/></xsl:variable>" +
                "<r><xsl:value-of select='$w/n instance of element(*, small), $t/n instance of element(*, small)'/></r></xsl:template>", schema: small))));
        }

        // a source sent with options that ask for validation against a schema (as the transformer's, past its licence check) is validated
        [Fact]
        public void SourceSentWithValidatingOptionsIsValidated()
        {
            EnterpriseConfiguration config = Saxon.Tests.Licence.Behind.Config;
            // Every document sent with these options is validated strictly against the small
            // schema.
            ParseOptions options = config.getParseOptions().withSchemaValidationMode(Validation.STRICT).withSchema(Saxon.Tests.Functions.Behind.MakeSmallSchema(config));
            NodeInfo Send(string doc)
            {
                Saxon.Hej.@event.Builder b = TreeModel.TINY_TREE.makeBuilder(config.makePipelineConfiguration());
                Saxon.Hej.@event.Sender.send(Src(doc, "file:///i.xml"), b, options);
                return b.getCurrentRoot();
            }
            Assert.Equal("small", Send("<n>5</n>").children().First().getSchemaType().getName());
            // The invalid 50 makes send throw, so no tree is returned.
            Assert.ThrowsAny<XPathException>(() => Send("<n>50</n>"));
        }
    }
}
