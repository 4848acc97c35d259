namespace Saxon.Api
{
    using System;

    /// <summary>The exception thrown by the API when a request fails; the engine's exception, if any, is the inner exception.</summary>
    [Serializable]
    public class SaxonApiException : Exception
    {
        public SaxonApiException(string message) : base(message) { }

        public SaxonApiException(Exception cause) : base(cause.Message, cause) { }
    }
}
