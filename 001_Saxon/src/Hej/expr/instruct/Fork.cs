namespace Saxon.Hej.expr.instruct
{
    /// <summary>
    /// xsl:fork: its prongs (the xsl:sequence or xsl:for-each-group children) are evaluated in order and
    /// their results concatenated. Only a streamed evaluation differs from a sequence constructor: there
    /// each prong reads the same input in one pass.
    /// </summary>
    public class Fork : Block
    {
        public Fork(Expression[] prongs) : base(prongs)
        {
        }

        public override string getExpressionName() => "fork";

        public override string getStreamerName() => "Fork";

        /// <summary>The number of prongs.</summary>
        public int getSize() => getOperanda().Length;

        public override Expression copy(RebindingMap rebindings)
        {
            Fork copy = new Fork(System.Array.ConvertAll(getOperanda(), o => o.getChildExpression().copy(rebindings)));
            ExpressionTool.copyLocationInfo(this, copy);
            return copy;
        }
    }
}
