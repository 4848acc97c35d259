using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Saxon.Ejava.lang;
using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.validate;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Decimal = System.Decimal;
using Type = Saxon.Hej.type.Type;
using Arrays = Saxon.Ejava.util.Arrays;


namespace Saxon.Eej.ee.stream.watch {
  /// 
  /// This is the central class in the network of watches; it acts as a SequenceReceiver and
  /// receives the events downstream of the StreamingAdapter. It has direct responsibility
  /// for supplying document-level watches and attribute node watches, and it contains a
  /// list of watches for elements and other nodes.
  /// 
  public class WatchManager : SequenceReceiver, NamespaceResolver {
    /// <summary>
    /// Fixed false, so the trace method below is a no-op and its callers still build the message
    /// string.
    /// </summary>
    private const bool TRACING = false;
    private bool startDocumentPending;

    private int startDocumentProperties = 0;
    
    private readonly FleetingDocumentNode documentNode;
    /// <summary>
    /// The number of used entries in elementStack and receiverCountStack. When nonzero, index
    /// elementStackTop-1 is the current node.
    /// </summary>
    protected internal int elementStackTop;
    protected internal IList<Watch> watchList = new List<Watch>(10);
    /// <summary>
    /// There is one list per open node, pushed at each element or document start and popped at its
    /// end. It records what to do with each watch once that node closes.
    /// </summary>
    protected internal Stack<IList<ClosedownAction>> activeWatchStack = new Stack<IList<ClosedownAction>>();

    private readonly Stack<Receiver> activeReceiverStack = new Stack<Receiver>();
    private XPathContext context;
    protected internal class ClosedownAction {
      /// <summary>
      /// DEACTIVATE ends a watch's current selection but keeps the watch. CLOSE closes the watch
      /// and also removes it from watchList.
      /// </summary>
      public const int DEACTIVATE = 0;
      public const int CLOSE = 1;
      public Watch watch;
      public int action;

      public ClosedownAction(Watch watch, int action) {
        this.watch = watch;
        this.action = action;
      }
    }

    private Outputter outputter;
    private MultiAccumulatorWatch multiAccumulatorWatch;

    private long eventNumber = 0;

    private void trace(string message) {
    }

    /// <summary>
    /// Both arrays grow together and are indexed in step. receiverCountStack[i] counts receivers
    /// pushed onto activeReceiverStack for the node at depth i.
    /// </summary>
    private FleetingParentNode[] elementStack = new FleetingParentNode[20];
    private int[] receiverCountStack = new int[20];
    private Stack<NamespaceMap> namespaceStack = new Stack<NamespaceMap>();
    private Location lastLocationId = Loc.NONE;

    /// 
    /// Constructor
    /// 
    /// the pipeline configuration sets the options and links to the rest of the pipeline
    /// 
    public WatchManager(PipelineConfiguration pipe) : base(pipe) {
      Configuration config = pipe.getConfiguration();
      context = config.getConversionContext();
      long documentNr = config.getDocumentNumberAllocator().allocateStreamedDocumentNumber();
      documentNode = new FleetingDocumentNode(documentNr);
      documentNode.setConfiguration(config);
      // Registers this manager with the pipeline so other components can find it under this key.
      pipe.setComponent("com.weldelia.ee.stream.watch.WatchManager", this);
    }

    /// 
    /// Set the streaming transformer context in use
    /// 
    public void setXPathContext(XPathContext context) {
      this.context = context;
    }

    /// 
    /// Get the streaming transformer context in use
    /// 
    public XPathContext getXPathContext() {
      return context;
    }

    public void setOutputter(Outputter outputter) {
      outputter.setPipelineConfiguration(getPipelineConfiguration());
      this.outputter = outputter;
    }

    public Outputter getOutputter() {
      return outputter;
    }

    /// 
    /// Set the pipeline configuration; ignored if it belongs to a different controller
    /// 
    /// the pipeline configuration
    public override void setPipelineConfiguration(PipelineConfiguration pipelineConfiguration) {
      // Keeps the current configuration when the new one belongs to a different controller.
      if (this.pipelineConfiguration.getController() != pipelineConfiguration.getController()) {
        return;
      }
      this.pipelineConfiguration = pipelineConfiguration;
    }

    /// 
    /// Ask whether selector watches used for validation are to be skipped
    /// 
    protected internal virtual bool isSkipValidation() => false;

    /// 
    /// Output an item (atomic value or node) to the sequence. Not supported by this class.
    /// 
    /// the item to be written to the sequence
    /// 
    /// the location of the item; this is needed when the item is a
    /// node, in order to ensure that node identity is maintained
    /// 
    /// if the destination is a tree and if copyNamespaces is
    /// true, then all the in-scope namespaces of the given element are copied, to
    /// ensure that the item has all the namespaces it needs. Ignored if the item
    /// is not an element node.
    /// 
    public override void append(Item item, Location locationId, int copyNamespaces) {
      throw new UnsupportedOperationException("WatchManager does not implement append()");
    }

    /// 
    /// Handle the end of the sequence. Note, there may be nested sequences.
    /// 
    /// Never throws an exception
    /// 
    public override void close() {
    }

    public override void startDocument(int properties) {
      // Only the outermost document start is deferred. The document node cannot be pushed yet,
      // because comments and processing instructions that come before the first element still have
      // to be captured.
      if (elementStackTop == 0) {
        startDocumentPending = true;
        startDocumentProperties = properties;
        namespaceStack = new Stack<NamespaceMap>();
      }

      eventNumber++;
    }

    /// <summary>
    /// Runs on the first element. Each watch that matches the document is activated, then every
    /// active receiver is given unparsed entities, a document start, and the captured leading
    /// comments and PIs, in that order.
    /// </summary>
    private void deferredStartDocument() {
      documentNode.setSystemId(getSystemId());
      documentNode.setMultiAccumulatorWatch(multiAccumulatorWatch);
      elementStack[elementStackTop] = documentNode;
      receiverCountStack[elementStackTop] = 0;
      elementStackTop++;
      IList<ClosedownAction> activeWatchNodes = new List<ClosedownAction>(4);
      activeWatchStack.Push(activeWatchNodes);
      for (int w = 0; w < watchList.Count; w++) {
        Watch watch = watchList[w];
        if (watch.matchesNode(documentNode, context)) {
          ClosedownAction action = new ClosedownAction(watch, ClosedownAction.DEACTIVATE);
          activeWatchNodes.Add(action);
          Receiver o = watch.startSelectedParentNode(documentNode, Loc.NONE);
          if (o != null) {
            o.open();
            activeReceiverStack.Push(o);
            receiverCountStack[elementStackTop - 1]++;
          }
        }
      }
      // This walks every receiver on the stack, including any pushed before this point, not just
      // those opened here.
      foreach (Receiver output2 in activeReceiverStack) {
        copyUnparsedEntities(output2);
        output2.startDocument(startDocumentProperties);
      }
      documentNode.copyInitialCommentsAndProcessingInstructions(this);
    }

    private void copyUnparsedEntities(Receiver output) {
      if (documentNode != null) {
        IEnumerator<string> names = documentNode.getUnparsedEntityNames();
        while (names.MoveNext()) {
          string name = names.Current;
          string[] details = documentNode.getUnparsedEntity(name);
          output.setUnparsedEntity(name, details[0], details[1]);
        }
      }
    }

    /// 
    /// Notify the start of an element. Note that neither attributes nor namespaces are notified in a separate event.
    /// 
    /// the element name
    /// 
    /// the element's type annotation,
    /// 
    /// the element's attributes
    /// 
    /// namespace bindings
    /// 
    /// the location of the element node
    /// 
    /// bit-significant flags indicating any special information
    /// 
    /// if an error occurs
    /// 
    public override void startElement(NodeName elementName, SchemaType typeCode, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties) {
      trace("startElement " + elementName.getDisplayName());
      try {
        // Clearing the flag before the deferred start runs keeps it from running twice, even if
        // that start is cut short.
        if (startDocumentPending) {
          startDocumentPending = false;
          deferredStartDocument();
        }
        ValidationException firstError = null;
        // The stacks must have room before this node is pushed.
        ensureStackSpace();
        FleetingElementNode node = new FleetingElementNode(elementName, typeCode);
        FleetingParentNode parent = elementStackTop > 0 ? elementStack[elementStackTop - 1] : documentNode;
        node.setParent(parent);
        node.setNamespaceMap(namespaces);
        node.setAttributes(attributes);
        node.setHasChildren(ReceiverOption.contains(properties, ReceiverOption.HAS_CHILDREN));
        elementStack[elementStackTop] = node;
        receiverCountStack[elementStackTop] = 0;
        namespaceStack.Push(namespaces);
        elementStackTop++;
        IList<ClosedownAction> activeWatchNodes = new List<ClosedownAction>(4);
        activeWatchStack.Push(activeWatchNodes);
        // Hook for subclasses to add watches before matching, so that those watches can match this
        // element too.
        addPrearrangedWatches();
        for (int w = 0; w < watchList.Count; w++) {
          Watch watch = watchList[w];
          // When validation is being skipped, selector watches are ignored.
          if (watch is SelectorWatch && isSkipValidation()) {
            continue;
          }
          if (watch.matchesNode(node, context)) {
            ClosedownAction action = new ClosedownAction(watch, ClosedownAction.DEACTIVATE);
            activeWatchNodes.Add(action);
            Receiver o = watch.startSelectedParentNode(node, location);
            if (o != null) {
              o.open();
              activeReceiverStack.Push(o);
              receiverCountStack[elementStackTop - 1]++;
            }
          }
        }
        // The element goes to every active receiver, including those just opened for it. Only the
        // last ValidationException is kept, and it is rethrown after all receivers have seen the
        // event.
        foreach (Receiver output in activeReceiverStack) {
          try {
            output.startElement(elementName, typeCode, attributes, namespaces, location, properties);
          } catch (ValidationException err) {
            firstError = err;
          }
        }
        if (firstError != null) {
          throw firstError;
        }
        lastLocationId = location.saveLocation();
      } catch (QuitParsingException e) {
        // If an accumulator watch is present, the quit request is swallowed so parsing can
        // continue to feed accumulators. Otherwise every open element and the document are closed
        // before the exception is rethrown.
        if (multiAccumulatorWatch == null) {
          while (namespaceStack.Count != 0) {
            endElement();
          }
          endDocument();
          warning(e);
          throw;
        }
      }
      // Attributes are handled after the element has been pushed, so their parent is this element.
      processAttributes(attributes);
      eventNumber++;
    }

    /// <summary>
    /// Offers a newly added watch the element that is already current, as if its start tag had just
    /// been read. Only the new receiver gets the startElement event, with no properties set.
    /// </summary>
    public void restartElement(Watch watch) {
      try {
        if (startDocumentPending) {
          startDocumentPending = false;
          deferredStartDocument();
        }
        ValidationException firstError = null;
        ensureStackSpace();
        // The current node must be an element, not the document. Otherwise this cast fails.
        FleetingElementNode node = (FleetingElementNode)elementStack[elementStackTop - 1];
        IList<ClosedownAction> activeWatchNodes = activeWatchStack.Peek();
        if (watch.matchesNode(node, context)) {
          ClosedownAction action = new ClosedownAction(watch, ClosedownAction.DEACTIVATE);
          activeWatchNodes.Add(action);
          Receiver o = watch.startSelectedParentNode(node, node);
          if (o != null) {
            o.open();
            try {
              o.startElement(node.getNodeName(), node.getSchemaType(), node.getAttributes(), node.getAllNamespaces(), lastLocationId, 0);
            } catch (ValidationException err) {
              firstError = err;
            }
            activeReceiverStack.Push(o);
            receiverCountStack[elementStackTop - 1]++;
          }
        }
        if (firstError != null) {
          throw firstError;
        }
      } catch (QuitParsingException e) {
        while (namespaceStack.Count != 0) {
          endElement();
        }
        endDocument();
        warning(e);
        throw;
      }
    }

    private void processAttributes(AttributeMap attributes) {
      foreach (AttributeInfo attribute in attributes) {
        try {
          // The attribute node is built lazily, only when some watch accepts attribute nodes. It
          // is then shared by every watch for that attribute.
          FleetingNode attributeNode = null;
          NodeName name = attribute.getNodeName();
          foreach (Watch watch in watchList) {
            if (watch.matchesNodesOfKind(UType.ATTRIBUTE)) {
              if (attributeNode == null) {
                attributeNode = new FleetingNode();
                attributeNode.setNodeKind(Type.ATTRIBUTE);
                attributeNode.setNodeName(name);
                attributeNode.setTypeAnnotation(attribute.getType());
                // Parent is the current element, which was pushed by startElement before this
                // call.
                attributeNode.setParent(elementStack[elementStackTop - 1]);
                attributeNode.setStringValue(StringView.tidy(attribute.getValue()));
              }
              if (watch.matchesNode(attributeNode, context)) {
                watch.processItem(attributeNode);
              }
            }
          }
          lastLocationId = attribute.getLocation();
        } catch (QuitParsingException e) {
          while (namespaceStack.Count != 0) {
            endElement();
          }
          endDocument();
          warning(e);
          throw;
        }
      }
    }

    public int getDepth() {
      return elementStackTop;
    }

    private void ensureStackSpace() {
      if (elementStackTop + 1 > elementStack.Length) {
        // Doubling happens only when the arrays are full. For example, a length of 20 with
        // elementStackTop 20 grows to 40. The size comes from elementStackTop, which equals the
        // length at this point, so it is never zero.
        elementStack = Arrays.copyOf(elementStack, elementStackTop * 2);
        receiverCountStack = Arrays.copyOf(receiverCountStack, elementStackTop * 2);
      }
    }

    /// 
    /// Get the node representing the current state of the stream. This is
    /// always a FleetingParentNode, that is, an element or document node,
    /// and the caller knows that its value is an undescended fragment of
    /// the XML input provided by the user.
    /// 
    public FleetingParentNode getCurrentNode() {
      // Requires at least one open node. Calling this with an empty stack fails.
      return elementStack[elementStackTop - 1];
    }

    public long getCurrentEventNumber() {
      return eventNumber;
    }

    protected internal virtual void addPrearrangedWatches() {
    }

    /// 
    /// Notify a text node. Adjacent text nodes must have been concatenated into a single event
    /// before this method is called.
    /// 
    /// the text
    /// 
    /// the location of the text node
    /// 
    /// bit-significant flags indicating any special information
    /// 
    /// if an error occurs
    /// 
    public override void characters(UnicodeString chars, Location locationId, int properties) {
      try {
        ensureStackSpace();
        FleetingNode textNode = null;
        // Text outside any element is attached to the document node. Adjacent text must already
        // have been merged into one event.
        FleetingParentNode parent = elementStackTop > 0 ? elementStack[elementStackTop - 1] : documentNode;
        foreach (Watch watch in watchList) {
          if (watch.matchesNodesOfKind(UType.TEXT)) {
            if (textNode == null) {
              textNode = new FleetingNode();
              textNode.setNodeKind(Type.TEXT);
              textNode.setParent(parent);
              textNode.setStringValue(chars.tidy());
              textNode.setTypeAnnotation(BuiltInAtomicType.UNTYPED_ATOMIC);
            }
            if (watch.matchesNode(textNode, context)) {
              watch.processItem(textNode);
            }
          }
        }
        foreach (Receiver receiver in activeReceiverStack) {
          receiver.characters(chars, locationId, properties);
        }
        lastLocationId = locationId;
      } catch (QuitParsingException e) {
        while (namespaceStack.Count != 0) {
          endElement();
        }
        endDocument();
        warning(e);
        throw;
      }
      eventNumber++;
    }

    private void warning(QuitParsingException exception) {
      // An early quit is reported as a warning that carries the last known location, not as an
      // error.
      XmlProcessingException err0 = new XmlProcessingException(exception.maybeWithLocation(lastLocationId));
      err0.setWarning(true);
      getPipelineConfiguration().getErrorReporter().report(err0);
    }

    /// 
    /// Notify the end of an element.
    /// 
    /// if an error occurs
    /// 
    public override void endElement() {
      // Receivers see the end tag first. After that, only the receivers opened for this element
      // are popped and closed, as counted in receiverCountStack.
      trace("endElement " + elementStack[elementStackTop - 1].getDisplayName());
      foreach (Receiver receiver in activeReceiverStack) {
        receiver.endElement();
      }
      elementStackTop--;
      // The document level has no namespace entry, so the pop is guarded.
      if (namespaceStack.Count != 0) {
        namespaceStack.Pop();
      }
      int count = receiverCountStack[elementStackTop];
      receiverCountStack[elementStackTop] = 0;
      for (int c = 0; c < count; c++) {
        Receiver output1 = activeReceiverStack.Pop();
        output1.close();
      }
      IList<ClosedownAction> activeWatchNodes = activeWatchStack.Pop();
      QuitParsingException firstError = null;
      int[] priority = new int[activeWatchNodes.Count];
      for (int a = 0; a < activeWatchNodes.Count; a++) {
        ClosedownAction entry = activeWatchNodes[a];
        // Closedown runs in priority order: snapshot feeds first, then the accumulator watch, then
        // everything else. Within each priority, entries are handled in reverse order of
        // activation. A quit from one watch does not stop the others. Only the last one is kept
        // and rethrown afterwards.
        if (entry.watch is Trigger && ((Trigger)entry.watch).getAction() is SnapshotFeed) {
          priority[a] = 0;
        } else {
          if (entry.watch is MultiAccumulatorWatch) {
            priority[a] = 1;
          } else {
            priority[a] = 2;
          }
        }
      }
      for (int p = 0; p < 3; p++) {
        for (int a = activeWatchNodes.Count - 1; a >= 0; a--) {
          ClosedownAction entry = activeWatchNodes[a];
          if (priority[a] == p) {
            if (entry.action == ClosedownAction.DEACTIVATE) {
              try {
                entry.watch.endSelectedParentNode(lastLocationId);
              } catch (QuitParsingException err) {
                firstError = err;
              }
            } else {
              try {
                entry.watch.close();
              } catch (QuitParsingException err) {
                firstError = err;
              }
              watchList.Remove(entry.watch);
            }
          }
        }
      }
      if (firstError != null) {
        // This recursive unwinding closes the outer elements and the document before the quit is
        // reported.
        while (namespaceStack.Count != 0) {
          endElement();
        }
        endDocument();
        warning(firstError);
        throw firstError;
      }
      eventNumber++;
    }

    public override void endDocument() {
      // Only the outermost document end does the closing work. Nested document events just adjust
      // the depth.
      elementStackTop--;
      if (elementStackTop == 0) {
        foreach (Receiver receiver in activeReceiverStack) {
          receiver.endDocument();
        }
        int count = receiverCountStack[elementStackTop];
        receiverCountStack[elementStackTop] = 0;
        for (int c = 0; c < count; c++) {
          Receiver output1 = activeReceiverStack.Pop();
          output1.close();
        }
        IList<ClosedownAction> activeWatchNodes = activeWatchStack.Pop();
        for (int a = activeWatchNodes.Count - 1; a >= 0; a--) {
          ClosedownAction entry = activeWatchNodes[a];
          if (entry.action == ClosedownAction.DEACTIVATE) {
            entry.watch.endSelectedParentNode(lastLocationId);
          } else {
            entry.watch.close();
            watchList.Remove(entry.watch);
          }
        }
      }
      eventNumber++;
    }

    /// 
    /// Notify a comment.
    /// 
    /// the content of the comment
    /// 
    /// the location of the comment node
    /// 
    /// bit-significant flags indicating any special information
    /// 
    /// if an error occurs
    /// 
    public override void comment(UnicodeString chars, Location locationId, int properties) {
      ensureStackSpace();
      FleetingNode commentNode = new FleetingNode();
      FleetingParentNode parent = elementStackTop > 0 ? elementStack[elementStackTop - 1] : documentNode;
      commentNode.setNodeKind(Type.COMMENT);
      commentNode.setParent(parent);
      commentNode.setStringValue(chars.tidy());
      commentNode.setTypeAnnotation(BuiltInAtomicType.UNTYPED_ATOMIC);
      // Before the first element, comments and PIs are stored on the document node and replayed by
      // deferredStartDocument, so watches and receivers are not called yet.
      if (startDocumentPending) {
        documentNode.captureInitialCommentOrProcessingInstruction(commentNode);
      } else {
        foreach (Watch watch in watchList) {
          if (watch.matchesNode(commentNode, context)) {
            watch.processItem(commentNode);
          }
        }
        foreach (Receiver receiver in activeReceiverStack) {
          receiver.comment(chars, locationId, properties);
        }
        lastLocationId = locationId;
      }
      eventNumber++;
    }

    /// 
    /// Notify a processing instruction.
    /// 
    /// the PI name
    /// 
    /// the data part of the PI
    /// 
    /// the location of the processing instruction node
    /// 
    /// bit-significant flags indicating any special information
    /// 
    /// if an error occurs
    /// 
    public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties) {
      ensureStackSpace();
      FleetingNode piNode = new FleetingNode();
      FleetingParentNode parent = elementStackTop > 0 ? elementStack[elementStackTop - 1] : documentNode;
      piNode.setNodeKind(Type.PROCESSING_INSTRUCTION);
      piNode.setParent(parent);
      NoNamespaceName piName = new NoNamespaceName(target);
      piNode.setNodeName(piName);
      piNode.setStringValue(data.tidy());
      piNode.setTypeAnnotation(BuiltInAtomicType.UNTYPED_ATOMIC);
      if (startDocumentPending) {
        documentNode.captureInitialCommentOrProcessingInstruction(piNode);
      } else {
        foreach (Watch watch in watchList) {
          if (watch.matchesNode(piNode, context)) {
            watch.processItem(piNode);
          }
        }
        foreach (Receiver receiver in activeReceiverStack) {
          receiver.processingInstruction(target, data, locationId, properties);
        }
        lastLocationId = locationId;
      }
      eventNumber++;
    }

    public override void setUnparsedEntity(string name, string systemID, string publicID) {
      if (documentNode != null) {
        documentNode.setUnparsedEntity(name, systemID, publicID);
      }
    }

    public void addWatch(Watch watch, bool autoClose) {
      watchList.Add(watch);
      watch.setPipelineConfiguration(getPipelineConfiguration());
      watch.setNamespaceResolver(this);
      bool added = false;
      // While a grouping scope is capturing, the new watch belongs to that scope and is closed at
      // the end of the scope, not at the end of the current node. The scope check indexes
      // elementStackTop-1 without a guard, so it needs an open node.
      if (capturingScopes.Count != 0) {
        foreach (GroupingScope scope in capturingScopes) {
          if (scope.isActive) {
            scope.addWatch(watch);
            watch.setAnchorNode((FleetingParentNode)elementStack[elementStackTop - 1]);
            added = true;
          }
        }
      }
      // Outside any scope, the watch is anchored on the current node. With autoClose, it is closed
      // and removed when that node ends.
      if (!added && elementStackTop > 0) {
        watch.setAnchorNode((FleetingParentNode)elementStack[elementStackTop - 1]);
        if (autoClose) {
          activeWatchStack.Peek().Add(new ClosedownAction(watch, ClosedownAction.CLOSE));
        }
      }
      if (autoClose) {
        // Uses the shared no-op terminator. A Trigger anchored on a document swaps in its own
        // terminator.
        watch.open(Terminator.getInstance());
      }
    }

    public void removeWatch(Watch watch) {
      watchList.Remove(watch);
    }

    public NamespaceUri getURIForPrefix(string prefix, bool useDefault) {
      // With useDefault false, an empty prefix maps to no namespace without consulting the stack.
      if (!useDefault && prefix.Length == 0) {
        return NamespaceUri.NULL;
      }
      // Needs at least one open element. The namespace stack is empty at document level.
      return namespaceStack.Peek().getURIForPrefix(prefix, useDefault);
    }

    public IEnumerator<string> iteratePrefixes() {
      return namespaceStack.Peek().iteratePrefixes();
    }

    public override bool usesTypeAnnotations() {
      return true;
    }

    /// <summary>
    /// Early exit is refused while accumulators are being fed, because they need the whole
    /// document.
    /// </summary>
    public bool allowsEarlyExit() => multiAccumulatorWatch == null;

    public FleetingDocumentNode getDocumentNode() => documentNode;

    public MultiAccumulatorWatch getMultiAccumulatorWatch() => multiAccumulatorWatch;

    /// 
    /// Request all accumulators in the document to be fed with the data of the document.
    /// 
    /// in theory there could be separate watches that feed either a single named accumulator,
    /// or a subset of accumulators - but for now, there can be at most one MultiAccumulatorWatch,
    /// and it feeds all accumulators
    /// 
    public void watchAccumulators(MultiAccumulatorWatch multiWatch) {
      // Only one accumulator watch is kept. A second call replaces the field, but the earlier
      // watch stays in watchList.
      multiAccumulatorWatch = multiWatch;
      addWatch(multiWatch, true);
    }

    public GroupingScope startGroupingScope() => new GroupingScope();

    public void endGroupingScope(GroupingScope current) {
      // Every watch collected by the scope is closed and unregistered, including ones also queued
      // for closedown on a node.
      foreach (Watch watch in current.watches) {
        watch.close();
        removeWatch(watch);
      }
    }

    /// 
    /// This structure supports the case of watches running within a grouping scope, where watches
    /// can be created dynamically for one group while the watches for the previous group are still
    /// active. (This is especially true of group-starting-with and group-ending-with grouping keys)
    ///
    /// Consider constructs like <![CDATA[<xsl:for-each-group select="smallfile | largefile" group-starting-with="smallfile">]]>.
    /// When we see the start of a smallfile element, we create a new grouping scope. As we continue to scan the contents
    /// of the element, the system will see the start of a contained largefile element before it has closed the
    /// that the smallfile element, so it will still be holding a watch for the smallfile element and accepting
    /// subsequent events. It can distinguish these events based on the nesting level: the already-open watches
    /// see events at a deeper nesting level than the newly-opened watches.
    /// 
    public class GroupingScope {
      /// <summary>
      /// An inactive scope ignores new watches.
      /// </summary>
      public void addWatch(Watch watch) {
        if (isActive) {
          watches.Add(watch);
        }
      }

      public bool isActive = true;
      public IList<Watch> watches = new List<Watch>();
    }

    /// Start capturing watches triggered by nodes appearing as descendants of the current node
    /// 
    /// a grouping scope: from now on, all new watches triggered by nodes appearing as descendants of the
    /// current node are added to this scope, and their actions are deactivated at the end of the scope
    /// rather than at the end of the current node.
    /// 
    public void startCapturingGroupingWatches(GroupingScope scope) {
      capturingScopes.Add(scope);
    }

    /// Resume the normal regime of making watches responsible for a current node rather than for a group
    /// 
    /// the capturing scope to be closed
    /// 
    public void stopCapturingGroupingWatches(GroupingScope scope) {
      capturingScopes.Remove(scope);
    }

    private readonly IList<GroupingScope> capturingScopes = new List<GroupingScope>();
  }

}
