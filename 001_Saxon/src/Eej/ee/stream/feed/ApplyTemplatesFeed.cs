/*
 * Applies templates to each item as soon as it is appended, without buffering the input. Every
 * item becomes the context item of one shared manual iterator, parameters are evaluated against
 * it, a rule is looked up in the target mode, and either the matching template or the mode's
 * built-in rule writes to the next outputter.
 */
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.trans.rules;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.stream.feed;


public class ApplyTemplatesFeed : ItemFeed {

	/// <summary>
	/// Created once in the constructor with the manual iterator as its focus, so the parameter
	/// expressions evaluated in append see the current item as their context item.
	/// </summary>
	private readonly XPathContext localContext;
	private readonly ManualIterator manual;
    private readonly Component.M targetMode;

    public ApplyTemplatesFeed(ApplyTemplates expr, ItemFeed result, XPathContext context)
            : base(expr, result, context) {
        localContext = context.newMinorContext();
        manual = new ManualIterator();
        localContext.setCurrentIterator(manual);
        targetMode = expr.getTargetMode(context);
        }

    /**
     * Process one item appended to the sequence.
     */

    public override void append(Item item) {
        // The position advances by one on every append, so position() counts the items appended so
        // far across calls.
        manual.setContextItem(item);
        manual.incrementPosition();
        // Parameters are evaluated again for every item, because their values may depend on the
        // current context item.
        ParameterSet @params = Instruction.assembleParams(localContext, ((ApplyTemplates) getExpression()).getActualParams());
        ParameterSet tunnelParams = Instruction.assembleTunnelParams(localContext, ((ApplyTemplates) getExpression()).getTunnelParams());

        XPathContextMajor c2 = localContext.newContext();
        c2.setCurrentIterator(manual);
        c2.setCurrentMode(targetMode);
        c2.setCurrentComponent(targetMode);
        c2.setLocalParameters(@params);
        c2.setTunnelParameters(tunnelParams);
        c2.setCurrentMergeGroupIterator(null);

        // A new outputter chain is built for each item, and it is not closed here.
        Outputter result = new ComplexContentOutputter(
                new StreamingSequenceWriter(getPipelineConfiguration(), getNextOutputter()));

        Mode mode = targetMode.getActor();
        Rule rule = mode.getRule(item, c2);

        if (rule == null) {
            // Apply the built-in rule
            mode.getBuiltInRuleSet().process(item, @params, tunnelParams, result, c2, Loc.NONE);

        } else {
            TemplateRule template = (TemplateRule)rule.getAction();

            // Actually, if we are successful in pushing the ApplyTemplates instructions, then all
            // applyTemplates and call-template calls will use the Push feed.
            template.initialize();

            // The template's stack frame is opened before apply so that its local variables have
            // slots.
            c2.openStackFrame(template.getStackFrameMap());
            c2.setCurrentTemplateRule(rule);

            template.apply(result, c2);

        }
    }

}
