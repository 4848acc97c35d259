namespace Saxon.Hej.str
{
    /// <summary>A string constant made from .NET text whose characters are all below U+0100.</summary>
    public class Latin1 : Twine8
    {
        private Latin1(string value) : base(value)
        {
        }

        public static Latin1 of(string value)
        {
            return new Latin1(value);
        }
    }
}
