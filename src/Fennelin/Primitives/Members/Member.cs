/*
 * Abstract base for generated code elements. Write always runs the same pipeline: the
 * documentation, the PreWrite hook, the subclass's WriteCore and then the PostWrite hook. Static
 * helpers write whole collections of members. WriteMembers drops the empty sentinel and orders
 * members by kind: constants, fields, accessors, methods, groups, then the rest.
 * WriteConditionalMembers groups members by Condition and wraps each group in #if, #else and
 * #endif directives.
 */
using System.Collections.Generic;
using System.Linq;

namespace Fennelin.Primitives.Members
{
    public abstract class Member : IWritable
    {
        private readonly string name_;
        private Doc doc_;

        /// <summary>
        /// Shared sentinel that writes nothing; WriteMembers leaves it out.
        /// </summary>
        public static readonly Member Empty = new EmptyMember();

        private sealed class EmptyMember : Member
        {
            public EmptyMember()
                : base("<empty>")
            {
            }

            public override Extensions UsedExtensions { get { return Extensions.None; } }

            protected override void WriteCore(ICodeWriter writer)
            {
            }
        }

        public abstract Extensions UsedExtensions { get; }
        protected abstract void WriteCore(ICodeWriter writer);

        public string Name { get { return name_; } }
        /// <summary>
        /// OnDocChanged runs only when the new value is not object.Equals to the current one, so
        /// assigning the same doc again triggers nothing.
        /// </summary>
        public Doc Doc { get { return doc_; } set { if (!object.Equals(doc_, value)) { doc_ = value; OnDocChanged(); } } }

        public CompilationSymbol Condition { get; set; }
        public bool SpaceOutput { get; set; }

        /// <summary>
        /// WriteDoc writes Doc only when this is true and Doc is set.
        /// </summary>
        public virtual bool InlineDoc { get { return true; } }

        protected Member(string name)
        {
            Ensure.NotNullOrEmpty(name);
            name_ = name;
        }

        /// <summary>
        /// Changes this member in place and returns it for chaining.
        /// </summary>
        public Member SetCondition(CompilationSymbol condition)
        {
            Condition = condition;
            return this;
        }

        public void Write(ICodeWriter writer)
        {
            Ensure.NotNull(writer);

            WriteDoc(writer);
            PreWrite(writer);
            WriteCore(writer);
            PostWrite(writer);
        }

        protected virtual void WriteDoc(ICodeWriter writer)
        {
            if (InlineDoc && Doc != null)
            {
                Doc.Write(writer);
            }
        }

        protected virtual void PreWrite(ICodeWriter writer)
        {
        }

        protected virtual void PostWrite(ICodeWriter writer)
        {
        }

        protected virtual void OnDocChanged()
        {
        }

        public static void WriteMembers<T>(ICodeWriter writer, IEnumerable<T> members, System.Action<int, bool> separate) where T : Member
        {
            Ensure.NotNull(writer, members);

            // Kind keys: -1 for the empty sentinel (filtered out), then 0 for constants through 5
            // for any other member; groups are ordered by key.
            var groups = members
                .GroupBy(m => m is EmptyMember ? -1 :
                              m is ConstantMember ? 0 :
                              m is FieldMember ? 1 :
                              m is AccessorMember ? 2 :
                              m is MethodMember ? 3 :
                              m is MemberGroup ? 4 : 5)
                .Where(g => g.Key >= 0)
                .OrderBy(g => g.Key)
                .ToArray();

            var allMembers = groups.SelectMany(g => g);
            var conditions = allMembers.Select(m => m.Condition).ToArray();
            var firstCondition = conditions.FirstOrDefault();
            // When every member shares one condition that is not None, they are written as a
            // single conditional block. For example, two fields and a method all under X produce
            // one #if X ... #endif instead of one block per kind.
            if (!firstCondition.Equals(CompilationSymbol.None) && conditions.All(c => c.Equals(firstCondition)))
            {
                // All members have the same condition; write them together, without multiple occurrences of the condition
                WriteConditionalMembers(writer, allMembers, separate, null);
                return;
            }

            // Write the members in a nested fashion grouping members by category, e.g. all constants, fields, accessors...
            Util.Iterate(groups,
                (groupIndex, lastGroup) => writer.WriteLine(),
                (groupIndex, group) => WriteConditionalMembers(writer, group, separate, null));
        }

        public static void WriteMembers<T>(ICodeWriter writer, IEnumerable<T> members) where T : Member
        {
            WriteMembers(writer, members, null);
        }

        /// <summary>
        /// Writes the doc of each member that has one, in member order, whatever InlineDoc says.
        /// </summary>
        public static void WriteMemberDocumentation<T>(ICodeWriter writer, IEnumerable<T> members) where T : Member
        {
            Ensure.NotNull(writer, members);

            var docs = members
                .Select(p => p.Doc)
                .Where(d => d != null);

            foreach (var doc in docs)
            {
                doc.Write(writer);
            }
        }

        public static void WriteConditionalMembers<T>(ICodeWriter writer, IEnumerable<T> members, System.Action<int, bool> separate, System.Action<IGrouping<CompilationSymbol, T>[], int> customizeGroup) where T : Member
        {
            // Sorting by Condition before grouping places groups with the same symbol, such as X
            // and its else form, next to each other; the #else and #endif logic below depends on
            // this.
            var conditionalGroups = members
                .OrderBy(member => member.Condition)
                .GroupBy(member => member.Condition)
                .ToArray();
            if (conditionalGroups.Length == 0) return;

            // customizeGroup is called once with -1 before any group, then with each group's index
            // just after its opening directive.
            if (customizeGroup != null) customizeGroup(conditionalGroups, -1);

            // Separators between groups are used only when at least one group is unconditional.
            var useSeparators = conditionalGroups.Any(g => g.Key.IsUnconditional);
            for (var j = 0; j < conditionalGroups.Length; j++)
            {
                var conditionalGroup = conditionalGroups[j];
                var condition = conditionalGroup.Key;
                var previousCondition = j == 0 ? CompilationSymbol.None : conditionalGroups[j - 1].Key;
                var upcomingCondition = j + 1 == conditionalGroups.Length ? CompilationSymbol.None : conditionalGroups[j + 1].Key;

                const string noOpening = "";
                const string elseOpening = "#else";
                const string ifOpening = "#if {0}{1}";
                // Unconditional groups get no directive. A group whose symbol matches the previous
                // group's symbol gets #else; any other group gets #if, with "!" for an else
                // condition. For example, groups X and !X give "#if X", the members, "#else", the
                // members, "#endif".
                var opening = condition.IsUnconditional ? noOpening : (previousCondition.Symbol == condition.Symbol ? elseOpening : ifOpening);

                var writtenOpening = !string.IsNullOrEmpty(opening);
                if (writtenOpening) writer.WriteLineUnindented(opening, condition.IsElseCondition ? "!" : "", condition.Symbol);

                if (customizeGroup != null) customizeGroup(conditionalGroups, j);

                // Between members, separate is called with the index and last flag, and a blank
                // line is added when that member has SpaceOutput set.
                Util.Iterate(conditionalGroup, (memberIndex, lastMember) =>
                {
                    if (separate != null) separate(memberIndex, lastMember);
                    var member = conditionalGroup.ElementAt(memberIndex);
                    if (member.SpaceOutput) writer.WriteLine();
                }, (memberIndex, member) => member.Write(writer));

                var isLast = j + 1 == conditionalGroups.Length;
                if (useSeparators && !isLast && separate != null)
                {
                    // An index of -1 tells separate that this separator falls between two
                    // condition groups.
                    separate(-1, true);
                }

                // #endif is written only for a block that was opened, and only when it is the last
                // group or the next group has a different symbol; group X followed by !X therefore
                // closes only after !X.
                var closing = writtenOpening && (isLast || upcomingCondition.Symbol != condition.Symbol);
                if (closing)
                {
                    writer.WriteUnindented("#endif");
                    // When customizeGroup is given, no newline follows #endif.
                    if (customizeGroup == null) writer.WriteLine();
                }
            }
        }
    }
}
