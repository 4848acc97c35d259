namespace Saxon.Hej.resource
{
    /// <summary>A Content-Type header value, split into what resource readers need: whether it names an XML media type, and its charset.</summary>
    public class ParsedContentType
    {
        /// <summary>The media type, in lower case, without parameters.</summary>
        public readonly string mediaType;
        /// <summary>True for text/xml, application/xml, application/xml-external-parsed-entity and any type ending in "+xml".</summary>
        public readonly bool isXmlMediaType;
        /// <summary>The value of the charset parameter, unquoted; null if there is none.</summary>
        public readonly string encoding;

        public ParsedContentType(string contentType)
        {
            string[] parts = contentType.Split(';');
            mediaType = parts[0].Trim().ToLowerInvariant();
            isXmlMediaType = mediaType == "text/xml" || mediaType == "application/xml" ||
                             mediaType == "application/xml-external-parsed-entity" || mediaType.EndsWith("+xml");
            for (int i = 1; i < parts.Length; i++)
            {
                int eq = parts[i].IndexOf('=');
                if (eq > 0 && parts[i].Substring(0, eq).Trim().ToLowerInvariant() == "charset")
                {
                    encoding = parts[i].Substring(eq + 1).Trim().Trim('"', '\'');
                }
            }
        }
    }
}
