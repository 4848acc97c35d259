/*
 * Streams an instance-of test by checking each top-level item against the required item type and
 * cardinality as it arrives, and writing a single boolean. Top-level document and element start
 * events become Orphan nodes checked through append, while nested events are skipped by tracking
 * depth in level. A failure writes false at once and, when the watch manager allows early exit,
 * closes the output and terminates the stream; otherwise the result is written at close.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.value;
using UnicodeString = Saxon.Hej.str.UnicodeString;

namespace Saxon.Eej.ee.stream.adjunct
{
    public class InstanceOfAdjunct : InspectionAdjunct, FeedMaker
    {

        public ItemFeed makeItemFeed(WatchManager watchManager,
                                            ItemFeed output, XPathContext context)
        {
            return new InstanceOfFeed(watchManager, getExpression(), output, context);
        }

        private class InstanceOfFeed : GroundedItemFeed
        {
            internal WatchManager watchManager;
            internal ItemType itemType;
            /// <summary>
            /// Nesting depth of open document and element events; only items and events at depth
            /// zero belong to the tested sequence.
            /// </summary>
            internal int level;
            internal int count;
            internal int cardinality;
            /// <summary>
            /// Stays true until an item fails the type or cardinality test, and is reset in open.
            /// </summary>
            internal bool matchesSoFar;
            /// <summary>
            /// Set when early exit already closed the output, so close does not close it again.
            /// </summary>
            internal bool closed = false;

            internal InstanceOfFeed(WatchManager watchManager, Expression exp, ItemFeed result,
                        XPathContext context)
                : base(exp, result, context)
            {
                this.watchManager = watchManager;
                itemType = ((InstanceOfExpression)exp).getRequiredItemType();
                cardinality = ((InstanceOfExpression)exp).getRequiredCardinality();
                matchesSoFar = true;
            }

            public override void open(Terminator terminator)
            {
                base.open(terminator);
                count = 0;
                level = 0;
                matchesSoFar = true;
            }

            public override void append(Item item)
            {
                if (level == 0 && matchesSoFar)
                {
                    if (!itemType.matches(item))
                    {
                        matchesSoFar = false;
                    }
                    count++;
                    // A second top-level item breaks any cardinality that does not allow many. For
                    // example, with exactly-one, items a, b fail at b without waiting for more
                    // input.
                    if (count == 2 && !Cardinality.allowsMany(cardinality))
                    {
                        matchesSoFar = false;
                    }
                    // False is written once, because the guard above skips all checks after the
                    // first failure.
                    if (!matchesSoFar)
                    {
                        // Match has failed - let the trigger know
                        getNextOutputter().append(BooleanValue.FALSE);
                        if (watchManager.allowsEarlyExit())
                        {
                            closed = true;
                            getNextOutputter().close();
                            getTerminator().terminate();
                        }
                    }
                }
            }

            public override void close()
            {
                // With no failure so far, an empty sequence still fails when the cardinality
                // excludes zero. After an earlier failure, false was already written and nothing
                // is added.
                if (matchesSoFar)
                {
                    if (count == 0 && !Cardinality.allowsZero(cardinality))
                    {
                        matchesSoFar = false;
                    }
                    getNextOutputter().append(BooleanValue.get(matchesSoFar));
                }
                if (!closed)
                {
                    getNextOutputter().close();
                }
            }

            public override void startDocument(int properties)
            {
                if (level == 0)
                {
                    // A top-level document is tested as a content-free Orphan of document kind, so
                    // the type check sees only the node kind.
                    Orphan doc = new Orphan(getConfiguration());
                    doc.setNodeKind(Type.DOCUMENT);
                    append(doc);
                }
                level++;
            }

            public override void endDocument()
            {
                level--;
            }

            public override void startElement(NodeName elemName, SchemaType type, Location location, int properties)
            {
                if (level == 0 && matchesSoFar)
                {
                    // Only the name and type annotation are known at a start tag, so the Orphan
                    // carries those with an empty string value.
                    Orphan elem = new Orphan(getConfiguration());
                    elem.setNodeKind(Type.ELEMENT);
                    elem.setNodeName(elemName);
                    elem.setTypeAnnotation(type);
                    elem.setStringValue(EmptyUnicodeString.getInstance());
                    append(elem);
                }
                level++;
            }

            /// <summary>
            /// This and the following event handlers reach base handling only at depth zero; events
            /// inside a node being tested are dropped.
            /// </summary>
            public override void @namespace(string prefix, NamespaceUri namespaceUri, int properties)
            {
                if (level == 0)
                {
                    base.@namespace(prefix, namespaceUri, properties);
                }
            }

            public override void attribute(NodeName attName, SimpleType typeCode, string value, Location location, int properties)
            {
                if (level == 0)
                {
                    base.attribute(attName, typeCode, value, location, properties);
                }
            }

            public override void endElement()
            {
                level--;
            }

            public override void characters(UnicodeString chars, Location location, int properties)
            {
                if (level == 0)
                {
                    base.characters(chars, location, properties);
                }
            }

            public override void processingInstruction(string name, UnicodeString data, Location location, int properties)
            {
                if (level == 0)
                {
                    base.processingInstruction(name, data, location, properties);
                }
            }

            public override void comment(UnicodeString content, Location location, int properties)
            {
                if (level == 0)
                {
                    base.comment(content, location, properties);
                }
            }

            public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
            {
                // Attributes and namespaces are dropped, so both start-element forms share the
                // same depth and Orphan logic.
                startElement(elemName, type, location, properties);
            }
        }
    }
}
