namespace Saxon.Hej.lib
{
    using System;
    using Saxon.Ejavax.xml.transform;

    /// <summary>A resource resolver whose work is done by a function.</summary>
    public class ResourceResolverDelegate : JJ_ResourceResolver
    {
        private readonly Func<JJ_ResourceRequest, Source> function;

        public ResourceResolverDelegate(Func<JJ_ResourceRequest, Source> function)
        {
            this.function = function;
        }

        public Source resolve(JJ_ResourceRequest request) => function(request);
    }
}
