namespace Saxon.Hej.type
{
    using System;
    using Saxon.Hej.s9api;
    using Saxon.Hej.trans;

    /// <summary>An error found in a schema, or in the use of schema components.</summary>
    public class SchemaException : XPathException
    {
        public SchemaException(string message) : base(message) { }

        public SchemaException(Exception cause) : base(cause) { }

        public SchemaException(string message, Exception cause) : base(message, cause) { }

        public SchemaException(string message, Location locator) : base(message)
        {
            setLocator(locator);
        }

        public void setLocation(Location location)
        {
            setLocator(location);
        }
    }
}
