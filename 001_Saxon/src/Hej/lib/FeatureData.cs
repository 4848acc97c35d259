namespace Saxon.Hej.lib
{
    using System;

    /// <summary>
    /// What is known of one configuration feature: its numeric code, its URI (the property name),
    /// the type of value it takes, and its value when not set.
    /// </summary>
    public sealed class FeatureData
    {
        public readonly int code;
        public readonly string uri;
        public readonly Type type;
        public readonly object defaultValue;

        public FeatureData(int code, string uri, Type type, object defaultValue)
        {
            this.code = code;
            this.uri = uri;
            this.type = type;
            this.defaultValue = defaultValue;
        }
    }
}
