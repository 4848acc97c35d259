using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.type;
using Saxon.Eej.ee.stream.om;

namespace Saxon.Eej.ee.stream.watch
{
    /// <summary>
    /// Watcher to detect nominated apply-templates select patterns. <p>These watches can monitor
    /// patterns that cannot always be matched within the pipeline, for example patterns that match
    /// element subtrees such as
    /// <code>author[@role = 'editor']/font[@size gt "+2"]//label/</code></p>
    /// </summary>

    public abstract class PatternWatch : AbstractWatch
    {

        private Pattern selection;
        /*@Nullable*/
        private FleetingParentNode anchor;

        public PatternWatch()
        {
        }

        //@Override
        public override bool matchesNode(FleetingNode node, Saxon.Hej.expr.XPathContext context)
        {
            return getSelection().matchesBeneathAnchor(node, getAnchorNode(), context);
        }

        //@Override
        public override bool matchesNodesOfKind(UType kind)
        {
            // Lets the manager skip this watch for node kinds the pattern can never match.
            return getSelection().getUType().overlaps(kind);
        }

        /// <summary>
        /// Define the selection pattern
        /// </summary>
        /// <param name="selection">the selection pattern</param>

        public virtual void setSelection(Pattern selection)
        {
            this.selection = selection;
        }

        public Pattern getSelection()
        {
            return selection;
        }

        //@Override
        public override void setAnchorNode(FleetingParentNode anchor)
        {
            this.anchor = anchor;
        }

        //@Override
        public override FleetingParentNode getAnchorNode()
        {
            return anchor;
        }

        // do nothing by default
        //@Override
        public override void open(Terminator terminator)
        {
        }

        // do nothing by default
        //@Override
        public override void processItem(Item item)
        {
        }

        // do nothing by default
        //@Override
        public override void close()
        {
        }
    }
}
