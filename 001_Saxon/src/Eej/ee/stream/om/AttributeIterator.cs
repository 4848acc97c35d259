/*
 * Iterates over the attributes of an AttributeMap, taking the map's list once at construction.
 * Each entry is turned into an attribute node of the owning fleeting element only when next
 * reaches it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Saxon.Ejava.io;
using Saxon.Eej.ee.stream.feed;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Impl.Helpers;
using Decimal = System.Decimal;
using Type = Saxon.Hej.type.Type;


namespace Saxon.Eej.ee.stream.om {
  /// Iterator over a list of attributes defined by a supplied attribute map
  /// 
  public sealed class AttributeIterator : SequenceIterator, Closeable, LookaheadIterator {
    private readonly FleetingElementNode element;
    private readonly IList<AttributeInfo> attributeList;
    private int position;

    public AttributeIterator(FleetingElementNode element, AttributeMap attributes) {
      this.element = element;
      attributeList = attributes.asList();
      position = 0;
    }

    public bool supportsHasNext() => true;

    public bool hasNext() {
      // position runs from 0 to Count, so an empty map reports no items from the start.
      return position < attributeList.Count;
    }

    public Item next() {
      if (hasNext()) {
        AttributeInfo att = attributeList[position++];
        // The post-increment moves past the entry before the node is built: with two attributes,
        // calls read entries 0 and 1, and a third call returns null.
        return element.makeAttributeNode(att);
      } else {
        return null;
      }
    }

    public void close() {
    }
  }
}
