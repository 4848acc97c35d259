using System.Collections.Generic;
using System.Linq;
using Saxon.Eej.config;
using Saxon.Hej.om;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// A PreparedSchema intended to contain a single-namespace set of components and constraints - typically
    /// because it was generated from a container document (such as a WSDL document)
    /// </summary>

    public class SingleNamespaceSchema : PreparedSchema {

        private NamespaceUri targetNamespace;

        public SingleNamespaceSchema(EnterpriseConfiguration config, NamespaceUri targetNamespace) : base(config) {
            this.targetNamespace = targetNamespace;
        }

        /**
          * Set the target namespace of this schema document
          * @param targetNamespace the intended target namespace
          */

        public void setTargetNamespace(NamespaceUri targetNamespace) {
            this.targetNamespace = targetNamespace;
        }

        /**
          * Get the target namespace of the schema
          * @return the target namespace of the schema
          */

        public NamespaceUri getTargetNamespace() {
            return targetNamespace;
        }

        /// <summary>
        /// The result always holds a single entry: the target namespace, mapped to an empty list.
        /// </summary>
        public override IDictionary<NamespaceUri, IList<string>> getTargetNamespaceMap() {
            Dictionary<NamespaceUri, IList<string>> ns = new Dictionary<NamespaceUri, IList<string>>();
            MapUtils.Put(ns, getTargetNamespace(), new List<string>());
            return ns;
        }

    }
}
