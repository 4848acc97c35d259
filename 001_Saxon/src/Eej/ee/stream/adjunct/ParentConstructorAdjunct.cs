/*
 * Declares no members. It only adds an abstract type on top of StreamingAdjunct.
 */
using Saxon.Eej.ee.trans;

namespace Saxon.Eej.ee.stream.adjunct
{
    public abstract class ParentConstructorAdjunct : StreamingAdjunct
    {

    }
}
