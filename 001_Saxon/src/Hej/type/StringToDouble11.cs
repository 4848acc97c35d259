namespace Saxon.Hej.type
{
    /// <summary>Converts strings to xs:double under the XSD 1.1 rules, which also allow "+INF".</summary>
    public class StringToDouble11 : StringToDouble
    {
        private static readonly StringToDouble11 instance = new StringToDouble11();

        protected StringToDouble11() { }

        public new static StringToDouble11 getInstance() => instance;

        protected override double signedPositiveInfinity() => double.PositiveInfinity;
    }
}
