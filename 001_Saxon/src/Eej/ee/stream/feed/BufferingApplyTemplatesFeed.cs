using System.Collections.Generic;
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

/**
 * A <code>BufferingApplyTemplatesFeed</code> takes a sequence of items and applies templates
 * to the items in the sequence, streaming the results to a specified Outputter.
 */

public class BufferingApplyTemplatesFeed : ItemFeed {
	private readonly Component.M targetMode;
	/// <summary>
	/// Every item is held in memory until close, so this feed does not stream its input.
	/// </summary>
	private readonly IList<Item> inputValue = new List<Item>(4);

	/**
	 * Create a BufferingApplyTemplatesFeed
	 * @param expr the containing apply-templates expression
	 * @param result the Outputter, which must be in push mode, to which results should be written
	 * @param context the dynamic context for the transformation
	 */

	public BufferingApplyTemplatesFeed(ApplyTemplates expr, ItemFeed result, XPathContext context)
			: base(expr, result, context) {
		targetMode = expr.getTargetMode(context);
	}

	/**
	 * Process one item appended to the sequence.
	 */

	public override void append(Item item) {
		inputValue.Add(item);

	}

	
	/// <summary>
	/// Templates are applied only once the whole input is buffered, giving position() and last()
	/// their true values over the full sequence.
	/// </summary>
	public override void close() {
        XPathContextMajor c2 = getContext().newContext();
        c2.trackFocus(new ListIterator.Of<Item>(inputValue));
        ParameterSet @params = Instruction.assembleParams(getContext(), ((ApplyTemplates) getExpression()).getActualParams());
        ParameterSet tunnelParams = Instruction.assembleTunnelParams(getContext(), ((ApplyTemplates) getExpression()).getTunnelParams());

        c2.setCurrentMode(targetMode);
        c2.setCurrentComponent(targetMode);
        c2.setLocalParameters(@params);
        c2.setTunnelParameters(tunnelParams);
        c2.setCurrentMergeGroupIterator(null);

        Outputter result = new ComplexContentOutputter(
                new StreamingSequenceWriter(getPipelineConfiguration(), getNextOutputter()));

        Mode mode = targetMode.getActor();
        FocusIterator iter = c2.getCurrentIterator();
        Item item;
        // A null item marks the end of the buffered sequence.
        while ((item = iter.next()) != null) {
            Rule rule = mode.getRule(item, c2);
            if (rule == null) {
                // Apply the built-in rule
                mode.getBuiltInRuleSet().process(item, @params, tunnelParams, result, c2, Loc.NONE);
            } else {
                TemplateRule template = (TemplateRule) rule.getAction();

                // Actually, if we are successful in pushing the ApplyTemplates instructions, then all
                // applyTemplates and call-template calls will use the Push feed.
                template.initialize();

                c2.openStackFrame(template.getStackFrameMap());
                c2.setCurrentTemplateRule(rule);

                template.apply(result, c2);
            }
        }
        result.close();
        base.close();
    }

}
