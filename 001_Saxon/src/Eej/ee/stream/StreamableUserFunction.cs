using System.Collections.Generic;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.stream;

/// <summary>
/// This class represents a user-defined XPath function that is capable of being used to operate
/// in streaming posture / delivering a streaming result. The function carries additional information
/// about the declared streamability of its arguments, the compiled form (inversion) of the function
/// body, and the analysis of any local variables used within it.
/// </summary>
public class StreamableUserFunction : UserFunction
{
    private ComponentInversion inversion;

    /**
    * Create the inverse of the function body
    */

    public void makeInversion() {
        // The inversion is built at most once, so repeated calls keep the first result.
        if (inversion == null) {
            ComponentInversion mtc = new ComponentInversion(getBody());
            // The inversion shares the function's stack frame map, so local variable slots line up
            // with the body.
            mtc.setStackFrame(getStackFrameMap());
            mtc.invert(true);
            inversion = mtc;
        }
    }

    /**
     * Get the ComponentInversion object
     *
     * @return either null (if streaming is not required), or the result of the previous invert() call
     */

    public ComponentInversion getInversion() {
        return inversion;
    }

    public override void prepareForStreaming() {
        // Only functions declared with a streaming category are analysed and inverted, so
        // getInversion stays null for the rest.
        if (FunctionStreamabilityHelper.isStreaming(getDeclaredStreamability())) {
            // The body's cached posture and sweep must exist before the inversion reads them. An
            // absent context is used, and the reasons list is not kept.
            Streamability.getStreamability(getBody(), ContextItemStaticInfoEE.ABSENT, new List<string>());
            makeInversion();
        }
    }
}
