namespace Saxon.Hej.om
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// An immutable collection of the attributes of an element, with at most one attribute of each
    /// name. Changing it (put, remove, apply) gives a new map.
    /// </summary>
    public interface AttributeMap : IEnumerable<AttributeInfo>
    {
        int size();

        /// <summary>The attribute at a position (in document order where that is known), or null.</summary>
        AttributeInfo itemAt(int index)
        {
            int i = 0;
            foreach (AttributeInfo att in this)
            {
                if (i++ == index)
                {
                    return att;
                }
            }
            return null;
        }

        AttributeInfo get(NodeName name)
        {
            foreach (AttributeInfo att in this)
            {
                if (att.getNodeName().Equals(name))
                {
                    return att;
                }
            }
            return null;
        }

        AttributeInfo get(NamespaceUri uri, string local)
        {
            foreach (AttributeInfo att in this)
            {
                NodeName name = att.getNodeName();
                if (name.getLocalPart() == local && name.hasURI(uri))
                {
                    return att;
                }
            }
            return null;
        }

        AttributeInfo getByFingerprint(int fingerprint, NamePool namePool)
        {
            foreach (AttributeInfo att in this)
            {
                if (att.getNodeName().obtainFingerprint(namePool) == fingerprint)
                {
                    return att;
                }
            }
            return null;
        }

        /// <summary>The value of the attribute with this name, or null if there is none.</summary>
        string getValue(NamespaceUri uri, string local)
        {
            return get(uri, local)?.getValue();
        }

        /// <summary>The value of the attribute with this local name in no namespace, or null if there is none.</summary>
        string getValue(string local) => getValue(NamespaceUri.NULL, local);

        /// <summary>A map with this attribute added, replacing any attribute of the same name.</summary>
        AttributeMap put(AttributeInfo att)
        {
            List<AttributeInfo> list = new List<AttributeInfo>(size() + 1);
            bool replaced = false;
            foreach (AttributeInfo a in this)
            {
                if (a.getNodeName().Equals(att.getNodeName()))
                {
                    list.Add(att);
                    replaced = true;
                }
                else
                {
                    list.Add(a);
                }
            }
            if (!replaced)
            {
                list.Add(att);
            }
            return SmallAttributeMap.of(list);
        }

        /// <summary>A map without the attribute of this name.</summary>
        AttributeMap remove(NodeName name)
        {
            List<AttributeInfo> list = new List<AttributeInfo>(size());
            foreach (AttributeInfo a in this)
            {
                if (!a.getNodeName().Equals(name))
                {
                    list.Add(a);
                }
            }
            return list.Count == size() ? this : SmallAttributeMap.of(list);
        }

        List<AttributeInfo> asList()
        {
            return new List<AttributeInfo>(this);
        }

        /// <summary>A map holding the result of applying a function to each attribute.</summary>
        AttributeMap apply(Func<AttributeInfo, AttributeInfo> mapper)
        {
            List<AttributeInfo> list = new List<AttributeInfo>(size());
            foreach (AttributeInfo a in this)
            {
                list.Add(mapper(a));
            }
            return SmallAttributeMap.of(list);
        }
    }
}
