using System;
using System.Dynamic;
using System.Runtime.CompilerServices;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Type = System.Type;

namespace Saxon.Hej.@event
{

	/// <summary>
	/// An <c>Outputter</c> is a <c>Receiver</c> that performs the additional function of acting as a
	/// <c>Result</c> object, for example a serializer or a tree builder.
	/// </summary>

	public interface Outputter : Receiver, Result
	{


	    /// <summary>
	    /// Notify the start of an element
	    /// </summary>
	    /// <param name="elemName">the name of the element.</param>
	    /// <param name="typeCode">the type annotation of the element.</param>
	    /// <param name="location">an object providing information about the location of the element in the source document.</param>
	    /// <param name="properties">bit-significant properties of the element node, for example ReceiverOption.NAMESPACE_OK</param>
	    void startElement(
            NodeName elemName,
            SchemaType typeCode,
            Location location,
            int properties);

	    /// <summary>
	    /// Notify a namespace. Namespaces are notified <b>after</b> the startElement event, and before
	    /// any children for the element.
	    /// </summary>
	    /// <remarks>
	    /// The NamespaceBinding object includes
	    /// the name pool code for the prefix and uri, which can be converted to strings using the name pool provided
	    /// at construction time if required. If the URI represents the default namespace, notification of the
	    /// namespace should in principle be suppressed. Because not all Receivers have this capability,
	    /// however, the Outputter must check this condition and avoid outputting a namespace
	    /// declaration for the default namespace where inappropriate.
	    /// </remarks>
	    /// <param name="prefix">Code representing the prefix to be used on the namespace declaration.</param>
	    /// <param name="namespaceUri">The URI to be associated with the prefix</param>
        /// <param name="properties">Bit-significant properties of the namespace node</param>
	    void @namespace(String prefix, NamespaceUri namespaceUri, int properties);

		/// <summary>
		/// Output a namespace binding set. Namespace bindings are notified <b>after</b> the startElement
		/// event, and before
		/// any children for the element.
		/// </summary>
		/// <remarks>
		/// The NamespaceBindingSet contains all the namespaces to be notified, excluding any namespaces
		/// already notified: there are no undeclarations, but there are redeclarations where an
		/// inner element uses the same prefix as an outer element but with a different URI. The URIs
		/// are presented in the form of single-character Strings.
		/// If the URI represents the default namespace, notification of the
		/// namespace should in principle be suppressed. Because not all Receivers have this capability,
		/// however, the Outputter must check this condition and avoid outputting a namespace
		/// declaration for the default namespace where inappropriate.
		/// </remarks>
		/// <param name="bindings">the set of namespace bindings to be output</param>
		/// <param name="properties">Bit-significant properties of the namespace node. Must be zero.</param>
		void namespaces(NamespaceBindingSet bindings, int properties);


        /// <summary>
        /// Attributes must arrive after startElement and any namespaces, and before startContent.
        /// </summary>
        void attribute(NodeName attName, SimpleType typeCode, String value,
                              Location location, int properties);

        /// <summary>
        /// Marks the end of the attributes and namespaces; child content can follow only after this
        /// call.
        /// </summary>
        void startContent();

    ///<summary>
        /// Get a <c>StringConsumer</c> that can be used to output the typed value or
        /// string value of a text node.
        /// </summary>
        /// <remarks>
        /// Although all the methods on <c>Receiver</c> handling character content take an instance of <c>String</c>
        /// as the character argument, the contract is that the string should contain <c>UnicodeChar</c> values only,
        /// that is, it must not contain any surrogates.This permits the use of algorithms that treat the string
        /// as a sequence of 32 - bit integers. As an alternative to the overhead of checking whether any surrogates
        /// are present, use this method to obtain a <c>StringConsumer</c> to which Unicode strings can be appended
        /// incrementally by calling the <c>accept</c> method repeatedly.
        /// </remarks>
        /// <param name="asTextNode">true if the style of double escaping needs to be appropriate to the value of
        /// a text node, rather than the value of an attribute</param>
        /// <param name="loc"> The location of the text being output</param>
        /// <returns> A UnicodeStringConsumer to which the characters of the string value of the text node should be appended.</returns>

        UniStringConsumer getStringReceiver(
            bool asTextNode,
            Location loc);
	}
}
