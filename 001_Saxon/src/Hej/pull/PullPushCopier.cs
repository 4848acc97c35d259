namespace Saxon.Hej.pull
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;

    /// <summary>
    /// Pulls every event from a <see cref="PullProvider"/> and pushes it to a <see cref="Receiver"/>,
    /// giving each element the namespaces in scope on it; an error raised downstream takes the location of its event.
    /// </summary>
    public class PullPushCopier
    {
        private readonly PullProvider input;
        private readonly Receiver output;

        public PullPushCopier(PullProvider input, Receiver output)
        {
            this.input = input;
            this.output = output;
        }

        /// <summary>Open the receiver, send it all the events, then close both sides.</summary>
        public void copy()
        {
            List<NamespaceMap> inScope = new List<NamespaceMap> { NamespaceMap.emptyMap() };
            try
            {
                output.open();
                for (PullEvent e; (e = input.next()) != PullEvent.END_OF_INPUT;)
                {
                    switch (e)
                    {
                        case PullEvent.START_DOCUMENT:
                            output.startDocument(ReceiverOption.NONE);
                            break;
                        case PullEvent.END_DOCUMENT:
                            output.endDocument();
                            break;
                        case PullEvent.START_ELEMENT:
                            NamespaceMap map = inScope[inScope.Count - 1];
                            foreach (NamespaceBinding b in input.getNamespaceDeclarations())
                            {
                                map = map.bind(b.getPrefix(), b.getNamespaceUri());
                            }
                            inScope.Add(map);
                            output.startElement(input.getNodeName(), Untyped.INSTANCE, input.getAttributes(), map,
                                input.getSourceLocator(), ReceiverOption.NONE);
                            break;
                        case PullEvent.END_ELEMENT:
                            inScope.RemoveAt(inScope.Count - 1);
                            output.endElement();
                            break;
                        case PullEvent.TEXT:
                            output.characters(input.getStringValue(), input.getSourceLocator(), ReceiverOption.NONE);
                            break;
                        case PullEvent.COMMENT:
                            output.comment(input.getStringValue(), input.getSourceLocator(), ReceiverOption.NONE);
                            break;
                        case PullEvent.PROCESSING_INSTRUCTION:
                            output.processingInstruction(input.getNodeName().getLocalPart(), input.getStringValue(),
                                input.getSourceLocator(), ReceiverOption.NONE);
                            break;
                    }
                }
                output.close();
            }
            catch (XPathException e)
            {
                // An error raised downstream without a location is placed at the event that raised it
                e.maybeSetLocation(input.getSourceLocator());
                throw;
            }
            finally
            {
                input.close();
            }
        }
    }
}
