using Saxon.Ejavax.xml.transform;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema
{
    /// <summary>A source of schema components that are already compiled: the components of a given schema.</summary>
    public class PrecompiledSchemaSource : Source
    {
        private readonly Schema schema;
        private string systemId;

        public PrecompiledSchemaSource(Schema schema) => this.schema = schema;

        public Schema getSchema() => schema;

        public string getSystemId() => systemId;

        public void setSystemId(string uri) => systemId = uri;
    }
}
