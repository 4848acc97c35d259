using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Saxon.Impl.Dom
{

    public class DomDocumentTree : Saxon.Hej.om.GenericTreeInfo {

        public DomDocumentTree(XmlDocument doc, string baseURI, Saxon.Hej.Configuration config) : base(config)
        {
            setRootNode(wrap(doc));
            setSystemId(baseURI);
        }

        public DomNodeWrapper wrap(XmlNode node) {
            return DomNodeWrapper.makeWrapper(node, this);
        }

        public override Saxon.Hej.om.NodeInfo selectID(string id, bool getParent)
        {
            XmlDocument doc = ((XmlNode)((DomNodeWrapper)getRootNode()).getUnderlyingNode()) as XmlDocument;
            if (doc != null)
            {
                // GetElementById finds only attributes declared with the ID type in a DTD, so an
                // xml:id attribute is not found here.
                XmlElement e = doc.GetElementById(id);
                if (e != null)
                {
                    return wrap(e);
                }
                // not found using the in-memory DOM, so look for an xml:id attribute in the tree
                Saxon.Hej.om.SequenceIterator iter = ((Saxon.Hej.om.GNode)wrap(doc)).iterateDescendantAxis(
                        Saxon.Hej.type.gnode.NodeKindType.ELEMENT);
                Saxon.Hej.om.NodeInfo n;
                // Every element is scanned in document order, and the first whose xml:id equals id
                // is returned. The cost grows with document size.
                while ((n = (Saxon.Hej.om.NodeInfo)iter.next()) != null)
                {
                    if (id.Equals(n.getAttributeValue(Saxon.Hej.om.NamespaceUri.XML, "id")))
                    {
                        return n;
                    }
                }
            }
            // Also null when the root is not an XmlDocument.
            return null;
        }

        public override IEnumerator<string> getUnparsedEntityNames()
        {
            XmlNode node = (XmlNode)((DomNodeWrapper)getRootNode()).getUnderlyingNode();
            List<string> list = new List<string>();
            if (node is XmlDocument)
            {
                XmlDocumentType doctype = ((XmlDocument)node).DocumentType;
                if (doctype != null)
                {
                    // Only entities with a notation name are unparsed, so parsed entities are left
                    // out.
                    list.AddRange(doctype.Entities.Cast<XmlEntity>()
                        .Where(entity => entity.NotationName != null)
                        .Select(entity => entity.Name));
                }
            }
            return list.GetEnumerator();
        }

        public override string[] getUnparsedEntity(String name)
        {
            XmlDocument doc = ((XmlNode)((DomNodeWrapper)getRootNode()).getUnderlyingNode()) as XmlDocument;
            if (doc != null)
            {
                XmlDocumentType doctype = doc.DocumentType;
                if (doctype != null)
                {
                    foreach (XmlEntity en in doctype.Entities)
                    {
                        if (en.NotationName != null && en.Name.Equals(name))
                        {
                            string sysId = en.SystemId;
                            // A relative system id is resolved against the document's base URI
                            // when both are present. The result is the system id followed by the
                            // public id.
                            if (sysId != null && doc.BaseURI != null)
                            {
                                sysId = Saxon.Hej.functions.ResolveURI.makeAbsolute(sysId, doc.BaseURI).ToString();
                            }
                            return new string[] { sysId, en.PublicId };
                        }

                    }
                }
            }
            return null;    // indicates not found
        }

    }

}
