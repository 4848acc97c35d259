namespace Saxon.Hej.trans
{
    using System.Collections.Generic;
    using System.Linq;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern;
    using Saxon.Hej.trans.rules;

    /// <summary>
    /// The modes of a stylesheet package, and the registering of template rules with them: a
    /// template whose pattern is a union, with no explicit priority, gives one rule per branch,
    /// each with that branch's default priority.
    /// </summary>
    public class RuleManager
    {
        private readonly style.StylesheetPackage package;
        private readonly CompilerInfo compilerInfo;
        private readonly Component.M unnamedMode;
        private readonly Dictionary<StructuredQName, Component.M> modes = new Dictionary<StructuredQName, Component.M>();
        private readonly List<(Pattern, TemplateRule, int, int, double?)> omniRules = new List<(Pattern, TemplateRule, int, int, double?)>();
        private int sequence;

        public RuleManager(style.StylesheetPackage package, CompilerInfo compilerInfo)
        {
            this.package = package;
            this.compilerInfo = compilerInfo;
            unnamedMode = makeMode(Mode.UNNAMED_MODE_NAME);
        }

        private Component.M makeMode(StructuredQName name)
        {
            SimpleMode mode = package.getConfiguration().makeMode(name, compilerInfo);
            mode.setPackageData(package);
            Component.M c = (Component.M)mode.makeDeclaringComponent(Visibility.PRIVATE, package);
            package.addComponent(c);
            return c;
        }

        public SimpleMode getUnnamedMode() => (SimpleMode)unnamedMode.getActor();

        /// <summary>The mode with the given name (the unnamed mode for UNNAMED_MODE_NAME), made if asked and absent; else null.</summary>
        public Component.M obtainMode(StructuredQName name, bool createIfAbsent)
        {
            if (name == null || name.Equals(Mode.UNNAMED_MODE_NAME))
            {
                return unnamedMode;
            }
            if (!modes.TryGetValue(name, out Component.M m) && createIfAbsent)
            {
                modes[name] = m = makeMode(name);
            }
            return m;
        }

        public ICollection<Mode> getAllNamedModes() => modes.Values.Select(m => m.getActor()).ToList();

        /// <summary>Add the rule(s) for a template rule to a mode; a null priority means the pattern's default priority.</summary>
        public void registerRule(Pattern pattern, TemplateRule template, SimpleMode mode, int precedence, int minImportPrecedence, double? priority)
        {
            int seq = sequence++;
            if (priority == null && pattern is UnionPattern)
            {
                int part = 0;
                foreach (Pattern branch in flatten(pattern))
                {
                    mode.addRule(branch, template, precedence, minImportPrecedence, branch.getDefaultPriority(), seq, ++part);
                }
            }
            else
            {
                mode.addRule(pattern, template, precedence, minImportPrecedence, priority ?? pattern.getDefaultPriority(), seq, 0);
            }
        }

        /// <summary>Register a template rule with mode="#all": it is added to every mode when the modes are completed.</summary>
        public void registerRuleForAllModes(Pattern pattern, TemplateRule template, int precedence, int minImportPrecedence, double? priority)
        {
            template.setMode(getUnnamedMode());
            omniRules.Add((pattern, template, precedence, minImportPrecedence, priority));
        }

        private static IEnumerable<Pattern> flatten(Pattern p) => p is UnionPattern u ? flatten(u.getLHS()).Concat(flatten(u.getRHS())) : new[] { p };

        /// <summary>Once all rules are registered: add the mode="#all" rules to every mode, and rank the rules, allocate pattern slots and index the rule chains in each.</summary>
        public void completeModes()
        {
            List<Component.M> all = new List<Component.M>(modes.Values) { unnamedMode };
            foreach (Component.M m in all)
            {
                SimpleMode mode = (SimpleMode)m.getActor();
                foreach ((Pattern p, TemplateRule t, int prec, int min, double? prio) in omniRules)
                {
                    registerRule(p, t, mode, prec, min, prio);
                }
                mode.allocateAllPatternSlots();
                mode.computeRankings(1);
                mode.optimizeRules();
            }
        }
    }
}
