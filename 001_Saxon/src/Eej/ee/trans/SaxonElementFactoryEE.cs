using System;
using Saxon.Eej.ee.xtupdate;
using Saxon.Eej.xsltextn;
using Saxon.Eej.xsltextn.style;
using Saxon.Hej.om;

namespace Saxon.Eej.ee.trans
{

    /**
     * A Factory for the extension elements available in the Enterprise Edition.
     * New extension elements can be added to the Saxon-EE Element Table.
     */
    public abstract class SaxonElementFactoryEE
    {

        /**
         * This class is not instantiated.
         */
        protected SaxonElementFactoryEE()
        {
        }

        /**
         * Saxon EE: Factory method to create a new instance of a Saxon or extension
         * element.
         *
         * @param localname the local name of the element
         * @return an ExtensionElement object for the requested extension element
         */

        public static readonly ExtensionElementCreator FACTORY = localname => {
            // Try to find the element in the Saxon-EE repertoire
            if (localname.Equals("assign"))
            {
                // Each name yields a new instance, so no extension element object is shared
                // between uses. Names are matched exactly and case-sensitively.
                return new SaxonAssign();
            }
            if (localname.Equals("change"))
            {
                return new SaxonChange();
            }
            if (localname.Equals("deep-update"))
            {
                return new SaxonDeepUpdate();
            }
            if (localname.Equals("delete"))
            {
                return new SaxonDelete();
            }
            if (localname.Equals("do"))
            {
                return new SaxonDo();
            }
            if (localname.Equals("doctype"))
            {
                return new SaxonDoctype();
            }
            if (localname.Equals("entity-ref"))
            {
                return new SaxonEntityRef();
            }
            if (localname.Equals("import-query"))
            {
                return new SaxonImportQuery();
            }
            if (localname.Equals("insert"))
            {
                return new SaxonInsert();
            }
            if (localname.Equals("rename"))
            {
                return new SaxonRename();
            }
            if (localname.Equals("replace"))
            {
                return new SaxonReplace();
            }
            if (localname.Equals("update"))
            {
                return new SaxonUpdate();
            }
            if (localname.Equals("while"))
            {
                // Any name not listed above falls through to the HE factory, so an EE name here
                // takes precedence over an HE element with the same local name.
                return new SaxonWhile();
            }

            // search the Saxon-HE repertoire
            return SaxonElementFactory.FACTORY(localname);
        };
    }
}
