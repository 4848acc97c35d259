namespace Saxon.Hej.expr
{
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>Static helpers for analysing and evaluating expression trees.</summary>
    public static class ExpressionTool
    {
        public const int EVALUATE_METHOD = Expression.EVALUATE_METHOD;
        public const int ITERATE_METHOD = Expression.ITERATE_METHOD;
        public const int PROCESS_METHOD = Expression.PROCESS_METHOD;

        /// <summary>Give the target the location of the source, unless the target has a known location of its own, and its retained static context unless it has one of its own.</summary>
        public static void copyLocationInfo(Expression from, Expression to)
        {
            if (from != null && to != null && parser.Loc.isUnknown(to.getLocation()))
            {
                to.setLocation(from.getLocation());
            }
            if (from != null && to != null && to.getLocalRetainedStaticContext() == null && from.getRetainedStaticContext() is RetainedStaticContext rsc)
            {
                to.setRetainedStaticContext(rsc);
            }
        }

        /// <summary>
        /// Parse an XPath expression that starts at <paramref name="start"/> in the string and ends where
        /// <paramref name="finished"/> says, with the parser the configuration supplies, and simplify it.
        /// </summary>
        public static Expression make(string expression, StaticContext env, int start, global::System.Predicate<parser.Tokenizer> finished, parser.CodeInjector codeInjector)
        {
            parser.XPathParser p = env.getConfiguration().newExpressionParser("XP", false, env);
            if (codeInjector != null)
            {
                p.setCodeInjector(codeInjector);
            }
            Expression exp = p.parse(expression, start, finished, env);
            setDeepRetainedStaticContext(exp, env.makeRetainedStaticContext());
            return exp.simplify();
        }

        /// <summary>Give every expression in the tree that has no retained static context of its own the one supplied.</summary>
        public static void setDeepRetainedStaticContext(Expression exp, RetainedStaticContext rsc)
        {
            if (exp.getLocalRetainedStaticContext() == null)
            {
                exp.setRetainedStaticContext(rsc);
            }
            foreach (Operand o in exp.operands())
            {
                setDeepRetainedStaticContext(o.getChildExpression(), rsc);
            }
        }

        /// <summary>The path expression start/step.</summary>
        public static Expression makePathExpression(Expression start, Expression step)
        {
            SlashExpression path = new SlashExpression(start, step);
            copyLocationInfo(start, path);
            return path;
        }

        /// <summary>The effective boolean value of a single item, or false if it is absent.</summary>
        public static bool effectiveBooleanValue(Item item) => item != null && item.effectiveBooleanValue();

        /// <summary>
        /// The effective boolean value of a sequence delivered by an iterator: false if empty, true
        /// if it starts with a node, the value's own EBV for a single atomic value, and FORG0006
        /// otherwise. Reads no more items than it needs.
        /// </summary>
        public static bool effectiveBooleanValue(SequenceIterator iterator)
        {
            Item first = iterator.next();
            if (first == null)
            {
                return false;
            }
            if (first is GNode)
            {
                iterator.close();
                return true;
            }
            if (first is AtomicValue)
            {
                if (iterator.next() != null)
                {
                    iterator.close();
                    ebvError("a sequence of two or more items starting with an atomic value", null);
                }
                return first.effectiveBooleanValue();
            }
            iterator.close();
            ebvError("a sequence starting with a " + Err.describeGenre(first.getGenre()), null);
            return false;
        }

        /// <summary>Throw the FORG0006 type error for a value whose effective boolean value is not defined.</summary>
        public static void ebvError(string reason, Expression cause)
        {
            XPathException err = new XPathException("Effective boolean value is not defined for " + reason, "FORG0006");
            err.setIsTypeError(true);
            if (cause != null)
            {
                err.setLocator(cause.getLocation());
            }
            throw err;
        }

        /// <summary>Evaluate the expression completely, returning its whole value.</summary>
        public static GroundedValue eagerEvaluate(Expression exp, XPathContext context)
        {
            if (exp is Literal lit)
            {
                return lit.getGroundedValue();
            }
            int m = exp.getImplementationMethod();
            if ((m & Expression.EVALUATE_METHOD) != 0 && (m & Expression.ITERATE_METHOD) == 0)
            {
                return SequenceTool.itemOrEmpty(exp.evaluateItem(context));
            }
            return SequenceTool.toGroundedValue(exp.iterate(context));
        }

        /// <summary>Remove the results of streamability analysis (held as extra properties) throughout the tree, so it can be redone.</summary>
        public static void clearStreamabilityData(Expression exp)
        {
            exp.clearExtraProperties();
            foreach (Operand o in exp.operands())
            {
                clearStreamabilityData(o.getChildExpression());
            }
        }

        /// <summary>True if the expression depends on the context item, position, size or context document.</summary>
        public static bool dependsOnFocus(Expression exp)
        {
            return (exp.getDependencies() & StaticProperty.DEPENDS_ON_FOCUS) != 0;
        }

        /// <summary>True if the expression may not stand where an updating expression is required: it is neither updating nor vacuous (empty or an error).</summary>
        public static bool isNotAllowedInUpdatingContext(Expression exp) => !exp.isUpdatingExpression() && !exp.isVacuousExpression();

        /// <summary>Add to the list each user function called (directly) in the tree, once.</summary>
        public static void gatherCalledFunctions(Expression exp, System.Collections.Generic.IList<instruct.UserFunction> list)
        {
            processExpressionTree(exp, null, (e, r) =>
            {
                if (e is UserFunctionCall call && call.getFunction() != null && !list.Contains(call.getFunction()))
                {
                    list.Add(call.getFunction());
                }
                return false;
            });
        }

        /// <summary>
        /// True if the tree uses the XSLT context that a function call resets (current template rule, current
        /// group and grouping key, regex groups, current merge group), so that it cannot be moved inline.
        /// </summary>
        public static bool changesXsltContext(Expression exp)
        {
            return processExpressionTree(exp, null, (e, r) =>
                e is instruct.ApplyTemplates || e is instruct.NextMatch || e is instruct.ApplyImports
                || e is instruct.CurrentGroupCall || e is instruct.CurrentGroupingKeyCall || e.isCallOn(typeof(functions.CurrentGroup))
                || e.isCallOn(typeof(functions.CurrentGroupingKey)) || e.isCallOn(typeof(functions.RegexGroup))
                || e.isCallOn(typeof(functions.CurrentMergeGroup)) || e.isCallOn(typeof(functions.CurrentMergeKey)));
        }

        /// <summary>The number of expressions in the tree rooted at the given one.</summary>
        public static int expressionSize(Expression exp)
        {
            int total = 1;
            foreach (Operand o in exp.operands())
            {
                total += expressionSize(o.getChildExpression());
            }
            return total;
        }

        /// <summary>
        /// Apply an action to every expression of a tree, children before their parent; stops and
        /// returns true as soon as the action returns true.
        /// </summary>
        public static bool processExpressionTree(Expression root, object result, ExpressionAction action)
        {
            foreach (Operand o in root.operands())
            {
                if (processExpressionTree(o.getChildExpression(), result, action))
                {
                    return true;
                }
            }
            return action(root, result);
        }

        /// <summary>The operand of the parent whose child is the given expression, or null.</summary>
        public static Operand findOperand(Expression parentExpression, Expression childExpression)
        {
            foreach (Operand o in parentExpression.operands())
            {
                if (o.getChildExpression() == childExpression)
                {
                    return o;
                }
            }
            return null;
        }

        /// <summary>
        /// The body of a component optimized: rewritten by the optimizer, with subexpressions that
        /// depend on nothing local moved into global variables of the package if extractGlobals is
        /// set, and common subexpressions shared (each as far as the optimizer's options allow). Without a
        /// compilation (a function body being inlined), the configuration's optimizer is used and nothing is extracted.
        /// </summary>
        public static Expression optimizeComponentBody(Expression body, style.Compilation compilation, parser.ExpressionVisitor visitor, parser.ContextItemStaticInfo cisi, bool extractGlobals)
        {
            parser.Optimizer opt = compilation?.obtainOptimizer() ?? visitor.getConfiguration().obtainOptimizer();
            body = body.optimize(visitor, cisi);
            if (extractGlobals && compilation != null && opt.promoteExpressionsToGlobal(body, compilation.getPrincipalStylesheetModule(), visitor) is Expression promoted)
            {
                body = promoted.optimize(visitor, cisi);
            }
            return opt.eliminateCommonSubexpressions(body);
        }

        /// <summary>The nearest ancestor that sets the focus for the given expression (its operand holding the expression sets a new focus), or null.</summary>
        public static Expression getFocusSettingContainer(Expression exp)
        {
            for (Expression child = exp, parent = exp.getParentExpression(); parent != null; child = parent, parent = parent.getParentExpression())
            {
                Operand o = findOperand(parent, child);
                if (o != null && o.setsNewFocus())
                {
                    return parent;
                }
            }
            return null;
        }

        /// <summary>Forget the cached static properties of the expression, its ancestors, and all its descendants.</summary>
        public static void resetPropertiesWithinSubtree(Expression exp)
        {
            exp.resetLocalStaticProperties();
            foreach (Operand o in exp.operands())
            {
                resetPropertiesWithinSubtree(o.getChildExpression());
            }
        }

        /// <summary>Forget the cached static properties of the expression and all its ancestors.</summary>
        public static void resetStaticProperties(Expression exp)
        {
            exp.resetLocalStaticProperties();
        }

        /// <summary>
        /// Give each range variable bound within the tree a slot of the stack frame, numbering from
        /// <paramref name="nextFree"/>, and make the frame's slot manager (if any) large enough.
        /// Returns the next slot number left free.
        /// </summary>
        public static int allocateSlots(Expression exp, int nextFree, SlotManager frame)
        {
            if (exp is Assignation a)
            {
                a.setSlotNumber(nextFree);
                if (frame != null && frame.getNumberOfVariables() == nextFree)
                {
                    frame.allocateSlotNumber(a.getVariableQName(), a);
                }
                nextFree++;
            }
            else if (exp is instruct.LocalParam lp)
            {
                lp.setSlotNumber(nextFree);
                if (frame != null && frame.getNumberOfVariables() == nextFree)
                {
                    frame.allocateSlotNumber(lp.getVariableQName(), lp);
                }
                nextFree++;
            }
            else if (exp is pattern.PatternThatSetsCurrent p)
            {
                p.getCurrentBinding().setSlotNumber(nextFree);
                if (frame != null && frame.getNumberOfVariables() == nextFree)
                {
                    frame.allocateSlotNumber(p.getCurrentBinding().getVariableQName(), p.getCurrentBinding());
                }
                nextFree++;
            }
            else if (exp is flwor.FLWORExpression fe)
            {
                foreach (flwor.Clause c in fe.getClauseList())
                {
                    foreach (LocalVariableBinding b in c.getRangeVariables())
                    {
                        b.setSlotNumber(nextFree);
                        if (frame != null && frame.getNumberOfVariables() == nextFree)
                        {
                            frame.allocateSlotNumber(b.getVariableQName(), b);
                        }
                        nextFree++;
                    }
                }
            }
            foreach (Operand o in exp.operands())
            {
                nextFree = allocateSlots(o.getChildExpression(), nextFree, frame);
            }
            if (frame != null && frame.getNumberOfVariables() < nextFree)
            {
                frame.setNumberOfVariables(nextFree);
            }
            return nextFree;
        }

        /// <summary>True if the tree contains a reference to any of the given bindings.</summary>
        public static bool dependsOnVariable(Expression exp, Binding[] bindings)
        {
            return processExpressionTree(exp, null, (e, r) =>
                e is VariableReference v && global::System.Array.Exists(bindings, b => ReferenceEquals(b, v.getBinding())));
        }

        /// <summary>Make every reference to <paramref name="oldBinding"/> within the tree refer to <paramref name="newBinding"/>.</summary>
        public static void rebindVariableReferences(Expression exp, Binding oldBinding, Binding newBinding)
        {
            processExpressionTree(exp, null, (e, r) =>
            {
                if (e is VariableReference v && ReferenceEquals(v.getBinding(), oldBinding))
                {
                    v.fixup(newBinding);
                }
                return false;
            });
        }

        /// <summary>
        /// Bind the calls on current() within an XPath expression to a variable holding the context item of the
        /// whole expression: the result is let $current := . return EXP, or the expression itself if it has none.
        /// </summary>
        public static Expression resolveCallsToCurrentFunction(Expression exp)
        {
            if (!processExpressionTree(exp, null, (e, r) => e is SystemFunctionCall c && c.getTargetFunction() is functions.Current))
            {
                return exp;
            }
            LetExpression let = new LetExpression();
            let.setVariableQName(new StructuredQName("saxon", NamespaceUri.SAXON, "current" + exp.GetHashCode()));
            let.setRequiredType(SequenceType.SINGLE_ITEM);
            let.setSequence(new ContextItemExpression());
            processExpressionTree(exp, null, (e, r) =>
            {
                foreach (Operand o in e.operands())
                {
                    if (o.getChildExpression() is SystemFunctionCall c && c.getTargetFunction() is functions.Current)
                    {
                        o.setChildExpression(new LocalVariableReference(let));
                    }
                }
                return false;
            });
            let.setAction(exp is SystemFunctionCall top && top.getTargetFunction() is functions.Current ? new LocalVariableReference(let) : exp);
            return let;
        }

        /// <summary>True if the tree contains a reference to a local variable bound outside it.</summary>
        public static bool containsLocalVariableReference(Expression exp)
        {
            return processExpressionTree(exp, null, (e, r) =>
            {
                if (!(e is LocalVariableReference v))
                {
                    return false;
                }
                for (Expression p = v; p != null && p != exp; p = p.getParentExpression())
                {
                    if (ReferenceEquals(p.getParentExpression(), v.getBinding()))
                    {
                        return false;
                    }
                }
                return true;
            });
        }

        /// <summary>
        /// True if the reference is evaluated repeatedly for one value of its binding: some expression
        /// between it and the binding evaluates the operand leading to it more than once.
        /// </summary>
        public static bool isLoopingReference(VariableReference reference, LocalBinding binding)
        {
            Expression child = reference;
            for (Expression parent = child.getParentExpression(); parent != null; child = parent, parent = parent.getParentExpression())
            {
                if (ReferenceEquals(parent, binding))
                {
                    return false;
                }
                Operand o = findOperand(parent, child);
                if (o != null && o.isEvaluatedRepeatedly())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
