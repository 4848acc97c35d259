/*
 * Works out the streamability of a call-template by running the general rules over its with-param
 * and tunnel-param operands. When the target named template does not prohibit a context item and
 * requires a type that is not plain, the context item is added as an extra navigating operand, so
 * passing the streamed context counts as consumption.
 */
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using System.Collections.Generic;
using Saxon.Hej.type;
namespace Saxon.Eej.ee.stream.adjunct
{
	/// <summary>
	/// Streaming adjunct for a CallTemplate
	/// </summary>
	public class CallTemplateAdjunct : StreamingAdjunct
	{

		public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons )
		{
			var exp = (CallTemplate)getExpression();
			var operanda = new List<Operand>(10);

			WithParam.gatherOperands(exp, exp.getActualParams(), operanda);
			WithParam.gatherOperands(exp, exp.getTunnelParams(), operanda);
			var template = (NamedTemplate)exp.getTarget().getActor();
			if (template.getContextItemOptionality() != Optionality.PROHIBITED
					&& !template.getRequiredContextItemType().isPlainType())
			{
				var context = new ContextItemExpression();
				// Copying the location lets messages about the synthetic context operand point at
				// the call.
				ExpressionTool.copyLocationInfo(exp, context);
				operanda.Add(new Operand(exp, context, OperandRole.NAVIGATE));
			}
			return Streamability.generalStreamabilityRules(exp, operanda, contextInfo, reasons);
		}
	
	}
}
