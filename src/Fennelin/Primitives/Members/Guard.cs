/*
 * Describes one argument check in generated code: a named call such as NotNull or IsInRange on a
 * value, the exception it throws, a description for the XML docs, and the literal argument texts.
 * Factory methods build the common checks, and WriteGuards emits a member's guards as chained
 * calls grouped by guarded value. ChangeValueName retargets a set of guards at another value. Each
 * guard keeps its own copy of the owning Doc with the "name" expander bound to the guarded value,
 * and AccessorMember feeds the expanded descriptions into a Doc as exception elements.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Fennelin.Primitives.Members
{
    public sealed class Guard : IWritable
    {
        /// <summary>
        /// Placeholder with IsEmpty set. WriteGuards and Doc.AddExceptions skip it, and its
        /// Description is an empty string.
        /// </summary>
        public static Guard Empty = new Guard();

        private readonly bool isEmpty_;
        private readonly Doc doc_;
        private readonly string guardName_;
        private readonly string valueName_;
        private readonly Type exceptionType_;
        private readonly string description_;

        private readonly List<string> arguments_ = new List<string>();

        public bool IsEmpty
        {
            [DebuggerStepThrough]
            get { return isEmpty_; }
        }

        /// <summary>
        /// Value guards are written under a GuardValue call and parameter guards under GuardParam.
        /// Within each, a higher Priority is written earlier.
        /// </summary>
        public bool IsValueGuard { get; set; }
        public int Priority { get; set; }
        public string GuardName
        {
            [DebuggerStepThrough]
            get { return guardName_; }
        }

        public string ValueName
        {
            [DebuggerStepThrough]
            get { return valueName_; }
        }

        public Type ExceptionType
        {
            [DebuggerStepThrough]
            get { return exceptionType_; }
        }

        public string Description
        {
            // Null when no description was given. Otherwise the description is expanded through
            // the guard's own Doc, so %paramref:name% names this guard's value.
            get { return description_ != null ? (IsEmpty ? "" : doc_.ApplyReplacements(description_)) : null; }
        }

        public IList<string> Arguments
        {
            [DebuggerStepThrough]
            get { return arguments_; }
        }

        public Guard(Doc doc, string guardName, string valueName, Type exceptionType, string description, bool ensureDescription = true)
        {
            Ensure.NotNull(doc);
            Ensure.NotNullOrEmpty(guardName);
            Ensure.NotNullOrEmpty(valueName);
            Ensure.NotNull(exceptionType);

            // When checked, a description is required when ExternalDocumentationPrefix is null and
            // forbidden when it is set, since the external docs supply it instead.
            if (ensureDescription)
            {
                // if we're using external documentation, then the description is ignored so the description must be null or empty in that case
                if (GlobalSettings.ExternalDocumentationPrefix != null && !string.IsNullOrEmpty(description))
                {
                    throw new InvalidOperationException(guardName + " guard description '" + description + "' cannot be used when specifying external documentation.");
                }
                if (GlobalSettings.ExternalDocumentationPrefix == null && string.IsNullOrEmpty(description))
                {
                    throw new InvalidOperationException(guardName + " guard description must be specified when not using external documentation.");
                }
            }

            isEmpty_ = false;
            // Copies the Doc before binding name, so several guards built from one Doc each keep
            // their own value name without altering the caller's Doc.
            doc_ = new Doc(doc).AddExpander(Doc.Name, valueName);
            guardName_ = guardName;
            valueName_ = valueName;
            exceptionType_ = exceptionType;
            description_ = description;
        }

        private Guard()
        {
            isEmpty_ = true;
            doc_ = null;
            exceptionType_ = null;
            guardName_ = valueName_ = description_ = "";
        }

        public void Write(ICodeWriter writer)
        {
            // For example, IsInRange with the arguments x > 0 and "bad" writes .IsInRange(x > 0,
            // "bad").
            var args = Util.Join(Arguments, ", ");
            writer.Write(".{0}({1})", GuardName, args);
        }

        public Guard SetPriority(int priority)
        {
            Priority = priority;
            return this;
        }

        /// <summary>
        /// forceDescription always supplies the text and turns off the description check. Otherwise
        /// the text is supplied only when there are no external docs, which keeps the check
        /// satisfied. With value name x, no prefix and only the standard replacements, Description
        /// reads &lt;paramref name='x'/&gt; is &lt;see langword='null'/&gt;.
        /// </summary>
        public static Guard NotNull(Doc doc, string valueName, bool forceDescription)
        {
            return new Guard(doc, "NotNull", valueName, typeof(ArgumentNullException),
                forceDescription || GlobalSettings.ExternalDocumentationPrefix == null
                ? "%paramref:name% is null."
                : null, !forceDescription);
        }

        public static Guard EnumIsDefined(Doc doc, string valueName, bool forceDescription)
        {
            // %see:type% refers to the owning Doc's type expander, which holds the member type in
            // doc form.
            return new Guard(doc, "EnumIsDefined", valueName, typeof(ArgumentException),
                    forceDescription || GlobalSettings.ExternalDocumentationPrefix == null
                    ? "%paramref:name% is not a valid %see:type% value."
                    : null, !forceDescription);
        }

        public static Guard IsInRange(Doc doc, string valueName, string description, string condition, string format, params string[] args)
        {
            return AddArguments(new Guard(doc, "IsInRange", valueName, typeof(ArgumentOutOfRangeException), description), condition, format, args);
        }

        public static Guard Satisfies(Doc doc, string valueName, string description, string condition, string format, params string[] args)
        {
            return AddArguments(new Guard(doc, "Satisfies", valueName, typeof(ArgumentException), description), condition, format, args);
        }
        
        public static Guard AccessorSatisfies(Doc doc, string valueName, string description, string condition, string format, params string[] args)
        {
            // Uses the same call name as Satisfies, but throws InvalidOperationException, is
            // written in the value group and ranks ahead of guards with the default priority.
            return AddArguments(new Guard(doc, "Satisfies", valueName, typeof(InvalidOperationException), description)
            {
                IsValueGuard = true,
                Priority = 1
            }, condition, format, args);
        }

        /// <summary>
        /// The condition and format become the first two call arguments, with the format quoted as
        /// a string literal, and the remaining args follow as given.
        /// </summary>
        private static Guard AddArguments(Guard guard, string condition, string format, IEnumerable<string> remainingArgs)
        {
            Ensure.NotNull(guard, remainingArgs);
            Ensure.NotNullOrEmpty(condition);
            Ensure.NotNullOrEmpty(format);

            guard.Arguments.Add(condition);
            guard.Arguments.Add('"' + format + '"');
            foreach (var arg in remainingArgs)
            {
                guard.Arguments.Add(arg);
            }

            return guard;
        }

        public static void WriteGuards(ICodeWriter writer, IEnumerable<Guard> guards)
        {
            Ensure.NotNull(writer, guards);

            // Empty guards are dropped. Sorting by priority before grouping keeps higher
            // priorities first within each group, and the stable sort keeps input order for ties.
            // The group holding the highest-priority guard is written first.
            var groupedGuards = (from g in guards where !g.IsEmpty
                                 orderby g.Priority descending
                                 group g by g.IsValueGuard ? "Value" : "Param" into g
                                 select g).ToArray();
            foreach (var innerGuards in groupedGuards)
            {
                var innerGuardType = innerGuards.Key;

                var guardsByValue = from g in innerGuards
                                    group g by g.ValueName;

                foreach (var valueGuards in guardsByValue)
                {
                    var varName = valueGuards.Key;
                    // For value x in the parameter group this writes x.GuardParam("x"), then each
                    // guard's call on its own indented line, then ";".
                    writer.WriteLine("{0}.Guard{1}(\"{0}\")", varName, innerGuardType);

                    using (Enclose.Indent(writer))
                    {
                        valueGuards.Iterate((i, last) => writer.WriteLine(),
                                             (i, guard) => guard.Write(writer));
                        writer.WriteLine(";");
                    }
                }
            }

            // A blank line follows the block only when something was written.
            if (groupedGuards.Any())
            {
                writer.WriteLine();
            }
        }

        /// <summary>
        /// Builds new guards for another value, reusing each guard's Doc, name, exception type, raw
        /// description, priority and arguments. The description check is skipped, so guards whose
        /// description was forced keep it whatever the external documentation setting.
        /// </summary>
        public static Guard[] ChangeValueName(IEnumerable<Guard> guards, string valueName)
        {
            Ensure.NotNull(guards);
            Ensure.NotNullOrEmpty(valueName);

            return (from guard in guards
                    select new Guard(guard.doc_, guard.guardName_, valueName, guard.exceptionType_, guard.description_, false)
                    {
                        Priority = guard.Priority
                    }.SetArguments(guard.Arguments)).ToArray();
        }

        private Guard SetArguments(IEnumerable<string> arguments)
        {
            arguments_.AddRange(arguments);
            return this;
        }
    }
}
