using System;
using System.Runtime.CompilerServices;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Decimal = System.Decimal;


namespace Saxon.Eej.ee.stream.watch {
  /// 
  /// A Terminator represents an object that is used to forcibly bring to an end the evaluation
  /// of a watch for which no further information is required
  /// 
  public class Terminator {

    /// <summary>
    /// Shared instance whose terminate() does nothing, for use when no early exit is wanted.
    /// </summary>
    private static readonly Terminator THE_INSTANCE = new Terminator();

    public static Terminator getInstance() {
      return THE_INSTANCE;
    }

    /// <summary>
    /// Does nothing here. Subclasses may override it to stop the input early.
    /// </summary>
    public virtual void terminate() {
    }
  }
}
