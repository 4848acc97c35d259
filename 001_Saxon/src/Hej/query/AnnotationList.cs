namespace Saxon.Hej.query
{
    using System.Collections;
    using System.Collections.Generic;
    using Saxon.Hej.om;

    /// <summary>The annotations of a declaration or function item, in the order written.</summary>
    public class AnnotationList : IEnumerable<Annotation>
    {
        public static readonly AnnotationList EMPTY = new AnnotationList(new List<Annotation>());

        private readonly List<Annotation> list;

        public AnnotationList(List<Annotation> list)
        {
            this.list = list;
        }

        /// <summary>A list holding one annotation.</summary>
        public static AnnotationList singleton(Annotation annotation, Configuration config) => new AnnotationList(new List<Annotation> { annotation });

        /// <summary>True if an annotation of this name is present.</summary>
        public bool includes(StructuredQName name) => list.Exists(a => a.getAnnotationQName().Equals(name));

        public IEnumerator<Annotation> GetEnumerator() => list.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
    }
}
