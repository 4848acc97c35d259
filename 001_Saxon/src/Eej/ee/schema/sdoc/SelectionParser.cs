/*
 * Parses the restricted XPath used in xs:selector and xs:field into an expression, then turns that
 * expression into a streaming pattern. parseSelector resets the tokenizer, name parser and static
 * context, and records whether field rules apply. It then drives a descent from union to relative
 * path to single step. The step parser reads the isFieldSubset flag to decide which axes are
 * allowed. The simplified, type-checked expression is kept for getOptimizedExpression, so that
 * getter is meaningful only after parseSelector has run.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Eej.ee.stream;

namespace Saxon.Eej.ee.schema.sdoc;

/// <summary>
/// Parser for selection expressions - designed specifically for the
/// patterns allowable in key definitions.
/// </summary>
public class SelectionParser : XPathParser
{

    /// <summary>
    /// Set on every parseSelector call; when true, the attribute axis and the "@" abbreviation are
    /// accepted, which a selector rejects.
    /// </summary>
    internal bool isFieldSubset;
    /// <summary>
    /// Simplified and type-checked expression from the most recent parseSelector call, captured
    /// before pattern conversion; null until the first call.
    /// </summary>
    internal Expression optimizedExpression;

    public SelectionParser(StaticContext env) : base(env)
    {
    }

    /// <summary>
    /// Parse a selection expression: XSLT 9.3.1
    /// </summary>
    /// <param name="expression">the selection expression</param>
    /// <param name="env">the static context</param>
    /// <param name="isField">true if this is the @select expression within an &lt;xs:field&gt;</param>
    /// <returns>the compiled expression</returns>
    public Pattern parseSelector(String expression, StaticContext env, bool isField) 
    {
        Configuration config = env.getConfiguration();
        this.env = env;
        charChecker = config.getValidCharacterChecker();
        isFieldSubset = isField;
        // A fresh tokenizer per call lets one parser instance handle several expressions;
        // tokenizing failures are reported through grumble with the tokenizer's message.
        t = new Tokenizer();
        t.languageLevel = 20;
        
        QNameParser qp = new QNameParser(env.getNamespaceResolver());
        setQNameParser(qp);

        try {
            t.tokenize(expression, 0, -1);
        } catch (XPathException e) {
            grumble(e.Message);
        }

        Expression exp = parseUnionExpression(); 

        // Any token left after the union grammar, such as an operator outside the allowed subset,
        // is reported rather than ignored.
        if (t.currentToken != Token.EOF) {
            grumble("Unexpected token " + currentTokenDisplay() + " beyond end of expression");
        }

        exp.setLocation(makeLocation());
        exp.setRetainedStaticContext(env.makeRetainedStaticContext());
        ExpressionVisitor visitor = ExpressionVisitor.make(env);
        // Type-checking assumes an optional context item that may be any node, so paths are
        // checked without a concrete context type.
        exp = exp.simplify()
                .typeCheck(visitor, config.makeContextItemStaticInfo(AnyXNodeType.getInstance(), Optionality.OPTIONAL));
        optimizedExpression = exp;

        var streamabilityErrors = new List<String>();
        // Every streamability problem is collected, but only the first message is raised as the
        // exception.
        Pattern pat = StreamingPatternMaker.makeStreamingPattern(exp, config, streamabilityErrors);
        if (streamabilityErrors.Count != 0) {
            throw new XPathException(streamabilityErrors[0]);
        }
        return pat;
    }

    /*@Nullable*/
    protected internal Expression parseUnionExpression() {
        Expression exp = parseRelativePath(); 
        // Each "|" wraps the union built so far, so "a|b|c" becomes ((a|b)|c).
        while (t.currentToken == Token.VBAR) {
            nextToken();
            exp = new VennExpression(exp, OperatorSymbol.UNION, parseRelativePath());
            setLocation(exp);
        }
        return exp;
    }

    protected internal override Expression parseRelativePath() {
        // True only before the first path operator, so "//" is accepted solely as the first
        // operator and only after "."; ".//x" passes, while "a//b" and "./a//b" are rejected.
        bool initialSlashSlash = true;
        Expression exp = parseStepExpression();
        while (t.currentToken == Token.SLASH || t.currentToken == Token.SLASH_SLASH) {
            if (t.currentToken == Token.SLASH_SLASH) {
                if (!initialSlashSlash || !(exp is ContextItemExpression)) {
                    grumble("The // operator can be used only at the start of the path, preceded by '.'");
                }
            }
            initialSlashSlash = false;
            Token op = t.currentToken;
            nextToken();
            Expression next = parseStepExpression();
            if (op == Token.SLASH) {
                exp = new SlashExpression(exp, next);
            } else {
                var descendantAxis = new AxisExpression(AxisInfo.DESCENDANT_OR_SELF, null);
                setLocation(descendantAxis);
                var axStep = new SlashExpression(descendantAxis, next);
                setLocation(axStep);
                // For ".//x", the redundant context-item step is dropped and the result is simply
                // the descendant-or-self step followed by x.
                if (exp is ContextItemExpression) {
                    // this is a performance/robustness device for patterns such as .//x
                    exp = axStep;
                } else {
                    exp = new SlashExpression(exp, axStep);
                }
            }
            setLocation(exp);
        }
        return exp;
    }

    protected internal Expression parseStepExpression() {
        if (t.currentToken == Token.DOT) {
            nextToken();
            Expression exp = new ContextItemExpression();
            setLocation(exp);
            return exp;

        } else if (t.currentToken is Token.NameToken || t.currentToken is Token.Wildcard) {
            int axis = AxisInfo.CHILD;
            // An explicit "axis::" prefix: a field may use child or attribute, and a selector may
            // use child only.
            if (t.currentToken is Token.NameToken && t.peekAhead() == Token.COLON_COLON) {
                axis = AxisInfo.getAxisNumber(((Token.NameToken)t.currentToken).getValue());
                if (isFieldSubset) {
                    if (axis != AxisInfo.CHILD && axis != AxisInfo.ATTRIBUTE) {
                        grumble("The only axes allowed in the xs:field XPath are the child and attribute axes");
                    }
                } else {
                    if (axis != AxisInfo.CHILD) {
                        grumble("The only axis allowed in the xs:selector XPath is the child axis");
                    }
                }
                nextToken();
                readToken(Token.COLON_COLON);
            }

            // The node kind tested follows the axis: element names for child, attribute names
            // otherwise.
            Expression exp = new AxisExpression(axis, parseNodeTest(axis == AxisInfo.CHILD ? Saxon.Hej.type.Type.ELEMENT : Saxon.Hej.type.Type.ATTRIBUTE));
            setLocation(exp);
            return exp;

        } else if (t.currentToken == Token.STAR) {
            nextToken();
            // A bare "*" matches child elements of any name.
            Expression exp = new AxisExpression(AxisInfo.CHILD, NodeKindType.ELEMENT);
            setLocation(exp);
            return exp;

        } else if (t.currentToken == Token.AT) {
            // "@" is the attribute axis, so it is allowed only in a field.
            if (!isFieldSubset) {
                grumble("The attribute axis cannot be used in a selector XPath");
            }
            nextToken();
            if (t.currentToken == Token.STAR) {
                nextToken();
                // "@*" matches any attribute node, whatever its name.
                Expression exp = new AxisExpression(AxisInfo.ATTRIBUTE, AnyGNodeType.getInstance());
                setLocation(exp);
                return exp;
            } else {
                NodeTest test = parseNodeTest(Saxon.Hej.type.Type.ATTRIBUTE);
                Expression exp = new AxisExpression(AxisInfo.ATTRIBUTE, test);
                setLocation(exp);
                return exp;
            }

        } else if (t.peekAhead() == Token.COLON_COLON) {
            // Handles an axis name followed by "::" when the current token is neither a name token
            // nor a wildcard; the same child and attribute limits apply.
            int axis = AxisInfo.getAxisNumber(t.currentName());
            if (axis != AxisInfo.CHILD && axis != AxisInfo.ATTRIBUTE) {
                grumble("Only the child and attribute axes are permitted");
            }
            if (axis == AxisInfo.ATTRIBUTE && !isFieldSubset) {
                grumble("The attribute axis cannot be used in a selector XPath");
            }
            // The principal node kind is element for the child axis and attribute for the
            // attribute axis; "axis::*" tests only that kind.
            short principalNodeType = AxisInfo.principalNodeType[axis];
            nextToken();
            readToken(Token.COLON_COLON);
            if (t.currentToken == Token.STAR) {
                nextToken();
                Expression exp = new AxisExpression(axis, NodeKindType.of(principalNodeType));
                setLocation(exp);
                return exp;
            } else {
                NodeTest test = parseNodeTest(principalNodeType);
                Expression exp = new AxisExpression(axis, test);
                setLocation(exp);
                return exp;
            }
        }
        grumble("Unexpected token " + t.currentToken);
        return null;
    }
    
    /// <summary>
    /// Get the optimized form of the expression that was parsed,
    /// </summary>
    /// <returns>the optimized expression</returns>
    public Expression getOptimizedExpression() => optimizedExpression;

}
