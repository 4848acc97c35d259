/*
 * Builds expression trees directly for a small set of very short XPath expressions, so that they
 * can skip the full parser. parse tokenizes the input and collects the tokens. It reduces them to
 * a key string that records only each token's kind, and looks that key up in a static table of
 * builder delegates. The static constructor fills that table once, and parse only reads it
 * afterwards. A builder either returns a finished expression or returns null; parse also returns
 * null when the input is too long, the version is too low, no pattern matches, or name resolution
 * throws, and the caller then parses the expression the ordinary way.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Saxon.Ejava.lang;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Eej.ee.optim {
	public class QuickXPathParser : XPathParser.Accelerator {

		/// <summary>
		/// Placeholder tokens used only to build table keys. key looks only at the token class
		/// (name, number or string), so the text and value given here never affect matching.
		/// </summary>
		public static readonly Token NOMINAL_NAME = new Token.NameToken("N");
		public static readonly Token NOMINAL_NUMBER = new Token.NumericLiteral("0", Int64Value.ZERO, 10);
		public static readonly Token NOMINAL_STRING = new Token.StringLiteral("S");

		private delegate Expression ExpressionMaker(IList<Token> tokens, StaticContext env);

		/// <summary>
		/// Maps a token-kind key, as produced by key, to the builder for that shape of expression.
		/// </summary>
		private static readonly IDictionary<string, ExpressionMaker> patterns = new Dictionary<string, ExpressionMaker>();

		/// <summary>
		/// Registers one builder per supported token shape. Any builder may return null to reject a
		/// particular input of its shape, such as an unknown kind test name, a disabled function or
		/// an unsupported namespace policy.
		/// </summary>
		static QuickXPathParser() {
			MapUtils.Put(patterns, key(Token.LPAREN, Token.RPAREN), (tokens, env) => Literal.makeLiteral(EmptySequence.INSTANCE));
			MapUtils.Put(patterns, key(Token.LSQB, Token.RSQB), (tokens, env) => Literal.makeLiteral(SimpleArrayItem.EMPTY_ARRAY));
			MapUtils.Put(patterns, key(Token.DOT), (tokens, env) => new ContextItemExpression());
			// ".." becomes a parent-axis step that matches any node.
			MapUtils.Put(patterns, key(Token.DOT_DOT), (tokens, env) => new AxisExpression(AxisInfo.PARENT, AnyGNodeType.getInstance()));
			// A lone "*" becomes a child-axis step that matches elements of any name.
			MapUtils.Put(patterns, key(Token.STAR), (tokens, env) => new AxisExpression(AxisInfo.CHILD, new NodeTestStar(Type.ELEMENT)));
			MapUtils.Put(patterns, key(NOMINAL_STRING), (tokens, env) => Literal.makeLiteral(StringValue.makeStringValue(((Token.StringLiteral)tokens[0]).getValue())));
			// toNumericLiteral yields null for NaN, so a NaN literal falls back to the full
			// parser.
			MapUtils.Put(patterns, key(NOMINAL_NUMBER), (tokens, env) => toNumericLiteral(((Token.NumericLiteral)tokens[0]).getValue()));
			MapUtils.Put(patterns, key(Token.SLASH), (tokens, env) => new RootExpression());
			// name(): the five names listed below are kind tests on the child axis; any other name
			// is treated as a call to a zero-argument function.
			MapUtils.Put(patterns, key(NOMINAL_NAME, Token.LPAREN, Token.RPAREN), (tokens, env) => {
				String name = ((Token.NameToken)tokens[0]).getValue();
				NodeTest test = null;
				switch (name) {
					case "node":
						test = MultipleNodeKindTest.CHILD_NODE;
						break;
					case "element":
						test = NodeKindType.ELEMENT;
						break;
					case "text":
						test = NodeKindType.TEXT;
						break;
					case "comment":
						test = NodeKindType.COMMENT;
						break;
					case "processing-instruction":
						test = NodeKindType.PROCESSING_INSTRUCTION;
						break;
					default:
						String name2 = ((Token.NameToken)tokens[0]).getValue();
						IList<String> warnings = new List<String>();
						StructuredQName functionName2;
						// An unprefixed function name, in host language version 40 or later, first
						// looks for a zero-arity function in no namespace. Only if the library has
						// none is the name resolved against the default function namespace.
						// Prefixed names, and all names in earlier versions, go straight to the
						// default function namespace.
						if (NameChecker.isValidNCName(name2) && env.getPackageData().getHostLanguageVersion() >= 40) {
							StructuredQName localName = new StructuredQName("", NamespaceUri.NULL, name2);
							if (env.getFunctionLibrary().getFunctionItem(new SymbolicName.F(localName, 0), env) is not null) {
								functionName2 = localName;
							} else {
								functionName2 = verifyFunctionQName(name2, env);
							}
						} else {
							functionName2 = verifyFunctionQName(name2, env);
						}
						// A function disabled in the configuration is not bound here. Returning
						// null leaves the call to the full parser.
						if (env.getConfiguration().isDisabledFunction(functionName2)) {
							return null;
						}
						return env.getFunctionLibrary().bind(new
		SymbolicName.F(functionName2, 0), new Expression[0], null, env, warnings);
				}
				// Reached only from a kind-test case, for example "text()" becomes a child-axis
				// step with the text-node test.
				return new AxisExpression(AxisInfo.CHILD, test);
			});
			// "$name": the variable reference is whatever the static context binds for the
			// resolved QName.
			MapUtils.Put(patterns, key(Token.DOLLAR, NOMINAL_NAME), (tokens, env) => {
				StructuredQName name = verifyQName(((Token.NameToken)tokens[1]).getValue(), env);
				return env.bindVariable(name);
			});
			MapUtils.Put(patterns, key(Token.AT, NOMINAL_NAME), (tokens, env) => {
				StructuredQName name = verifyQName(((Token.NameToken)tokens[1]).getValue(), env);
				// verifyQName applies no default namespace, so an unprefixed attribute name such
				// as "@id" selects attributes in no namespace.
				return new AxisExpression(AxisInfo.ATTRIBUTE, NamedXNodeType.make(Type.ATTRIBUTE, name.getNamespaceUri(), name.getLocalPart(), env.getConfiguration()));
			});
			MapUtils.Put(patterns, key(Token.AT, Token.STAR), (tokens, env) => new AxisExpression(AxisInfo.ATTRIBUTE, NodeKindType.ATTRIBUTE));
			MapUtils.Put(patterns, key(NOMINAL_NAME), (tokens, env) => {
				// Shortcuts for element names are taken only under the default-namespace matching
				// policy; under any other policy the full parser decides how an unprefixed name
				// matches.
				if (env.getUnprefixedElementMatchingPolicy() != UnprefixedElementMatchingPolicy.DEFAULT_NAMESPACE) {
					return null;
				}
				StructuredQName qName = verifyElementQName(((Token.NameToken)tokens[0]).getValue(), env);
				AxisExpression step = new AxisExpression(AxisInfo.CHILD, NamedXNodeType.make(Type.ELEMENT, qName.getNamespaceUri(), qName.getLocalPart(), env.getConfiguration()));
				return step;
			});
			// "array{}" becomes the empty array literal. "map{}" and any other name followed by
			// braces return null and fall back.
			MapUtils.Put(patterns, key(NOMINAL_NAME, Token.LCURLY, Token.RCURLY), (tokens, env) => {
				String name = ((Token.NameToken)tokens[0]).getValue();
				if (name.Equals("map")) {
					return null;
				} else if (name.Equals("array")) {
					return Literal.makeLiteral(SimpleArrayItem.EMPTY_ARRAY);
				} else {
					return null;
				}
			});
			MapUtils.Put(patterns, key(Token.LSQB, Token.RSQB), (tokens, env) => Literal.makeLiteral(SimpleArrayItem.EMPTY_ARRAY));
			// "f(.)": a one-argument call whose argument is the context item. The argument gets
			// its own location because parse sets a location only on the returned root.
			MapUtils.Put(patterns, key(NOMINAL_NAME, Token.LPAREN, Token.DOT, Token.RPAREN), (tokens, env) => {
				StructuredQName functionName = verifyFunctionQName(((Token.NameToken)tokens[0]).getValue(), env);
				IList<String> warnings = new List<String>();
				Expression arg0 = new ContextItemExpression();
				arg0.setLocation(env.getContainingLocation());

				return env.getFunctionLibrary().bind(new SymbolicName.F(functionName, 1), new Expression[] { arg0 }, null, env, warnings);
			});
			// The function name is resolved before the policy check, so a bad prefix throws and is
			// caught in parse even under another policy.
			MapUtils.Put(patterns, key(NOMINAL_NAME, Token.LPAREN, NOMINAL_NAME, Token.RPAREN), (tokens, env) => {
				StructuredQName functionName = verifyFunctionQName(((Token.NameToken)tokens[0]).getValue(), env);
				if (env.getUnprefixedElementMatchingPolicy() != UnprefixedElementMatchingPolicy.DEFAULT_NAMESPACE) {
					return null;
				}
				// The single name argument is read as a child element step, so "count(item)"
				// counts child elements named item.
				StructuredQName arg = verifyElementQName(((Token.NameToken)tokens[2]).getValue(), env);
				IList<String> warnings = new List<String>();
				Expression arg0 = new AxisExpression(AxisInfo.CHILD, NamedXNodeType.make(Type.ELEMENT, arg.getNamespaceUri(), arg.getLocalPart(), env.getConfiguration()));
				arg0.setLocation(env.getContainingLocation());
				return env.getFunctionLibrary().bind(new SymbolicName.F(functionName, 1), new Expression[] { arg0 }, null, env, warnings);
			});
			// "f($v)": the variable is bound before the disabled-function check, which then may
			// still reject the call.
			MapUtils.Put(patterns, key(NOMINAL_NAME, Token.LPAREN, Token.DOLLAR, NOMINAL_NAME, Token.RPAREN), (tokens, env) => {
				StructuredQName variableName = verifyQName(((Token.NameToken)tokens[3]).getValue(), env);
				Expression arg0 = env.bindVariable(variableName);
				arg0.setLocation(env.getContainingLocation());
				StructuredQName functionName = verifyFunctionQName(((Token.NameToken)tokens[0]).getValue(), env);
				if (env.getConfiguration().isDisabledFunction(functionName)) {
					return null;
				}
				IList<String> warnings = new List<String>();
				return env.getFunctionLibrary().bind(new SymbolicName.F(functionName, 1), new Expression[] { arg0 }, null, env, warnings);
			});
			// "f(@a)": the argument is an attribute step on the context node; the attribute name
			// gets no default namespace.
			MapUtils.Put(patterns, key(NOMINAL_NAME, Token.LPAREN, Token.AT, NOMINAL_NAME, Token.RPAREN), (tokens, env) => {
				StructuredQName variableName = verifyQName(((Token.NameToken)tokens[3]).getValue(), env);
				AxisExpression arg0 = new AxisExpression(AxisInfo.ATTRIBUTE, NamedXNodeType.make(Type.ATTRIBUTE, variableName.getNamespaceUri(), variableName.getLocalPart(), env.getConfiguration()));
				arg0.setLocation(env.getContainingLocation());
				StructuredQName functionName = verifyFunctionQName(((Token.NameToken)tokens[0]).getValue(), env);
				IList<String> warnings = new List<String>();
				return env.getFunctionLibrary().bind(new SymbolicName.F(functionName, 1), new Expression[] { arg0 }, null, env, warnings);
			});
			// "f('s')": the string literal becomes the single argument.
			MapUtils.Put(patterns, key(NOMINAL_NAME, Token.LPAREN, NOMINAL_STRING, Token.RPAREN), (tokens, env) => {
				Expression arg0 = Literal.makeLiteral(StringValue.makeStringValue(((Token.StringLiteral)tokens[2]).getValue()));
				arg0.setLocation(env.getContainingLocation());
				StructuredQName functionName = verifyFunctionQName(((Token.NameToken)tokens[0]).getValue(), env);
				IList<String> warnings = new List<String>();
				if (env.getConfiguration().isDisabledFunction(functionName)) {
					return null;
				}
				return env.getFunctionLibrary().bind(new SymbolicName.F(functionName, 1), new Expression[] { arg0 }, null, env, warnings);
			});
			// "a/b": two child element steps joined by a path expression, with both names resolved
			// against the default element namespace.
			MapUtils.Put(patterns, key(NOMINAL_NAME, Token.SLASH, NOMINAL_NAME), (tokens, env) => {
				if (env.getUnprefixedElementMatchingPolicy() != UnprefixedElementMatchingPolicy.DEFAULT_NAMESPACE) {
					return null;
				}
				StructuredQName qName0 = verifyElementQName(((Token.NameToken)tokens[0]).getValue(), env);
				Expression step0 = new AxisExpression(AxisInfo.CHILD, NamedXNodeType.make(Type.ELEMENT, qName0.getNamespaceUri(), qName0.getLocalPart(), env.getConfiguration()));
				step0.setLocation(env.getContainingLocation());
				StructuredQName qName1 = verifyElementQName(((Token.NameToken)tokens[2]).getValue(), env);
				Expression step1 = new AxisExpression(AxisInfo.CHILD, NamedXNodeType.make(Type.ELEMENT, qName1.getNamespaceUri(), qName1.getLocalPart(), env.getConfiguration()));
				step1.setLocation(env.getContainingLocation());
				return new SlashExpression(step0, step1);
			});
			// "a|b": union of two child element steps.
			MapUtils.Put(patterns, key(NOMINAL_NAME, Token.VBAR, NOMINAL_NAME), (tokens, env) => {
				if (env.getUnprefixedElementMatchingPolicy() != UnprefixedElementMatchingPolicy.DEFAULT_NAMESPACE) {
					return null;
				}
				StructuredQName qName0 = verifyElementQName(((Token.NameToken)tokens[0]).getValue(), env);
				Expression step0 = new AxisExpression(AxisInfo.CHILD, NamedXNodeType.make(Type.ELEMENT, qName0.getNamespaceUri(), qName0.getLocalPart(), env.getConfiguration()));
				step0.setLocation(env.getContainingLocation());
				StructuredQName qName1 = verifyElementQName(((Token.NameToken)tokens[2]).getValue(), env);
				Expression step1 = new AxisExpression(AxisInfo.CHILD, NamedXNodeType.make(Type.ELEMENT, qName1.getNamespaceUri(), qName1.getLocalPart(), env.getConfiguration()));
				step1.setLocation(env.getContainingLocation());
				return new VennExpression(step0, OperatorSymbol.UNION, step1);
			});
			// "a/@b": the element name takes the default element namespace, the attribute name
			// does not.
			MapUtils.Put(patterns, key(NOMINAL_NAME, Token.SLASH, Token.AT, NOMINAL_NAME), (tokens, env) => {
				if (env.getUnprefixedElementMatchingPolicy() != UnprefixedElementMatchingPolicy.DEFAULT_NAMESPACE) {
					return null;
				}
				StructuredQName qName0 = verifyElementQName(((Token.NameToken)tokens[0]).getValue(), env);
				Expression step0 = new AxisExpression(AxisInfo.CHILD, NamedXNodeType.make(Type.ELEMENT, qName0.getNamespaceUri(), qName0.getLocalPart(), env.getConfiguration()));
				step0.setLocation(env.getContainingLocation());
				StructuredQName qName1 = verifyQName(((Token.NameToken)tokens[3]).getValue(), env);
				Expression step1 = new AxisExpression(AxisInfo.ATTRIBUTE, NamedXNodeType.make(Type.ATTRIBUTE, qName1.getNamespaceUri(), qName1.getLocalPart(), env.getConfiguration()));
				step1.setLocation(env.getContainingLocation());
				return new SlashExpression(step0, step1);
			});
			// "$v/@a": the bound variable is the start of the path, followed by an attribute step.
			MapUtils.Put(patterns, key(Token.DOLLAR, NOMINAL_NAME, Token.SLASH, Token.AT, NOMINAL_NAME), (tokens, env) => {
				StructuredQName qName0 = verifyQName(((Token.NameToken)tokens[1]).getValue(), env);
				Expression step0 = env.bindVariable(qName0);
				step0.setLocation(env.getContainingLocation());
				StructuredQName qName1 = verifyQName(((Token.NameToken)tokens[4]).getValue(), env);
				Expression step1 = new AxisExpression(AxisInfo.ATTRIBUTE, NamedXNodeType.make(Type.ATTRIBUTE, qName1.getNamespaceUri(), qName1.getLocalPart(), env.getConfiguration()));
				step1.setLocation(env.getContainingLocation());
				return new SlashExpression(step0, step1);
			});
			// "$v[n]": the literal 1 becomes a first-item expression. Any other number becomes a
			// filter whose predicate is the numeric literal, so $v[3] filters $v by position 3.
			MapUtils.Put(patterns, key(Token.DOLLAR, NOMINAL_NAME, Token.LSQB, NOMINAL_NUMBER, Token.RSQB), (tokens, env) => {
				StructuredQName qName0 = verifyQName(((Token.NameToken)tokens[1]).getValue(), env);
				Expression arg = env.bindVariable(qName0);
				arg.setLocation(env.getContainingLocation());
				NumericValue position = ((Token.NumericLiteral)tokens[3]).getValue();
				if (position.isWholeNumber() && position.Equals(Int64Value.PLUS_ONE)) {
					return FirstItemExpression.makeFirstItemExpression(arg);
				}
				Expression position0 = toNumericLiteral(position);
				position0.setLocation(env.getContainingLocation());
				return new FilterExpression(arg, position0);
			});
			// "$v?key": a lookup with a string key. A key token that is not an NCName, such as a
			// prefixed name, returns null and falls back.
			MapUtils.Put(patterns, key(Token.DOLLAR, NOMINAL_NAME, Token.QMARK, NOMINAL_NAME), (tokens, env) => {
				StructuredQName qName = verifyQName(((Token.NameToken)tokens[1]).getValue(), env);
				Expression var = env.bindVariable(qName);
				var.setLocation(env.getContainingLocation());
				if (!NameChecker.isValidNCName(((Token.NameToken)tokens[3]).getValue())) {
					return null;
				}
				return new LookupExpression(var, new StringLiteral(((Token.NameToken)tokens[3]).getValue()));
			});
			// Comparisons below are built as GeneralComparison20, so backwards-compatible mode is
			// left to the full parser.
			MapUtils.Put(patterns, key(Token.DOLLAR, NOMINAL_NAME, Token.EQUALS, NOMINAL_STRING), (tokens, env) => {
				if (env.isInBackwardsCompatibleMode()) {
					return null;
				}
				StructuredQName qName = verifyQName(((Token.NameToken)tokens[1]).getValue(), env);
				Expression var = env.bindVariable(qName);
				var.setLocation(env.getContainingLocation());
				Expression value0 = new StringLiteral(((Token.StringLiteral)tokens[3]).getValue());
				value0.setLocation(env.getContainingLocation());
				return new GeneralComparison20(var, OperatorSymbol.EQUALS, value0);
			});
			MapUtils.Put(patterns, key(Token.DOLLAR, NOMINAL_NAME, Token.NE, NOMINAL_STRING), (tokens, env) => {
				if (env.isInBackwardsCompatibleMode()) {
					return null;
				}
				StructuredQName qName = verifyQName(((Token.NameToken)tokens[1]).getValue(), env);
				Expression var = env.bindVariable(qName);
				var.setLocation(env.getContainingLocation());
				Expression value0 = new StringLiteral(((Token.StringLiteral)tokens[3]).getValue());
				value0.setLocation(env.getContainingLocation());
				return new GeneralComparison20(var, OperatorSymbol.NE, value0);
			});
			MapUtils.Put(patterns, key(Token.DOLLAR, NOMINAL_NAME, Token.EQUALS, NOMINAL_NUMBER), (tokens, env) => {
				if (env.isInBackwardsCompatibleMode()) {
					return null;
				}
				StructuredQName qName = verifyQName(((Token.NameToken)tokens[1]).getValue(), env);
				Expression var = env.bindVariable(qName);
				var.setLocation(env.getContainingLocation());
				Expression value0 = toNumericLiteral(((Token.NumericLiteral)tokens[3]).getValue());
				value0.setLocation(env.getContainingLocation());
				return new GeneralComparison20(var, OperatorSymbol.EQUALS, value0);
			});
			MapUtils.Put(patterns, key(Token.DOLLAR, NOMINAL_NAME, Token.NE, NOMINAL_NUMBER), (tokens, env) => {
				if (env.isInBackwardsCompatibleMode()) {
					return null;
				}
				StructuredQName qName = verifyQName(((Token.NameToken)tokens[1]).getValue(), env);
				Expression var = env.bindVariable(qName);
				var.setLocation(env.getContainingLocation());
				Expression value0 = toNumericLiteral(((Token.NumericLiteral)tokens[3]).getValue());
				value0.setLocation(env.getContainingLocation());
				return new GeneralComparison20(var, OperatorSymbol.NE, value0);
			});
			// "$v + n": arithmetic addition of a bound variable and a numeric literal, skipped in
			// backwards-compatible mode like the comparisons above.
			MapUtils.Put(patterns, key(Token.DOLLAR, NOMINAL_NAME, Token.PLUS, NOMINAL_NUMBER), (tokens, env) => {
				if (env.isInBackwardsCompatibleMode()) {
					return null;
				}
				StructuredQName qName = verifyQName(((Token.NameToken)tokens[1]).getValue(), env);
				Expression var = env.bindVariable(qName);
				var.setLocation(env.getContainingLocation());
				Expression value0 = toNumericLiteral(((Token.NumericLiteral)tokens[3]).getValue());
				value0.setLocation(env.getContainingLocation());
				return new ArithmeticExpression(var, OperatorSymbol.PLUS, value0);
			});
			// "axis::name": only forward axes other than attribute and namespace are accepted, and
			// the name is always tested as an element. descendant::x is built here, while
			// ancestor::x or attribute::x return null.
			MapUtils.Put(patterns, key(NOMINAL_NAME, Token.COLON_COLON, NOMINAL_NAME), (tokens, env) => {
				int axis = AxisInfo.getAxisNumber(((Token.NameToken)tokens[0]).getValue());
				if (!AxisInfo.isForwards[axis] || (axis == AxisInfo.ATTRIBUTE || axis == AxisInfo.NAMESPACE)) {
					return null;
				}
				if (env.getUnprefixedElementMatchingPolicy() != UnprefixedElementMatchingPolicy.DEFAULT_NAMESPACE) {
					return null;
				}
				StructuredQName qName = verifyElementQName(((Token.NameToken)tokens[2]).getValue(), env);
				return new AxisExpression(axis, NamedXNodeType.make(Type.ELEMENT, qName.getNamespaceUri(), qName.getLocalPart(), env.getConfiguration()));
			});
		}

		public QuickXPathParser() { }

		/// <summary>
		/// Returns a finished expression with its location set, or null whenever this fast path
		/// cannot or should not handle the input.
		/// </summary>
		public 	virtual Expression parse(Tokenizer t, StaticContext env, string expression, int start, Predicate<Tokenizer> finished) {
			// Input longer than 30 characters from start is rejected at once, unless the caller's
			// finish predicate already holds for the tokenizer.
			if (expression.Length - start > 30 && !finished(t)) {
				return null;
			}
			// Only XPath 3.1 and later are handled; older versions always use the full parser.
			if (env.getXPathVersion() < 31) {
				return null;
			}
			try {
				// The finish condition is installed before tokenizing, so the token stream ends
				// where the caller's predicate says the expression ends.
				t.setFinishCondition(finished);
				t.tokenize(expression, start, -1);
				IList<Token> tokens = new List<Token>();
				while (t.currentToken != Token.EOF) {
					// At most seven tokens are collected, and an eighth returns null. The longest
					// key in the table has five tokens, so longer lists could never match anyway.
					if (tokens.Count > 6) {
						return null;
					}
					tokens.Add(t.currentToken);
					t.next();
				}
				String patternKey = key(tokens);
				// An absent key means the expression has an unsupported shape.
				ExpressionMaker maker = MapUtils.Get(patterns, patternKey);
				if (maker == null) {
					return null;
				}
				Expression exp = maker(tokens, env);
				if (exp != null) {
					// Only the root expression gets a location here; builders set locations on the
					// sub-expressions they create themselves.
					exp.setLocation(env.getContainingLocation());
				}
				return exp;
			} catch (XPathException) {
				// can happen if names require namespace resolution
				return null;
			}
		}


		/// <summary>
		/// NaN yields null rather than a literal; every other numeric value becomes a literal of
		/// that value.
		/// </summary>
		private static Saxon.Hej.expr.Expression toNumericLiteral(NumericValue value) {
			if (value.isNaN()) {
				return null;
			}
			return Literal.makeLiteral(value);
		}

		/// <summary>
		/// Each name, number or string token adds its kind letter, and every other token adds its
		/// ToString text. A section-sign separator follows each entry, so "$x" gives the dollar
		/// token's text followed by "§N§".
		/// </summary>
		private static string key(IList<Token> tokens) {
			StringBuilder sb = new StringBuilder(16);
			foreach (Token t in tokens) {
				if (t is Token.NameToken) {
					sb.append("N");
				} else if (t is Token.NumericLiteral) {
					sb.append("0");
				} else if (t is Token.StringLiteral) {
					sb.append("S");
				} else {
					sb.append(t.ToString());
				}
				sb.append("§");
			}
			return sb.ToString();
		}

		/// <summary>
		/// Key for the static table, built from token arguments. It must encode tokens exactly like
		/// the list overload, or lookups in parse will miss.
		/// </summary>
		private static string key(params Token[] tokens) {
			StringBuilder sb = new StringBuilder(16);
			foreach (Token t in tokens) {
				if (t is Token.NameToken) {
					sb.append("N");
				} else if (t is Token.NumericLiteral) {
					sb.append("0");
				} else if (t is Token.StringLiteral) {
					sb.append("S");
				} else {
					sb.append(t.ToString());
				}
				sb.append("§");
			}
			return sb.ToString();

		}

		/// <summary>
		/// Prefixes resolve through the static context's namespace resolver, and unprefixed names
		/// go to no namespace. A failure throws XPathException, which parse turns into null.
		/// </summary>
		private static StructuredQName verifyQName(string name, StaticContext env) {
			QNameParser qp = new QNameParser(env.getNamespaceResolver());
			return qp.parse(name, NamespaceUri.NULL);
		}

		/// <summary>
		/// An unprefixed element name takes the default element namespace of the static context.
		/// </summary>
		private static StructuredQName verifyElementQName(string name, StaticContext env) {
			QNameParser qp = new QNameParser(env.getNamespaceResolver());
			return qp.parse(name, env.getDefaultElementNamespace());
		}

		/// <summary>
		/// An unprefixed function name takes the default function namespace of the static context.
		/// </summary>
		private static StructuredQName verifyFunctionQName(string name, StaticContext env) {
			QNameParser qp = new QNameParser(env.getNamespaceResolver());
			return qp.parse(name, env.getDefaultFunctionNamespace());
		}

	}

}
