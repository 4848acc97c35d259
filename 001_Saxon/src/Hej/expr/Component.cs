namespace Saxon.Hej.expr
{
    using System.Collections.Generic;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.trans;

    /// <summary>
    /// A component of a package (a template, function, variable, attribute set, mode, ...): the
    /// actor that implements it, its visibility, the packages it belongs to, and the bindings of
    /// the references it makes to other components.
    /// </summary>
    public class Component
    {
        private Actor actor;
        private Visibility visibility;
        private VisibilityProvenance provenance;
        private PackageData containingPackage;
        private PackageData declaringPackage;
        private Component baseComponent;
        private List<ComponentBinding> bindings = new List<ComponentBinding>();

        /// <summary>A component that is a mode; its actor is a Mode.</summary>
        public class M : Component
        {
            public new Mode getActor() => (Mode)base.getActor();
        }

        /// <summary>Make the component for an actor (a Mode gets a Component.M) and make it the actor's declaring component if it has none.</summary>
        public static Component makeComponent(Actor actor, Visibility visibility, VisibilityProvenance provenance,
            PackageData containingPackage, PackageData declaringPackage)
        {
            Component c = actor is Mode ? new M() : new Component();
            c.actor = actor;
            c.visibility = visibility;
            c.provenance = provenance;
            c.containingPackage = containingPackage;
            c.declaringPackage = declaringPackage;
            if (actor.getDeclaringComponent() == null)
            {
                actor.setDeclaringComponent(c);
            }
            return c;
        }

        public Actor getActor() => actor;

        public Visibility getVisibility() => visibility;

        public VisibilityProvenance getVisibilityProvenance() => provenance;

        public void setVisibility(Visibility visibility, VisibilityProvenance provenance)
        {
            this.visibility = visibility;
            this.provenance = provenance;
        }

        public PackageData getContainingPackage() => containingPackage;

        public PackageData getDeclaringPackage() => declaringPackage;

        /// <summary>The component this one was derived from when its package was used by another, or null.</summary>
        public Component getBaseComponent() => baseComponent;

        public void setBaseComponent(Component original)
        {
            baseComponent = original;
        }

        /// <summary>The bindings of references from this component, indexed by binding slot.</summary>
        public List<ComponentBinding> getComponentBindings() => bindings;

        public void setComponentBindings(List<ComponentBinding> bindings)
        {
            this.bindings = bindings;
        }

        /// <summary>
        /// Write the component in exported form: a co element with its number (given in the map on first export) and
        /// visibility, holding its actor.
        /// </summary>
        public void export(trace.ExpressionPresenter presenter, IDictionary<Component, int> componentIdMap, IDictionary<style.StylesheetPackage, int> packageIdMap)
        {
            if (!componentIdMap.TryGetValue(this, out int id))
            {
                componentIdMap[this] = id = componentIdMap.Count;
            }
            presenter.startElement("co");
            presenter.emitAttribute("id", id.ToString());
            presenter.emitAttribute("vis", visibility.ToString().ToLowerInvariant());
            actor.export(presenter);
            presenter.endElement();
        }

        public override string ToString() => actor.getSymbolicName().ToString();
    }
}
