/*
 * Builds the XML documentation comment for one generated member and writes it as "///" lines.
 * Callers add elements (summary, param, returns, exception) as raw text, and each element is
 * expanded only when read, through ApplyReplacements. That method first substitutes %name:args%
 * expander tokens and then applies plain text replacements, such as turning null into a langword
 * reference. Option flags choose between writing the collected elements, an <include/> tag
 * pointing at an external file, or nothing, and UpdateSettings lets a parent merge its children's
 * flags and silence them. Guard copies a Doc to expand its exception descriptions with its own
 * "name" expander.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Fennelin.Primitives.Members
{
    public sealed class Doc : IWritable
    {
        /// <summary>
        /// Builder for a batch of replacements that supports chained calls. Each value is formatted
        /// when added, and adding the same key twice throws, because it uses Dictionary.Add.
        /// </summary>
        public sealed class ReplacementsDictionary : IEnumerable<KeyValuePair<string, string>>
        {
            [DebuggerStepThrough]
            public ReplacementsDictionary Add(string key, string format, params object[] args)
            {
                var replacement = string.Format(format, args);
                replacements_.Add(key, replacement);
                return this;
            }

            [DebuggerStepThrough]
            public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
            {
                return replacements_.GetEnumerator();
            }

            [DebuggerStepThrough]
            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            private readonly Dictionary<string, string> replacements_ = new Dictionary<string, string>();
        }

        /// <summary>
        /// One named doc element whose stored text is expanded by the parent Doc every time Value
        /// is read, so replacements and expanders added to the parent later still apply.
        /// </summary>
        private sealed class DocElement
        {
            [DebuggerStepThrough]
            public DocElement(Doc parent, string name, string rawValue)
            {
                Ensure.NotNull(parent);
                Ensure.NotNullOrEmpty(name);
                Ensure.NotNullOrEmpty(rawValue);

                parent_ = parent;
                name_ = name;
                rawValue_ = rawValue;
            }

            public string Name
            {
                [DebuggerStepThrough]
                get { return name_; }
            }

            public string Value
            {
                [DebuggerStepThrough]
                get { return parent_.ApplyReplacements(rawValue_); }
            }

            private readonly Doc parent_;
            private readonly string name_;
            private readonly string rawValue_;
        }

        // To use this documentation, you must either call AddDocElements or set InheritFrom
        // (or both).  To merely clear existing documentation, you may call AddSummary with
        // 1 arg == null.  This causes the <include /> tag to be used.
        public string InheritFrom { get; set; }

        public string FullyQualifiedName
        {
            [DebuggerStepThrough]
            get { return fullyQualifiedName_; }
        }

        /// <summary>
        /// The include-file type is the parent type when one is given, otherwise the member name.
        /// The name, type and parent_type expanders are bound here, with type names passed through
        /// GetDocTypeName, e.g. List&lt;int&gt; becomes List{T}.
        /// </summary>
        public Doc(string fullyQualifiedName, string name, string type, string parentType = null)
            : this(fullyQualifiedName, parentType ?? name, StandardReplacements, StandardExpanders)
        {
            Ensure.NotNullOrEmpty(name);
            Ensure.NotNullOrEmpty(type);

            expanders_[Name] = name;
            expanders_[Type] = GetDocTypeName(type);
            expanders_[ParentType] = GetDocTypeName(parentType ?? "");
        }

        /// <summary>
        /// Copies the name, include type, replacements and expanders into fresh dictionaries, but
        /// not the doc elements, options or InheritFrom. The include type is transformed again,
        /// which leaves it unchanged because no '&lt;', ', ' or '&gt;' remain.
        /// </summary>
        public Doc(Doc doc)
            : this(doc.fullyQualifiedName_, doc.includeType_, doc.replacements_, doc.expanders_)
        {
        }

        private Doc(string fullyQualifiedName, string includeType, IDictionary<string, string> initialReplacements, IDictionary<string, string> initialExpanders)
        {
            Ensure.NotNullOrEmpty(fullyQualifiedName);

            fullyQualifiedName_ = fullyQualifiedName;
            // Each instance gets its own dictionaries, so AddReplacement and AddExpander never
            // change the shared static defaults or the Doc it was copied from.
            replacements_ = new Dictionary<string, string>(initialReplacements);
            expanders_ = new Dictionary<string, string>(initialExpanders);
            // Puts generic brackets into include-file name form: '<' becomes a backtick, ", "
            // becomes "," and '>' is removed.
            includeType_ = includeType.Replace('<', '`').Replace(", ", ",").Replace(">", "");
        }

        public Doc UseIncludeTag()
        {
            options_ |= Options.UseIncludeTag;
            return this;
        }

        /// <summary>
        /// With onlyDocMembers the flags are replaced, which clears any include-tag request.
        /// Otherwise UseDocMembers is added to the existing flags.
        /// </summary>
        public Doc UseDocMembers(bool onlyDocMembers = false)
        {
            if (onlyDocMembers)
            {
                options_ = Options.UseDocMembers;
            }
            else
            {
                options_ |= Options.UseDocMembers;
            }
            return this;
        }

        /// <summary>
        /// Merges the option flags of all non-null children into this Doc. Null children are
        /// skipped, and a null list does nothing.
        /// </summary>
        public void UpdateSettings(IEnumerable<Doc> children)
        {
            if (children == null)
            {
                return;
            }

            foreach (var child in children)
            {
                if (child != null)
                {
                    options_ |= child.options_;
                }
            }

            // If only the include tag is used, the children should not write doc members.
            if (options_ == Options.UseIncludeTag)
            {
                foreach (var child in children)
                {
                    if (child != null)
                    {
                        // NoDocMembers on its own makes a child's Write emit nothing, since it is
                        // not None and has neither UseDocMembers nor UseIncludeTag.
                        child.options_ = Options.NoDocMembers;
                    }
                }
            }
        }

        /// <summary>
        /// Converts a C# type name to doc-reference form. By default the generic arguments are
        /// renamed by count: Dictionary&lt;string, List&lt;int&gt;&gt; has one top-level comma,
        /// giving Dictionary{T0,T1}. Passing false gives the arity form Dictionary`2, and null
        /// keeps the arguments, giving Dictionary{string,List{int}}. A name with no '&lt;' after
        /// its first character is returned unchanged.
        /// </summary>
        public static string GetDocTypeName(string typeName, bool? showNumberedGenericArguments = true)
        {
            Ensure.NotNull(typeName);

            var startGeneric = typeName.IndexOf('<');
            if (startGeneric > 0 && showNumberedGenericArguments != null)
            {
                var name = typeName.Substring(0, startGeneric);
                // Assumes the name ends with the closing '>', which is dropped together with the
                // opening one.
                var argsLength = typeName.Length - startGeneric - 2;
                var genericArgs = typeName.Substring(startGeneric + 1, argsLength);

                // Only commas at nesting level 0 separate arguments. Commas inside nested generics
                // are skipped by tracking the depth.
                var numArguments = 1;
                var genericLevel = 0;
                foreach (var c in genericArgs)
                {
                    switch (c)
                    {
                        case ',':
                            if (genericLevel == 0)
                            {
                                ++numArguments;
                            }
                            break;

                        case '<':
                            ++genericLevel;
                            break;

                        case '>':
                            --genericLevel;
                            break;
                    }
                }

                if (showNumberedGenericArguments == true)
                {
                    // A single argument is named T, and several arguments are numbered from T0.
                    var genArgList = numArguments == 1
                        ? "T"
                        : string.Join(",", Enumerable.Range(0, numArguments).Select(i => "T" + i));
                    typeName = name + "{" + genArgList + "}";
                }
                else
                {
                    typeName = name + "`" + numArguments;
                }
            }
            else if (startGeneric > 0)
            {
                typeName = typeName.Replace('<', '{').Replace('>', '}').Replace(" ", "");
            }
            return typeName;
        }

        public Doc AddReplacement(string key, string format, params object[] args)
        {
            Ensure.NotNullOrEmpty(key);
            Ensure.NotNull(format);

            var replacement = string.Format(format, args);
            // An existing key is overwritten.
            replacements_[key] = replacement;

            return this;
        }

        public Doc AddReplacements(ReplacementsDictionary replacements)
        {
            Ensure.NotNull(replacements);

            // calling AddReplacement ensures that the replacements are
            // formatted in case they return a format string to use args
            foreach (var replacement in replacements)
            {
                AddReplacement(replacement.Key, replacement.Value);
            }
            return this;
        }

        public Doc AddExpander(string key, string format)
        {
            Ensure.NotNullOrEmpty(key);
            Ensure.NotNull(format);

            // Replaces any expander with the same key, which is how Guard rebinds name to its
            // guarded value.
            expanders_[key] = format;

            return this;
        }

        public string ApplyReplacements(string value)
        {
            Ensure.NotNull(value);

            var newValue = new StringBuilder();
            foreach (var replacement in replacements_)
            {
                // Replacements whose values contain '%' are applied before expansion, so they can
                // insert expander tokens that are expanded in this same call.
                if (replacement.Value.Contains(ExpanderDelimiter))
                {
                    value = value.Replace(replacement.Key, replacement.Value);
                }
            }

            var valueIndex = 0;
            // Walks each %...% token from left to right. Text between tokens is copied unchanged,
            // and valueIndex moves past each closing delimiter.
            for (var startIndex = value.IndexOf(ExpanderDelimiter, valueIndex); startIndex >= 0; startIndex = value.IndexOf(ExpanderDelimiter, valueIndex))
            {
                newValue.Append(value.Substring(valueIndex, startIndex - valueIndex));

                var endIndex = value.IndexOf(ExpanderDelimiter, startIndex + 1);
                // An opening '%' with no closing one throws InvalidOperationException, so a
                // literal percent sign must be written as %%.
                Ensure.Satisfies(endIndex > 0, "Could not find end delimiter for start delimiter at {0} in string '{1}'.", startIndex, value);

                var rawExpander = value.Substring(startIndex + 1, endIndex - startIndex - 1);
                var expanderArgs = rawExpander.Split(new[] { ExpanderArgumentsDelimiter }, StringSplitOptions.RemoveEmptyEntries);
                // Empty content, as in %% or a token made only of ':' characters, yields one
                // literal '%'.
                if (expanderArgs.Length == 0)
                {
                    newValue.Append(ExpanderDelimiter);
                }
                else
                {
                    var expanderName = expanderArgs[0];
                    // The first part names the expander, and an unknown name throws
                    // KeyNotFoundException from the dictionary lookup.
                    var expandedFormat = expanders_[expanderName];
                    var expanderParts = expanderArgs.Skip(1).ToArray();
                    for (var i = 0; i < expanderParts.Length; ++i)
                    {
                        // Each argument's part before the first '.' is swapped for an expander
                        // value when one has that key. For example, with type bound to Foo,
                        // %see:type.Bar% gives <see cref='Foo.Bar'/>, and %paramref:name% gives a
                        // paramref to the bound name.
                        var partSegments = expanderParts[i].Split(new[] { '.' }, 2);
                        var partName = partSegments[0];
                        if (expanders_.ContainsKey(partName))
                        {
                            partSegments[0] = expanders_[partName];
                        }
                        expanderParts[i] = string.Join(".", partSegments);
                    }
                    // The expander value is a composite format: the arguments fill {0}, {1} and so
                    // on, and any surplus arguments are ignored.
                    newValue.AppendFormat(expandedFormat, expanderParts);
                }

                valueIndex = endIndex + 1;
            }
            newValue.Append(value.Substring(valueIndex));

            // Ensure that inserted text is also substituted
            foreach (var replacement in replacements_)
            {
                newValue.Replace(replacement.Key, replacement.Value);
            }

            return newValue.ToString();
        }

        /// <summary>
        /// A null format adds no element and only sets the include-tag flag, and this happens
        /// before name is validated.
        /// </summary>
        public Doc AddDocElement(string name, string format, params object[] args)
        {
            // ReSharper disable ExpressionIsAlwaysNull
            if (format == null)
            {
                // This is a special case to indicate that the caller wants a <include /> tag in
                // the doc comments instead of giving any actual XML doc elements.
                options_ |= Options.UseIncludeTag;
                return this;
            }
            // ReSharper restore ExpressionIsAlwaysNull

            Ensure.NotNullOrEmpty(name);
            Ensure.NotNullOrEmpty(format);

            // Without args the format text is stored as it is, so braces in plain text need no
            // escaping. With args it goes through string.Format.
            var value = args.Length > 0
                            ? string.Format(format, args)
                            : format;
            docElements_.Add(new DocElement(this, name, value));

            return this;
        }

        // Adds existing XML doc elements (so that we don't need to duplicate
        // documentation if the source bodies are mostly the same).
        public Doc AddDocElements(IEnumerable<XElement> elements)
        {
            Ensure.NotNull(elements);

            var filteredElements = XmlDocumentation.FilterElements(elements, "filterpriority");
            foreach (var element in filteredElements)
            {
                var name = XmlDocumentation.GetElementName(element);
                var value = XmlDocumentation.GetElementValue(element);
                AddDocElement(name, value);
            }

            return this;
        }

        /// <summary>
        /// Besides adding a summary, the first format argument can switch modes. A lone null
        /// argument requests the include tag, "%lookup:Type.Member" imports that member's existing
        /// XML docs, and "%inherit%" sets an empty InheritFrom, which writes a bare
        /// &lt;inheritdoc/&gt;.
        /// </summary>
        public Doc AddSummary(string format, params object[] args)
        {
            // ReSharper disable ExpressionIsAlwaysNull
            if (args.Length == 1 && args[0] == null)
            {
                // This is a special case to indicate that the caller wants a <include /> tag in
                // the doc comments instead of giving any actual XML doc elements.
                options_ |= Options.UseIncludeTag;
                return this;
            }
            // ReSharper restore ExpressionIsAlwaysNull

            var firstArgument = args.FirstOrDefault() as string ?? "";
            if (firstArgument.StartsWith("%lookup:"))
            {
                // Splits at the first ':' and then at the last '.', e.g.
                // %lookup:System.String.Length looks up the member Length on the type
                // System.String.
                var lookupMember = firstArgument.Split(new[]{':'}, 2)[1];
                var memberSeparator = lookupMember.LastIndexOf('.');
                var lookupTypeName = lookupMember.Substring(0, memberSeparator);
                var lookupMemberName = lookupMember.Substring(memberSeparator + 1);
                
                // Searches every loaded assembly, ignoring case, and takes the first type found.
                // The imported member is the first one GetMember returns with that name, so
                // overloads resolve to whichever is listed first.
                var lookupType = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(lookupTypeName, false, true)).FirstOrDefault(t => t != null);
                if (lookupType == null)
                {
                    throw new InvalidOperationException("Could not find type for member " + lookupMember);
                }

                var member = lookupType.GetMember(lookupMemberName).First();
                var docs = XmlDocumentation.GetDocMember(member);
                AddDocElements(docs.Elements());
            }
            else if (firstArgument == "%inherit%")
            {
                InheritFrom = "";
            }
            else
            {
                AddDocElement("summary", format, args);
            }
            return this;
        }

        public Doc AddReturns(string format, params object[] args)
        {
            return AddDocElement("returns", format, args);
        }

        public Doc AddParam(string paramName, string format, params object[] args)
        {
            Ensure.NotNullOrEmpty(paramName);

            // The key carries the attribute, e.g. param name='value'. Write opens the tag with the
            // full key and closes it with only the first word.
            var name = string.Format("param name='{0}'", paramName);
            return AddDocElement(name, format, args);
        }

        public Doc AddException(string exceptionTypeName, string format, params object[] args)
        {
            Ensure.NotNullOrEmpty(exceptionTypeName);

            var name = string.Format("exception cref='{0}'", exceptionTypeName);
            return AddDocElement(name, format, args);
        }

        public Doc AddExceptions(IEnumerable<Guard> guards)
        {
            Ensure.NotNull(guards);

            foreach (var guard in guards)
            {
                // Empty guards are skipped. Every other guard adds an exception element with its
                // type's full name and its expanded description.
                if (!guard.IsEmpty)
                {
                    AddException(guard.ExceptionType.FullName, guard.Description);
                }
            }
            return this;
        }

        /// <summary>
        /// Writes every line with a "/// " prefix. Elements are written when no option is set or
        /// when UseDocMembers is set, and the include tag is written when its flag is set, so both
        /// can appear together.
        /// </summary>
        public void Write(ICodeWriter writer)
        {
            using (writer.PushIndent("/// "))
            {
                if (options_ == Options.None || options_.HasFlag(Options.UseDocMembers))
                {
                    if (InheritFrom != null)
                    {
                        // InheritFrom is expanded too, and an empty result writes <inheritdoc/>
                        // without a cref.
                        var expandedInherit = ApplyReplacements(InheritFrom);
                        var inheritType = expandedInherit.Length > 0
                                              ? " cref='" + expandedInherit + "'"
                                              : "";
                        writer.WriteLine("<inheritdoc{0}/>", inheritType);
                    }

                    // Elements with the same name are merged into one tag, in order of first
                    // appearance. Inside a tag the first value is written bare, and each later
                    // value is wrapped in <para> and indented two spaces.
                    var groupedElements = from element in docElements_
                                          group element.Value by element.Name;

                    Action<int, bool> writeExceptionOr = null;
                    foreach (var group in groupedElements)
                    {
                        var key = group.Key;
                        var tag = key.Split(' ').First();

                        Action<int, bool> next = (i, last) => { };
                        if (tag == "exception")
                        {
                            if (writeExceptionOr == null)
                            {
                                // Exception tags pass a writer of <para>-or-</para> as Iterate's
                                // first action, while other tags pass an action that does nothing.
                                writeExceptionOr = (i, last) => writer.WriteLine("<para>-or-</para>");
                            }
                            next = writeExceptionOr;
                        }
                        
                        Action<int, string> process = (i, value) =>
                        {
                            if (i == 0)
                            {
                                writer.WriteLine(value);
                                return;
                            }

                            using (Enclose.Format(writer, "<para>", "</para>"))
                            using (writer.PushIndent("  "))
                            {
                                writer.WriteLine(value);
                            }
                        };
                        // For example, the key param name='x' writes <param name='x'> and closes
                        // with </param>.
                        using (Enclose.Format(writer, "<{0}>", "</{1}>", key, tag))
                        {
                            group.Iterate(next, process);
                        }
                    }
                }

                if (options_.HasFlag(Options.UseIncludeTag))
                {
                    // The file path is ExternalDocumentationPrefix followed by the include type
                    // and .xml, and the XPath selects the member by its fully qualified name.
                    writer.WriteLine("<include file='{0}{1}.xml' path='/doc/member[@name=\"{2}\"]/*' />", GlobalSettings.ExternalDocumentationPrefix, includeType_, fullyQualifiedName_);
                }
            }
        }

        /// <summary>
        /// '%' opens and closes an expander token, and ':' separates its name from its arguments,
        /// as in %see:type%.
        /// </summary>
        public const char ExpanderDelimiter = '%';
        public const char ExpanderArgumentsDelimiter = ':';

        public const string Name = "name";
        public const string Type = "type";
        public const string ParentType = "parent_type";

        /// <summary>
        /// Applied in the final pass of ApplyReplacements, turning null, true and false next to a
        /// space into langword references.
        /// </summary>
        private static readonly Dictionary<string, string> StandardReplacements = new Dictionary<string, string>
        {
            { " null", " <see langword='null'/>" },
            { " true", " <see langword='true'/>" },
            { " false", " <see langword='false'/>" },
            { "null ", "<see langword='null'/> " },
            { "true ", "<see langword='true'/> " },
            { "false ", "<see langword='false'/> " },
        };

        /// <summary>
        /// Expander formats used as %name:arg%, where {0} receives the first argument. Each Doc
        /// also adds name, type and parent_type, which hold plain values rather than formats.
        /// </summary>
        private static readonly Dictionary<string, string> StandardExpanders = new Dictionary<string, string>
        {
            { "see", "<see cref='{0}'/>" },
            { "seealso", "<seealso cref='{0}'/>" },
            { "langword", "<see langword='{0}'/>" },
            { "paramref", "<paramref name='{0}'/>" },
            { "typeparamref", "<typeparamref name='{0}'/>" },
            { "inherit", "<inheritdoc/>" },
            { "inheritfrom", "<inheritdoc cref='{0}'/>" },
        };

        private readonly Dictionary<string, string> replacements_;
        private readonly Dictionary<string, string> expanders_;
        private readonly List<DocElement> docElements_ = new List<DocElement>();
        private readonly string fullyQualifiedName_;
        private readonly string includeType_;
        /// <summary>
        /// Starts as None, which Write treats like UseDocMembers.
        /// </summary>
        private Options options_;

        /// <summary>
        /// None, or any combination that includes UseDocMembers, writes the elements. UseIncludeTag
        /// adds the &lt;include/&gt; tag, and NoDocMembers on its own silences Write.
        /// </summary>
        [Flags]
        private enum Options
        {
            None = 0,
            UseDocMembers = 1,
            UseIncludeTag = 2,
            NoDocMembers = 4,
        }
    }
}
