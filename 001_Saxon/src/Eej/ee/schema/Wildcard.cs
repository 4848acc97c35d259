using System;
using System.Collections.Generic;
using System.Linq;
using Saxon.Eej.config;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Saxon.Hej.z;
using Saxon.Hej.str;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// Saxon-EE implementation of SchemaNode representing an xs:wildcard element in a schema.
    /// </summary>
    public class Wildcard : SchemaStructure, UserSchemaComponent, SerializableSchemaComponent, Term
    {

        /// <summary>
        /// Set of allowed namespaces, null if not doing "Not" Note that this
        /// basically includes the ##targetNamespace qualifier for the wildcard
        /// if such applied.
        /// </summary>
        private ISet<NamespaceUri> allowedNamespaces;

        /// <summary>
        /// Set of disallowed namespaces
        /// </summary>
        private ISet<NamespaceUri> disallowedNamespaces;

        /// <summary>
        /// A list of disallowed QNames, null if empty
        /// </summary>
        private IntSet disallowedQNames;

        /// <summary>
        /// Whether this Wildcard disallows declared names
        /// </summary>
        private bool disallowsDefinedNames = false;

        /// <summary>
        /// Whether this Wildcard disallows siblings of the parent declared names
        /// </summary>
        private bool disallowsDefinedSiblings = false;

        /// <summary>
        /// Defaults to "strict" in lower case, the form the ranking in isNotStronger and
        /// compareStrength expects.
        /// </summary>
        private String processContents = "strict";

        /// <summary>
        /// Shared constant values returned by the accessor function.
        /// </summary>
        private static readonly StringValue SV_WILDCARD = new StringValue(Latin1.of("Wildcard"));
        private static readonly StringValue SV_NAMESPACE_CONSTRAINT = new StringValue(Latin1.of("Namespace Constraint"));
        private static readonly StringValue SV_ANY = new StringValue(Latin1.of("any"));
        private static readonly StringValue SV_ENUMERATION = new StringValue(Latin1.of("enumeration"));
        private static readonly StringValue SV_NOT = new StringValue(Latin1.of("not"));
        private static readonly StringValue SV_DEFINED = new StringValue(Latin1.of("defined"));
        private static readonly StringValue SV_DEFINED_SIBLINGS = new StringValue(Latin1.of("definedSiblings"));

        /// <summary>
        /// Create a Wildcard object representing a Wildcard element in the schema.
        /// All parameters may be updated other than name.
        /// </summary>
        /// <param name="config">The Saxon configuration</param>
        public Wildcard(EnterpriseConfiguration config) => setConfiguration(config);

        /// <summary>
        /// Test whether this construct is expressible as XML Schema 1.0 construct
        /// </summary>
        /// <returns>True if it is expressible</returns>
        public bool isInexpressible()
        {
            return false;
        }

        /// <summary>
        /// Returns true if this wildcard allows any namespace, including absence of namespace.
        ///  (However, there may still be restrictions on the actual local name,
        ///  see <see cref="matches(NamespaceUri)"/> )
        /// </summary>
        /// <returns>True if any namespace is allowed</returns>
        public bool allowsAny() => allowedNamespaces == null && disallowedNamespaces == null;

        /// <summary>
        /// Sets that no namespaces are allowed. To expand this set you need to call
        /// <see cref="addAllowedNamespace(NamespaceUri)"/>.
        /// </summary>
        public void setNoNamespacesAllowed() => allowedNamespaces = new HashSet<NamespaceUri>(3);

        /// <summary>
        /// Adds a namespace URI to the list of allowed namespaces. This should not be
        /// used with the "Not" constraint.
        /// </summary>
        /// <param name="namespace">A namespace URI which should be added to the allowed list</param>
        public void addAllowedNamespace(NamespaceUri @namespace)
        {
            // Creating the set on first use turns the wildcard from "any" into an enumeration.
            // Once the set exists, matching ignores disallowedNamespaces.
            if (allowedNamespaces == null)
            {
                allowedNamespaces = new HashSet<NamespaceUri>(3);
            }
            allowedNamespaces.Add(@namespace);
        }

        /// <summary>
        /// Adds a namespace URI to the list of disallowed namespaces. This should
        /// not be used with other constraints.
        /// </summary>
        /// <param name="namespace">The namespace to be disallowed</param>
        public void addDisallowedNamespace(NamespaceUri @namespace)
        {
            // Creating the set turns "any" into a "not" list. It takes part in matching only while
            // allowedNamespaces is null.
            if (disallowedNamespaces == null)
            {
                disallowedNamespaces = new HashSet<NamespaceUri>(3);
            }
            disallowedNamespaces.Add(@namespace);
        }

        /// <summary>
        /// Gets the raw set of disallowed namespaces as declared in the schema.
        /// NOTE: No @targetNamespace substitution happens here
        /// </summary>
        /// <returns>A Set containing the disallowed namespaces, or null if the constraint
        /// is not "Not".</returns>
        public ISet<NamespaceUri> getDisallowedNamespaces() => disallowedNamespaces;

        /// <summary>
        /// Tests whether this Wildcard matches a given namespace URI.
        /// </summary>
        /// <param name="uri">The namespace URI to test</param>
        /// <returns>True if the URI matches the constraint</returns>
        /// <remarks>
        /// This function returns true if the wildcard is satisfied on the basis of any allowedNamespaces or
        /// disallowedNamespaces that have been established...
        /// but it does not check any notQNames.
        /// </remarks>
        public bool matches(NamespaceUri uri)
        {
            // allowedNamespaces takes precedence, and disallowedNamespaces is consulted only when
            // it is null. Both null means any namespace matches; an empty allowed set matches
            // none.
            if (allowedNamespaces != null)
            {
                return allowedNamespaces.Contains(uri);
            }
            else
            {
                return disallowedNamespaces == null || !disallowedNamespaces.Contains(uri);
            }
        }

        /// <summary>
        /// Tests whether this Wildcard matches a given QName, allowing for its
        /// disallowNamespace, disallowedNames, definedNames, and definedSiblings properties.
        /// </summary>
        /// <param name="name">The QName to test</param>
        /// <param name="isElement">true if the name is for an element, false if it is for an attribute</param>
        /// <param name="schema">The schema in context</param>
        /// <param name="parentType">the containing complex type</param>
        /// <returns>true if the name matches the wildcard, false if not</returns>
        public bool matches(StructuredQName name, bool isElement, Schema schema, UserComplexType parentType)
        {
            PreparedSchema ps = (PreparedSchema)schema;
            // Ties the name to the schema's name pool so the fingerprint-based checks in the
            // NodeName overload can use it.
            NodeName nn = new FingerprintedQName(name, ps.getNamePool());
            return matches(nn, isElement, schema, parentType);
        }

        /// <summary>
        /// Tests whether this Wildcard matches a given QName, allowing for its
        /// disallowNamespace, disallowedNames, definedNames, and
        /// definedSiblings properties.
        /// </summary>
        /// <param name="fp">The fingerprint of the name to test</param>
        /// <param name="isElement">true if the name is for an element, false if it is for an attribute</param>
        /// <param name="schema">the schema in context</param>
        /// <param name="parentType">the complex type of the parent element (as an arc in the grammar)</param>
        /// <returns>true if the name matches the wildcard, false if not</returns>
        public bool matches(int fp, bool isElement, Schema schema, UserComplexType parentType)
        {
            PreparedSchema ps = (PreparedSchema)schema;
            // Wraps the fingerprint so the NodeName overload can apply every rule; the prefix is
            // left empty.
            NodeName nn = new CodedName(fp, "", ps.getNamePool());
            return matches(nn, isElement, schema, parentType);
        }

        /// <summary>
        /// Tests whether this Wildcard matches a given QName, allowing for its
        /// disallowNamespace, disallowedNames, definedNames, and
        /// definedSiblings properties.
        /// </summary>
        /// <param name="name">The NodeName to test; must be a FingerprintedQName or a CodedName</param>
        /// <param name="isElement">true if the name is for an element, false if it is for an attribute</param>
        /// <param name="schema">The schema in context</param>
        /// <param name="parentType">the containing complex type</param>
        /// <returns>true if the name matches the wildcard, false if not</returns>
        public bool matches(NodeName name, bool isElement, Schema schema, UserComplexType parentType)
        {

            int nameFp = -1;

            NamePool pool = ((PreparedSchema) schema).getNamePool();
            if (!(disallowedQNames == null || disallowedQNames.isEmpty()) &&
                disallowedQNames.contains(nameFp))
            {
                return false;
            }

            // The fingerprint is obtained from the pool only when a notQName list exists.
            if (disallowedQNames != null)
            {
                nameFp = name.obtainFingerprint(pool);
                if (disallowedQNames.contains(nameFp))
                {
                    return false;
                }
            }

            if (disallowsDefinedNames && isDefined(schema, isElement, name))
            {
                return false;
            }

            // The sibling set is rebuilt from the parent type on every call. With no parent type,
            // the definedSiblings rule is not applied.
            if (parentType != null && disallowsDefinedSiblings)
            {
                IntHashSet siblings = new IntHashSet();
                try
                {
                    parentType.gatherAllPermittedChildren(schema, siblings, true);
                }
                catch (SchemaException err)
                {
                    // A schema error while collecting siblings surfaces as an
                    // IllegalStateException wrapping the SchemaException.
                    throw new IllegalStateException(err);
                }

                if (siblings.contains(name.getFingerprint()))
                {
                    return false;
                }
            }

            // The namespace test comes last and uses the same precedence as matches(NamespaceUri):
            // an allowed set, when present, decides alone.
            if (allowedNamespaces != null)
            {
                return allowedNamespaces.Contains(name.getNamespaceUri());
            }
            else
            {
                return disallowedNamespaces == null ||
                       !disallowedNamespaces.Contains(name.getNamespaceUri());
            }
        }

        /// <summary>
        /// Looks the name up through the schema's element or attribute declarations, depending on
        /// isElement. The message in reasonForNonMatch calls these global declarations.
        /// </summary>
        private bool isDefined(Schema schema, bool isElement, NodeName name)
        {
            if (isElement)
            {
                return schema.getElementDecl(name.getStructuredQName()) != null;
            }
            else
            {
                return schema.getAttributeDecl(name.getStructuredQName()) != null;
            }
        }

        /// <summary>
        /// Returns the reason for non-match of a name
        /// </summary>
        /// <param name="nn">the name that fails to match</param>
        /// <param name="isElement">true if the name is an element name, false if it is the name of an attribute</param>
        /// <param name="schema">the schema containing the component to which this wildcard belongs</param>
        /// <param name="parentType">the complex type</param>
        /// <returns>a message explaining why the name does not match, or null if it matches</returns>
        public string reasonForNonMatch(NodeName nn, bool isElement, PreparedSchema schema, UserComplexType parentType)
        {

            // Checks run in the same order as matches(NodeName), so the message names the first
            // rule that rejects the name. Null means the name matches. Each message ends in a
            // space so further text can follow it.
            int fp = nn.obtainFingerprint(schema.getNamePool());

            if (disallowedQNames != null && disallowedQNames.contains(fp))
            {
                return ("The name is in the list of disallowed QNames for the wildcard. ");
            }

            if (disallowsDefinedNames && isDefined(schema, isElement, nn))
            {
                return ("There is a global " + (isElement ? "element" : "attribute") +
                        " declaration for the name, and the wildcard specifies notQName='##defined'. ");
            }

            if (parentType != null && disallowsDefinedSiblings)
            {
                IntHashSet siblings = new IntHashSet();
                try
                {
                    parentType.gatherAllPermittedChildren(schema, siblings, true);
                }
                catch (SchemaException err)
                {
                    throw new IllegalStateException(err);
                }

                if (siblings.contains(nn.getFingerprint()))
                {
                    return ("The wildcard disallows defined siblings, and the name is a permitted sibling. ");
                }
            }

            NamespaceUri uri = nn.getNamespaceUri();
            if (allowedNamespaces != null)
            {
                if (allowedNamespaces.Contains(uri))
                {
                    return null;
                }
                else
                {
                    return ("The name is not in one of the permitted namespaces for the wildcard. ");
                }
            }
            else if (disallowedNamespaces != null &&
                     disallowedNamespaces.Contains(uri))
            {
                // The wording depends on whether one namespace or several are excluded.
                return ("The name is in " + (disallowedNamespaces.Count == 1 ? "the disallowed namespace" : "one of the disallowed namespaces") +
                        " for the wildcard. ");
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Test whether a name has been explicitly disallowed
        /// </summary>
        /// <param name="fingerprint">the fingerprint of the name</param>
        /// <returns>true if the name is in the list of disallowed names</returns>
        public bool disallowsQName(int fingerprint) => disallowedQNames != null && disallowedQNames.contains(fingerprint);

        /// <summary>
        /// Null when the wildcard is "any" or a "not" list. An empty set means no namespace is
        /// allowed.
        /// </summary>
        public ISet<NamespaceUri> getAllowedNamespaces()
        {
            return allowedNamespaces;
        }

        /// <summary>
        /// Gets the process contents attribute of this Wildcard. This will be
        /// one of "Strict","Skip" or "Lax".
        /// </summary>
        /// <returns>The process contents as a String</returns>
        public string getProcessContents() => processContents;

        /// <summary>
        /// Sets the Process contents attribute of this Wildcard.
        /// </summary>
        /// <param name="process">This should be one of "Strict", "Skip" or "Lax"</param>
        public void setProcessContents(string process) => processContents = process;

        /// <summary>
        /// Indicates whether this wildcard disallows names that are explicitly declared in the schema
        /// </summary>
        /// <param name="disallow">true if declared names are not allowed.</param>
        public void setDisallowDefinedNames(bool disallow) => disallowsDefinedNames = disallow;

        /// <summary>
        /// Indicates whether this wildcard disallows names that are explicitly declared in the schema
        /// </summary>
        /// <returns>True if declared names are not allowed.</returns>
        public bool isDisallowDefinedNames() => disallowsDefinedNames;

        /// <summary>
        /// Indicates whether the wildcard disallows sibling declared names
        /// </summary>
        /// <param name="disallow">True if the sibling names are not allowed</param>
        public void setDisallowDefinedSiblings(bool disallow) => disallowsDefinedSiblings = disallow;

        /// <summary>
        /// Indicates whether the wildcard disallows sibling declared names
        /// </summary>
        /// <returns>True if the sibling names are not allowed</returns>
        public bool isDisallowDefinedSiblings() => disallowsDefinedSiblings;

        /// <summary>
        /// Adds an explicitly disallowed name.
        /// </summary>
        /// <param name="fingerprint">The name to disallow</param>
        public void addDisallowedQName(int fingerprint)
        {
            // Created on first use. Null means no names are disallowed, which disallowsQName and
            // ToString rely on.
            if (disallowedQNames == null)
            {
                disallowedQNames = new IntHashSet(10);
            }
            disallowedQNames.add(fingerprint);
        }
        public bool isDisallowedQName(int fingerprint)
        {
            return disallowedQNames != null && disallowedQNames.contains(fingerprint);
        }

        /// <summary>
        /// Checks this Wildcard and reports any errors/warnings via the supplied compiler object.
        /// </summary>
        /// <param name="compiler">The <code>SchemaCompiler</code> object to form scope of checking and report/record errors</param>
        /// <returns>True if the Wildcard is valid</returns>
        public override bool validate(SchemaCompiler compiler)
        {
            return true;
        }

        /// <summary>
        /// Constructs the string representing the wildcard in the abbreviated syntax
        /// </summary>
        /// <returns>the value of the wildcard written using the abbreviated syntax.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(64);
            // Here the disallowed set is checked first, while serialize and the "variety" accessor
            // check the allowed set first.
            if (disallowedNamespaces != null)
            {
                sb.append("not{");
                appendNamespaces(disallowedNamespaces, sb);
                sb.append("}");
            }
            else if (allowedNamespaces != null)
            {
                sb.append("anyOf{");
                appendNamespaces(allowedNamespaces, sb);
                sb.append("}");
            }
            else
            {
                sb.append("any");
            }
            if (disallowsDefinedSiblings && disallowedQNames != null)
            {
                sb.append(" except defined siblings and other specific names");
            }
            else if (disallowsDefinedSiblings)
            {
                sb.append(" except defined siblings");
            }
            else if (disallowedQNames != null)
            {
                // Disallowed names are reported only as a count, not listed.
                int len = disallowedQNames.size();
                if (len == 1)
                {
                    sb.append(" except one specific name");
                }
                else
                {
                    sb.append(" except " + len + " specific names");
                }
            }
            return sb.ToString();
        }


        private void appendNamespaces(ISet<NamespaceUri> namespaces, StringBuilder sb)
        {
            if (namespaces == null)
            {
                return;
            }
            IEnumerator<NamespaceUri> nsitr = namespaces.GetEnumerator();
            bool first = true;
            while (nsitr.MoveNext())
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    sb.append(' ');
                }
                NamespaceUri ns = nsitr.Current;
                // The absent namespace is written as ##local; entries are separated by single
                // spaces.
                sb.append(ns.isEmpty() ? "##local" : (object)ns);
            }
        }

        //NOTE: ONLY USED FOR serialisation.
        private string listOfNamespaces(ISet<NamespaceUri> namespaces)
        {
            // A null set gives "", so the serializer always receives a string.
            if (namespaces == null)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder(64);
            appendNamespaces(namespaces, sb);
            return sb.ToString();
        }

        /// <summary>
        /// Determine whether this wildcard is a subset of another wildcard
        /// </summary>
        /// <param name="sup">the other wildcard, which is required to be a superset of
        /// this one, if the result is to be true.</param> <param name="pool">the NamePool, used for
        /// fingerprint matching</param> <returns>true if every name that matches this wildcard also matches the other wildcard</returns>
        public bool isSubset(Wildcard sup, NamePool pool)
        {

            if (!isNamespaceSubset(sup))
            {
                return false;
            }

            // fail if there are disallowed names in the superset that are not
            // disallowed in the subset

            if (sup.disallowedQNames != null)
            {
                var fpitr = sup.disallowedQNames.iterator();
                while (fpitr.hasNext())
                {
                    int fp = fpitr.next();
                    NamespaceUri uri = pool.getURI(fp);
                    if (matches(uri))
                    {
                        // this name is in the namespace of the subset wildcard
                        // so it could have matched the subset
                        if (!disallowsQName(fp))
                        {
                            // the name was not disallowed in the subset, so this
                            // is a counter example.
                            return false;
                        }
                    }
                }
            }
            // fail if the superset disallows definedNames and the subset doesn't
            if (sup.disallowsDefinedNames && !disallowsDefinedNames)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Example cases: anyOf{A} is within not{B} because {A} and {B} are disjoint; not{A B} is
        /// within not{A} because every namespace sup excludes is also excluded here.
        /// </summary>
        private bool isNamespaceSubset(Wildcard sup)
        {
            if (sup.allowedNamespaces == null && sup.disallowedNamespaces == null)
            {
                // denoting "##any", so definitely a superset
                return true;
            }
            if (sup.allowedNamespaces != null && allowedNamespaces != null)
            {
                // both are 'any of' sets
                return allowedNamespaces.All(sup.allowedNamespaces.Contains);

            }
            else if (allowedNamespaces != null && sup.disallowedNamespaces != null)
            {
                // the subset allows only from a list NS's, the sup excludes from a list
                return Collections.disjoint(allowedNamespaces, sup.disallowedNamespaces);

            }
            else if (sup.disallowedNamespaces != null && disallowedNamespaces != null)
            {
                // both are all-but
                return sup.disallowedNamespaces.All(disallowedNamespaces.Contains);

            }
            else
            {
                // Remaining cases: this is "any" while sup is restricted, or this is a "not" list
                // while sup is an enumeration. Both are treated as not a subset.
                return false;
            }
        }



        /// <summary>
        /// Determine whether the namespace constraints of this wildcard and another wildcard overlap
        /// </summary>
        /// <param name="other">The other wildcard</param>
        /// <returns>True if the namespace constraints overlap</returns>
        /// <remarks>
        /// It determines whether there is any name that would satisfy both wildcards
        /// </remarks>
        public bool overlaps(Wildcard other)
        {
            if (allowedNamespaces == null && disallowedNamespaces == null)
            {
                // The subject wildcard is ##any
                return true;
            }
            if (other.allowedNamespaces == null && other.disallowedNamespaces == null)
            {
                // The other wildcard allows ##any
                return true;
            }

            // Two "not" wildcards always overlap: each excludes only finitely many namespaces, so
            // some namespace lies outside both lists and satisfies both.
            if (disallowedNamespaces != null && other.disallowedNamespaces != null)
            {
                // Weird but ok. Basically, they overlap if their complements do.
                return true;
            }
            // A "not" wildcard and an enumeration overlap unless every enumerated namespace is
            // excluded. Example: not{A B} and anyOf{B C} overlap on C, but not{A B} and anyOf{A}
            // do not.
            if (disallowedNamespaces != null && other.allowedNamespaces != null)
            {
                // May not overlap if all their NS are within this complement.
                return !other.allowedNamespaces.All(disallowedNamespaces.Contains);
            }
            if (other.disallowedNamespaces != null && allowedNamespaces != null)
            {
                // May not overlap if all our NS are within the other's complement
                return !allowedNamespaces.All(other.disallowedNamespaces.Contains);
            }
            // There *are* no other cases left, given the above, but the compiler cannot
            // be persuaded of this.
            return allowedNamespaces == null ||
                    other.allowedNamespaces == null ||
                    !Collections.disjoint(allowedNamespaces, other.allowedNamespaces);
        }

        /// <summary>
        /// Determine whether the process contents of one wildcard are equal to or weaker
        /// than the process contents of another wildcard.
        /// </summary>
        /// <param name="str1">The process contents of one wildcard ("skip", "lax", "strict")</param>
        /// <param name="str2">The process contents of another wildcard</param>
        /// <returns>True if the process contents of str1 are equal to or weaker than the process
        /// contents of str2</returns>
        public static bool isNotStronger(String str1, String str2)
        {
            // A value's rank is its character position in this string: skip 0, lax 5, strict 9. A
            // value that is not one of these three lower-case words gives -1 and ranks below
            // "skip". The search is case-sensitive, so "Strict" also gives -1.
            String values = "skip lax strict";
            int n1 = values.IndexOf(str1);
            int n2 = values.IndexOf(str2);
            return n1 <= n2;
        }

        /// <summary>
        /// Determine whether the process contents of this wildcard are weaker or stronger
        /// than the process contents of another wildcard
        /// </summary>
        /// <param name="other">The process contents of another wildcard</param>
        /// <returns>negative if this wildcard has weaker process contents than the other; zero if they are the same; 
        /// positive if this wildcard is stronger</returns> 
        public int compareStrength(Wildcard other)
        {
            // Same ranking as isNotStronger. Example: this "strict" (9) against another "lax" (5)
            // gives a positive result.
            String values = "skip lax strict";
            int n1 = values.IndexOf(processContents);
            int n2 = values.IndexOf(other.processContents);
            return n1.CompareTo(n2);
        }

        /// <summary>
        /// Make the intersection of the namespace constraints of each wildcard.
        /// </summary>
        /// <param name="wat1">The first wildcard</param>
        /// <param name="wat2">The second wildcard</param>
        /// <param name="pool">The namepool for fingerprint matching</param>
        /// <returns>A new wildcard that represents the intersection </returns>
        public static Wildcard makeIntersection(Wildcard wat1, Wildcard wat2, NamePool pool)
        {
            // Compared by reference. The result is built with wat1's configuration, but it takes
            // notQName fingerprints from both wildcards.
            if (wat1.getConfiguration() != wat2.getConfiguration())
            {
                throw new IllegalArgumentException("Cannot combine wildcards from different configurations");
            }

            var all1 = wat1.getAllowedNamespaces();
            var all2 = wat2.getAllowedNamespaces();
            var dis1 = wat1.getDisallowedNamespaces();
            var dis2 = wat2.getDisallowedNamespaces();
            Wildcard result = new Wildcard(wat1.getConfiguration());
            // Process contents and location come from wat1 only; wat2's processContents is
            // ignored.
            result.setProcessContents(wat1.getProcessContents());
            result.setLocator(wat1);

            if (all1 != null && all2 != null)
            {
                result.allowedNamespaces = intersection(all1, all2);
            }
            else if (dis1 != null && dis2 != null)
            {
                result.disallowedNamespaces = union(dis1, dis2);
            }
            else if (all1 == null && dis1 == null)
            {
                // The result holds the same set objects as wat2; they are not copied, so later
                // additions to the result's sets also change wat2.
                result.allowedNamespaces = all2;
                result.disallowedNamespaces = dis2; // equal to union(dis1, dis2) since dis1 = null
            }
            else if (all2 == null && dis2 == null)
            {
                // The result holds the same set objects as wat1; they are not copied, so later
                // additions to the result's sets also change wat1.
                result.allowedNamespaces = all1;
                result.disallowedNamespaces = dis1; // equal to union(dis1, dis2) since dis2 = null
            }
            else if (all1 != null && dis2 != null)
            {
                // An enumeration intersected with an exclusion keeps the enumerated namespaces
                // that are not excluded. Example: anyOf{A B} with not{B} gives anyOf{A}. The
                // result may be empty, which allows no namespace at all.
                result.allowedNamespaces = difference(all1, dis2);
            }
            else if (all2 != null && dis1 != null)
            {
                result.allowedNamespaces = difference(all2, dis1);
            }
            else
            {
                // can't happen
                throw new IllegalStateException("Invalid wildcard");
            }

            // An empty "not" set excludes nothing. Setting it to null lets allowsAny(), ToString
            // and serialize treat the result as "any".
            if (result.disallowedNamespaces != null && result.disallowedNamespaces.Count == 0)
            {
                result.disallowedNamespaces = null;
            }

            // A name from wat1's notQName list is carried over only if wat2 admits its namespace.
            // Otherwise wat2's namespace constraint already keeps it out of the intersection.
            if (wat1.disallowedQNames != null)
            {
                // include notQName constraints from wat1 only if they are matched by wat2
                var iter = wat1.disallowedQNames.iterator();
                while (iter.hasNext())
                {
                    var fp = iter.next();
                    NamespaceUri uri = pool.getURI(fp);
                    if (wat2.matches(uri))
                    {
                        result.addDisallowedQName(fp);
                    }
                }
            }
            if (wat2.disallowedQNames != null)
            {
                // include notQName constraints from wat2 only if they are matched by wat1
                var iter = wat2.disallowedQNames.iterator();
                while (iter.hasNext())
                {
                    var fp = iter.next();
                    NamespaceUri uri = pool.getURI(fp);
                    if (wat1.matches(uri))
                    {
                        result.addDisallowedQName(fp);
                    }
                }
            }
            // A name belongs to the intersection only if both wildcards accept it, so either one
            // rejecting declared names is enough.
            if (wat1.disallowsDefinedNames || wat2.disallowsDefinedNames)
            {
                result.disallowsDefinedNames = true;
            }

            return result;
        }

        /// <summary>
        /// Form the union of the namespace constraints of this wildcard and another
        /// wildcard, together with their notQName and notQName="##defined" constraints.
        /// The process contents are taken from the first wildcard.
        /// </summary>
        /// <param name="wat1">One wildcard</param>
        /// <param name="wat2">The other wildcard</param>
        /// <param name="pool">The namepool used for fingerprint matching</param>
        /// <returns>The new wildcard</returns>
        public static Wildcard makeUnion(Wildcard wat1, Wildcard wat2, NamePool pool)
        {
            if (wat1.getConfiguration() != wat2.getConfiguration())
            {
                throw new IllegalArgumentException("Cannot combine wildcards from different configurations");
            }


            var all1 = wat1.getAllowedNamespaces();
            var all2 = wat2.getAllowedNamespaces();
            var dis1 = wat1.getDisallowedNamespaces();
            var dis2 = wat2.getDisallowedNamespaces();
            Wildcard result = new Wildcard(wat1.getConfiguration());
            result.setConfiguration(wat1.getConfiguration());
            result.setProcessContents(wat1.getProcessContents());
            result.setLocator(wat1);
            // Compute the union wildcard from the two input wildcards.
            if (all1 != null && all2 != null)
            {
                result.allowedNamespaces = union(all1, all2);
            }
            else if (dis1 != null && dis2 != null)
            {
                // Two "not" lists: a namespace stays excluded from the union only if both exclude
                // it. Example: not{A B} with not{B C} gives not{B}.
                result.disallowedNamespaces = intersection(dis1, dis2);
            }
            else if (all1 == null && dis1 == null)
            {
                // If either side is "any", the union is "any".
                result.allowedNamespaces = null;
                result.disallowedNamespaces = null;
            }
            else if (all2 == null && dis2 == null)
            {
                result.allowedNamespaces = null;
                result.disallowedNamespaces = null;
            }
            else if (all1 != null && dis2 != null)
            {
                // An enumeration united with an exclusion drops the enumerated namespaces from the
                // exclusion list. Example: anyOf{B} with not{A B} gives not{A}. If every excluded
                // namespace is enumerated, the list becomes empty and is reset to null below,
                // giving "any".
                result.disallowedNamespaces = difference(dis2, all1);
            }
            else if (all2 != null && dis1 != null)
            {
                result.disallowedNamespaces = difference(dis1, all2);
            }
            else
            {
                // can't happen
                throw new IllegalStateException("Invalid wildcard");
            }

            if (result.allowedNamespaces != null && result.allowedNamespaces.Count == 0)
            {
                result.allowedNamespaces = null;
            }

            if (result.disallowedNamespaces != null && result.disallowedNamespaces.Count == 0)
            {
                result.disallowedNamespaces = null;
            }

            // The notQName list of one wildcard is inherited by the other wildcard
            // participating in the union only if the names are in the other's namespace constraint
            // and are not also explicitly allowed by the other (by not being in its notQName list).

            if (wat1.disallowedQNames != null)
            {
                var iter = wat1.disallowedQNames.iterator();
                while (iter.hasNext())
                {
                    var fp = iter.next();
                    NamespaceUri uri = pool.getURI(fp);
                    // Example: wat1 disallows x in namespace A. If wat2 is anyOf{B}, x fails both
                    // and stays disallowed. If wat2 admits A and does not list x, x matches wat2
                    // and so belongs to the union.
                    if (!wat2.matches(uri) || wat2.disallowsQName(fp))
                    {
                        result.addDisallowedQName(fp);
                    }
                }
            }
            if (wat2.disallowedQNames != null)
            {
                var iter = wat2.disallowedQNames.iterator();
                while (iter.hasNext())
                {
                    var fp = iter.next();
                    NamespaceUri uri = pool.getURI(fp);
                    if (!wat1.matches(uri) || wat1.disallowsQName(fp))
                    {
                        result.addDisallowedQName(fp);
                    }
                }
            }

            // A declared name belongs to the union if either wildcard accepts it, so the rule
            // survives only when both wildcards have it.
            if (wat1.disallowsDefinedNames && wat2.disallowsDefinedNames)
            {
                result.disallowsDefinedNames = true;
            }

            return result;
        }

        /// <summary>
        /// Compute the union of two sets of URIs
        /// </summary>
        /// <param name="a">The first set</param>
        /// <param name="b">The second set</param>
        /// <returns>The union of the two sets</returns>
        private static ISet<NamespaceUri> union(ISet<NamespaceUri> a, ISet<NamespaceUri> b)
        {
            HashSet<NamespaceUri> hs = new HashSet<NamespaceUri>(a.Count + b.Count);
            SetUtils.AddAll(hs, a);
            SetUtils.AddAll(hs, b);
            return hs;
        }

        /// <summary>
        /// Compute the intersection of two sets of URIs
        /// </summary>
        /// <param name="a">The first set</param>
        /// <param name="b">The second set</param>
        /// <returns>The intersection of the two sets</returns>
        private static ISet<NamespaceUri> intersection(ISet<NamespaceUri> a, ISet<NamespaceUri> b)
        {
            ISet<NamespaceUri> hs = new HashSet<NamespaceUri>();
            foreach (NamespaceUri s in a) {
                if (b.Contains(s)) {
                    hs.Add(s);
                }
            }
            return hs;
        }

        /// <summary>
        /// Take the difference of two sets of URIs. The result is the subset of (a)
        /// that is not in (b).
        /// </summary>
        /// <param name="a">The first set</param>
        /// <param name="b">The other set</param>
        /// <returns>The difference between the two sets.</returns>
        private static ISet<NamespaceUri> difference(ISet<NamespaceUri> a, ISet<NamespaceUri> b)
        {
            ISet<NamespaceUri> hs = new HashSet<NamespaceUri>();
            foreach (NamespaceUri s in a) {
                if (!b.Contains(s)) {
                    hs.Add(s);
                }
            }
            return hs;
        }

        /// <summary>
        /// Serialize this schema component to a file or other destination
        /// </summary>
        /// <param name="serializer">The object performing the serialization</param>
        public void serialize(SchemaModelSerializer serializer)
        {
            serializer.startElement("wildcard");
            serializer.emitAttribute("id", serializer.getId(this, true));
            serializer.emitAttribute("processContents", getProcessContents());

            // The allowed set is checked first; "enumeration" is emitted whenever it is non-null.
            if (allowedNamespaces == null)
            {
                if (disallowedNamespaces == null)
                {
                    serializer.emitAttribute("constraint", "any");
                }
                else
                {
                    serializer.emitAttribute("constraint", "not");
                    serializer.emitAttribute("namespaces", listOfNamespaces(disallowedNamespaces));
                }
            }
            else
            {
                serializer.emitAttribute("constraint", "enumeration");
                serializer.emitAttribute("namespaces", listOfNamespaces(allowedNamespaces));
            }

            // Each notQName token is written with a trailing space, and the last one is removed
            // below. Example: "##defined {u}a " becomes "##defined {u}a". The attribute is omitted
            // when there are no tokens.
            StringBuilder sb = new StringBuilder(100);
            if (disallowsDefinedNames)
            {
                sb.append("##defined ");
            }
            if (disallowsDefinedSiblings)
            {
                sb.append("##definedSibling ");
            }
            if (disallowedQNames != null && !disallowedQNames.isEmpty())
            {
                NamePool pool = getConfiguration().getNamePool();
                IntIterator ii = disallowedQNames.iterator();
                while (ii.hasNext()) {
                    int nameCode = ii.next();
                    // Names are written in Clark form, {uri}local.
                    String name = pool.getClarkName(nameCode);
                    sb.append(name);
                    sb.append(' ');
                }
            }
            if (sb.length() > 0)
            {
                sb.setLength(sb.length() - 1);
                serializer.emitAttribute("notQName", sb.ToString());
            }
            serializer.endElement();
        }

        public override FunctionItem getComponentAsFunction() {
            Wildcard thisWildcard = this;
            // Property names are matched exactly; any other name gives the empty sequence.
            return accessorFunction(arg => {
                String propertyQN = arg.head().getStringValue();
                return propertyQN switch {
                    "class" => SV_WILDCARD,
                    "implementation" => new ObjectValue<Wildcard>(thisWildcard),
                    "namespace constraint" =>
                        accessorFunction(arg1 => {
                            String nc = arg1.head().getStringValue();
                            switch (nc) {
                                case "class":
                                    return SV_NAMESPACE_CONSTRAINT;
                                case "variety":
                                    // "any" is tested first; otherwise an allowed set means
                                    // "enumeration", with the same precedence as matching.
                                    if (allowsAny()) {
                                        return SV_ANY;
                                    } else if (allowedNamespaces != null) {
                                        return SV_ENUMERATION;
                                    }
                                    else return SV_NOT;
                                case "namespaces":
                                    if (allowsAny()) {
                                        return EmptySequence.INSTANCE;
                                    } else {
                                        // Lists whichever set is in force, with the allowed set
                                        // taken before the disallowed one.
                                        ISet<NamespaceUri> namespaces = allowedNamespaces == null ? disallowedNamespaces : allowedNamespaces;
                                        IList<AtomicValue> namespaceIVs = new List<AtomicValue>(namespaces.Count);
                                        foreach (NamespaceUri ns in namespaces) {
                                            namespaceIVs.Add(new AnyURIValue(ns.toUnicodeString()));
                                        }
                                        return new AtomicArray(namespaceIVs);
                                    }
                                case "disallowed names":
                                    IList<AtomicValue> nameIVs = new List<AtomicValue>();
                                    if (disallowsDefinedNames) {
                                        nameIVs.Add(SV_DEFINED);
                                    }
                                    if (disallowsDefinedSiblings) {
                                        nameIVs.Add(SV_DEFINED_SIBLINGS);
                                    }
                                    var pool = getConfiguration().getNamePool();
                                    if (disallowedQNames != null) {
                                        var iter = disallowedQNames.iterator();
                                        while (iter.hasNext()) {
                                            int fingerprint = iter.next();
                                            NamespaceUri uri = pool.getURI(fingerprint);
                                            String localName = pool.getLocalName(fingerprint);
                                            // Built from the URI and local name only, so the
                                            // prefix is empty.
                                            QNameValue qnv = new QNameValue("", uri, localName);
                                            nameIVs.Add(qnv);
                                        }
                                    }
                                    return new AtomicArray(nameIVs);
                                default:
                                    return EmptySequence.INSTANCE;
                            }
                        }),
                    "process contents" => new StringValue(getProcessContents()),
                    _ => EmptySequence.INSTANCE
                };
            });
        }
    }
}
