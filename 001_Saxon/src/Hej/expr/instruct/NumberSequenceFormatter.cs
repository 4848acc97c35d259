namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using System.Text;
    using Saxon.Hej.expr.number;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// The formatting part of xsl:number: formats a sequence of non-negative integers by a format
    /// string made of alphanumeric format tokens separated by punctuation, with optional grouping,
    /// letter-value and ordinal; the result is a string.
    /// </summary>
    public class NumberSequenceFormatter : Expression
    {
        private readonly Operand valueOp;
        private readonly Operand formatOp;
        private readonly Operand groupSizeOp;
        private readonly Operand groupSeparatorOp;
        private readonly Operand letterValueOp;
        private readonly Operand ordinalOp;
        private readonly Operand langOp;

        public NumberSequenceFormatter(Expression value, Expression format, Expression groupSize, Expression groupSeparator,
            Expression letterValue, Expression ordinal, Expression lang)
        {
            valueOp = new Operand(this, value, OperandRole.ATOMIC_SEQUENCE);
            formatOp = format == null ? null : new Operand(this, format, OperandRole.SINGLE_ATOMIC);
            groupSizeOp = groupSize == null ? null : new Operand(this, groupSize, OperandRole.SINGLE_ATOMIC);
            groupSeparatorOp = groupSeparator == null ? null : new Operand(this, groupSeparator, OperandRole.SINGLE_ATOMIC);
            letterValueOp = letterValue == null ? null : new Operand(this, letterValue, OperandRole.SINGLE_ATOMIC);
            ordinalOp = ordinal == null ? null : new Operand(this, ordinal, OperandRole.SINGLE_ATOMIC);
            langOp = lang == null ? null : new Operand(this, lang, OperandRole.SINGLE_ATOMIC);
        }

        public override string getExpressionName() => "numSeqFormat";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] {}, ("value", valueOp.getChildExpression()), ("format", formatOp?.getChildExpression()), ("groupSize", groupSizeOp?.getChildExpression()), ("groupSeparator", groupSeparatorOp?.getChildExpression()), ("letterValue", letterValueOp?.getChildExpression()), ("ordinal", ordinalOp?.getChildExpression()), ("lang", langOp?.getChildExpression()));

        public override IEnumerable<Operand> operands() =>
            operandSparseList(valueOp, formatOp, groupSizeOp, groupSeparatorOp, letterValueOp, ordinalOp, langOp);

        public override ItemType getItemType() => BuiltInAtomicType.STRING;

        protected internal override int computeCardinality() => StaticProperty.EXACTLY_ONE;

        /// <summary>
        /// The result is always a single string, so evaluation goes through evaluateItem.
        /// </summary>
        public override int getImplementationMethod() => EVALUATE_METHOD;

        private static string eval(Operand op, XPathContext context, string defaultValue) =>
            op == null ? defaultValue : op.getChildExpression().evaluateAsString(context).ToString();

        public override Item evaluateItem(XPathContext context)
        {
            // The default format is "1". The grouping size defaults to 0, and the letter value to
            // empty.
            string format = eval(formatOp, context, "1");
            int groupSize = 0;
            string groupSeparator = eval(groupSeparatorOp, context, null);
            // The grouping size is parsed only when it is given; a non-integer fails with
            // XTDE0030.
            if (groupSizeOp != null && !int.TryParse(eval(groupSizeOp, context, "0"), out groupSize))
            {
                throw new XPathException("The grouping-size of xsl:number must be an integer", "XTDE0030", getLocation());
            }
            string letterValue = eval(letterValueOp, context, "");
            string ordinal = eval(ordinalOp, context, null);
            List<string> tokens = new List<string>(), separators = new List<string>();
            int i = 0;
            // The format splits into a leading punctuation prefix, then alternating alphanumeric
            // tokens and punctuation separators. For example, "(1.a)" gives prefix "(", tokens
            // ["1", "a"] and separators [".", ")"].
            string prefix = run(format, ref i, false);
            while (i < format.Length)
            {
                tokens.Add(run(format, ref i, true));
                separators.Add(run(format, ref i, false));
            }
            string suffix = "";
            // With no token at all, the whole format has already become the prefix, and "1" is
            // used as the token. Otherwise the last separator becomes the suffix, so "(1.a)" ends
            // with ")" and keeps ["."] between values.
            if (tokens.Count == 0)
            {
                tokens.Add("1");
            }
            else
            {
                suffix = separators[separators.Count - 1];
                separators.RemoveAt(separators.Count - 1);
            }
            Numberer numberer = Saxon.Hej.functions.FormatInteger.makeNumberer(context.getConfiguration(), eval(langOp, context, null));
            StringBuilder sb = new StringBuilder();
            SequenceIterator values = valueOp.getChildExpression().iterate(context);
            int n = 0;
            for (Item item; (item = values.next()) != null; n++)
            {
                if (n > 0)
                {
                    // The separator before the n-th value is separator n-1, or the last separator
                    // once the list runs out. When there is only one token, there are no
                    // separators and "." is used.
                    sb.Append(n - 1 < separators.Count ? separators[n - 1] : separators.Count > 0 ? separators[separators.Count - 1] : ".");
                }
                // Values beyond the list of tokens reuse the last token. For example, format "1.a"
                // with [2, 3, 4] gives "2.c.d".
                string token = n < tokens.Count ? tokens[n] : tokens[tokens.Count - 1];
                // A value that is not numeric is converted from its string value to a double, and
                // an unparsable string gives NaN.
                NumericValue num = item as NumericValue ?? toDouble(item.getUnicodeStringValue());
                // NaN and infinities are written as their string value and bypass the token.
                if (num.isNaN() || num is DoubleValue d && double.IsInfinity(d.getDoubleValue()))
                {
                    sb.Append(num.getStringValue());
                    continue;
                }
                // The value is rounded to the nearest integer before the sign check, so -0.4
                // rounds to 0 and is accepted.
                long v = num.round(0).longValue();
                if (v < 0)
                {
                    throw new XPathException("The numbers to be formatted by xsl:number must not be negative", "XTDE0980", getLocation());
                }
                sb.Append(numberer.format(v, StringView.of(token), groupSize, groupSeparator, letterValue, ordinal));
            }
            // An empty sequence gives an empty string, without the prefix or suffix.
            return n == 0 ? StringValue.EMPTY_STRING : new StringValue(prefix + sb + suffix);
        }

        private static DoubleValue toDouble(UnicodeString s)
        {
            try
            {
                return new DoubleValue(StringToDouble.getInstance().stringToNumber(s));
            }
            catch (System.Exception)
            {
                return DoubleValue.NaN;
            }
        }

        /// <summary>The run of alphanumeric (or, if not alphanumeric, punctuation) characters starting at i.</summary>
        private static string run(string s, ref int i, bool alphanumeric)
        {
            int start = i;
            // char.IsLetterOrDigit(s, i) classifies a surrogate pair as one character. Stepping
            // over both halves keeps a pair from being split between a token and a separator.
            while (i < s.Length && char.IsLetterOrDigit(s, i) == alphanumeric)
            {
                i += char.IsSurrogatePair(s, i) ? 2 : 1;
            }
            return s.Substring(start, i - start);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            NumberSequenceFormatter f = new NumberSequenceFormatter(valueOp.getChildExpression().copy(rebindings),
                formatOp?.getChildExpression().copy(rebindings), groupSizeOp?.getChildExpression().copy(rebindings),
                groupSeparatorOp?.getChildExpression().copy(rebindings), letterValueOp?.getChildExpression().copy(rebindings),
                ordinalOp?.getChildExpression().copy(rebindings), langOp?.getChildExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, f);
            return f;
        }
    }
}
