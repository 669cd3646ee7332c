/*
 * Exposes a dependency property that already exists on another type through the parent partial
 * type, reading its configuration rather than asking for it. The constructor copies the existing
 * property's default value, framework options and changed/coerce/validate callbacks into the
 * inherited settings, while the initializing_ flag lets SetValidate run only during construction.
 * For non-Silverlight builds the initializer emits an AddOwner call on the owner's field. For
 * Silverlight, Prepare builds a NewDependencyProperty copy unless the owner has a public static
 * Get accessor, and GetMembers then emits either that copy's Silverlight members or a field
 * pointing at the owner's field, so Prepare must run before GetMembers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Reflection;
using System.Xml.Linq;
using Fennelin.Primitives.Members;
using Member = Fennelin.Primitives.Members.Member;

namespace Fennelin.Primitives.Implementers {

    /// <summary>
    /// Adds a property that exposes an existing dependency property.
    /// </summary>
    /// <typeparam name="T">The dependency property type.
    /// This must be a type that matches <paramref name="existingProperty"/>.</typeparam>
    public sealed class ExistingDependencyProperty<T> : DependencyProperty<T>
    {
        private readonly DependencyProperty existingProperty_;
        private readonly string ownerTypeName_;
        private readonly string ownerDocTypeName_;

        /// <summary>
        /// True only while the constructor runs; SetValidate forwards to the base during that
        /// window and throws after it.
        /// </summary>
        private readonly bool initializing_;

        /// <summary>
        /// Both hold XML doc elements read from the owner's field and CLR property, and are null
        /// whenever an external documentation prefix is configured.
        /// </summary>
        private readonly XElement fieldDoc_;
        private readonly XElement accessorDoc_;

        /// <summary>
        /// The owner's public static "Get" + Name method, or null; a non-null value makes Prepare
        /// skip building the Silverlight copy and makes GetMembers reference the owner's field
        /// instead.
        /// </summary>
        private readonly MethodInfo attachedAccessor_;
        /// <summary>
        /// Assigned by Prepare only when there is no static accessor; GetMembers dereferences it in
        /// that case, so it stays null until Prepare has run.
        /// </summary>
        private NewDependencyProperty<T> silverlightProperty_;

        /// <summary>
        /// Gets the existing dependency property being exposed as a value accessor property.
        /// </summary>
        public DependencyProperty ExistingProperty
        {
            get { return existingProperty_; }
        }

        /// <summary>
        /// Gets the fully-qualified type name of the type that owns the dependency property,
        /// for example: <c>System.Windows.Controls.Button</c>.
        /// </summary>
        public string OwnerTypeName
        {
            get { return ownerTypeName_; }
        }

        private bool IsExistingAttached
        {
            get { return attachedAccessor_ != null; }
        }

        protected override IEnumerable<InitializationMember> Initializers
        {
            get
            {
                // Validation belongs to the existing property, so it is left out of the registration.
                Validate validate = Validate;
                // Validate is cleared so BuildRegistrationArguments leaves validation out, then
                // restored; the property is assigned directly, so the initializing_ check in
                // SetValidate does not apply.
                Validate = Fennelin.Validate.None;
                DependencyPropertyMetadata wpfArgs = BuildRegistrationArguments(false);
                Validate = validate;

                // With Condition equal to None, NotSilverlight.Append(None) returns NotSilverlight
                // because None covers it, so the AddOwner initializer lands in the #else branch of
                // the Silverlight symbol.
                yield return new InitializationMember(FieldName, w => WriteExistingDependencyPropertyInitializer(w, wpfArgs))
                {
                    MemberScope = Parent.TypeNamePrefix,
                    ReferencedExtensions = wpfArgs.UsedExtensions,
                    Condition = CompilationSymbol.NotSilverlight.Append(Condition)
                };
            }
        }

        /// <summary>
        /// Creates a new dependency property member in the specified parent type.
        /// </summary>
        /// <param name="parent">The parent type.</param>
        /// <param name="existingProperty">The existing dependency property.</param>
        public ExistingDependencyProperty(PartialType parent, DependencyProperty existingProperty)
            : base(parent, GetDependencyPropertyName(existingProperty), GetDependencyPropertyDescription(existingProperty))
        {
            Ensure.ArgTypeMatches<T>(existingProperty.PropertyType);

            initializing_ = true;

            existingProperty_ = existingProperty;
            Type ownerType = existingProperty.OwnerType;
            var registry = Parent.TypeRepository;
            ownerTypeName_ = registry.GetTypeName(ownerType);
            // Kept for CreateAccessorDoc, which builds a "P:" inherit reference from it when the
            // owner has a static accessor.
            ownerDocTypeName_ = Doc.GetDocTypeName(registry.GetTypeNamespace(ownerType) + "." + registry.GetTypeName(ownerType), true);

            // Prepare throws when IsReadOnly is true, so this value is checked there.
            SetReadOnly(existingProperty.ReadOnly);
            // Type.GetMethod throws AmbiguousMatchException if the owner declares several public
            // static overloads with this name.
            attachedAccessor_ = ownerType.GetMethod("Get" + existingProperty.Name, BindingFlags.Public | BindingFlags.Static);

            if (GlobalSettings.ExternalDocumentationPrefix == null)
            {
                // The field is looked up as the property name plus MemberKind on the owner type.
                FieldInfo field = GetDependencyPropertyField(existingProperty);
                fieldDoc_ = XmlDocumentation.GetDocMember(field);
                if (attachedAccessor_ == null)
                {
                    PropertyInfo accessor = ownerType.GetProperty(existingProperty.Name);
                    accessorDoc_ = XmlDocumentation.GetDocMember(accessor);
                }
                else
                {
                    accessorDoc_ = null;
                }
            }
            else
            {
                fieldDoc_ = null;
                accessorDoc_ = null;
            }

            var baseMetadata = existingProperty_.DefaultMetadata;
            // Unboxing to T needs the stored default to be exactly T; a null default works for
            // reference types but fails for value types.
            var defaultValue = (T)baseMetadata.DefaultValue;

            // Get Wpf options if we can.
            var options = FrameworkPropertyMetadataOptions.None;
            if (baseMetadata is FrameworkPropertyMetadata)
            {
                // Each option whose name matches a public bool property of
                // FrameworkPropertyMetadata is read from the metadata; for example AffectsRender
                // true adds FrameworkPropertyMetadataOptions.AffectsRender, and values with no
                // matching property such as None are skipped.
                var wpfOptions = (FrameworkPropertyMetadataOptions[])Enum.GetValues(typeof(FrameworkPropertyMetadataOptions));
                var frameworkProperties =
                    from value in wpfOptions
                    let property = typeof(FrameworkPropertyMetadata).GetProperty(value.ToString(), typeof(bool))
                    where property != null
                    select new { value, property };

                foreach (var fp in frameworkProperties)
                {
                    bool set = (bool)fp.property.GetValue(baseMetadata, null);
                    if (set)
                        options |= fp.value;
                }
            }

            SetDefaultValue(defaultValue);
            Options = options;

            // Any changed callback maps to Static, whatever method it points at.
            if (baseMetadata.PropertyChangedCallback != null)
                Changed = Fennelin.Changed.Static;
            if (baseMetadata.CoerceValueCallback != null)
            {
                // GetExternalHandler returns null for callbacks declared on the parent type or one
                // of its bases, which falls back to Coerce.Custom; otherwise its qualified name
                // becomes the handler.
                var handler = GetExternalHandler(baseMetadata.CoerceValueCallback.Method);
                if (handler != null)
                    SetCoerce(handler);
                else
                    SetCoerce(Coerce.Custom);
            }
            if (existingProperty_.ValidateValueCallback != null)
            {
                // Treat Enum as an intrinsic method
                if (typeof(T).IsEnum)
                {
                    // Enum types get the built-in Enum validation without looking at the callback
                    // method.
                    SetValidate(Validate.Enum);
                }
                else
                {
                    var handler = GetExternalHandler(existingProperty_.ValidateValueCallback.Method);
                    if (handler != null)
                        SetValidate(handler);
                    else
                        SetValidate(Validate.Custom);
                }
            }

            initializing_ = false;
        }

        private string GetExternalHandler(MethodInfo method)
        {
            // A declaring type that the parent type is assignable to can be reached by an
            // unqualified method group, so no name is needed.
            if (method.DeclaringType.IsAssignableFrom(Parent.Type))
                return null; // can reference directly using a method group

            string methodName = Parent.TypeRepository.GetTypeName(method.DeclaringType) + "." + method.Name;
            if (method.IsGenericMethod)
            {
                var args = from a in method.GetGenericArguments()
                           select Parent.TypeRepository.GetTypeName(a);
                // Generic methods get their type arguments appended, giving "Type.Method<A,B>"
                // with each name taken from the type repository.
                methodName += "<" + string.Join(",", args) + ">";
            }
            return methodName;
        }

        /// <summary>
        /// Validation of an existing property cannot be changed; calling this method
        /// after construction throws an <see cref="InvalidOperationException"/>.
        /// </summary>
        public override DependencyProperty<T> SetValidate(Validate validate)
        {
            if (initializing_)
                return base.SetValidate(validate);
            throw new InvalidOperationException("Cannot change validation of an existing dependency property.");
        }

        public override void Prepare()
        {
            // Base preparation runs first so the checks and the copied settings below see its
            // results.
            base.Prepare();

            // Attached properties are rejected here even though the construction above completed.
            if (Attached || IsReadOnly)
                throw new InvalidOperationException("Existing Dependency Property cannot be attached, read-only, or use custom validation.");

            if (IsExistingAttached)
                return;

            // The copy mirrors every changed, coerce, validate and option setting so the
            // Silverlight build behaves like the existing property; default expressions are copied
            // separately below, one per compilation symbol.
            silverlightProperty_ = new NewDependencyProperty<T>(Parent, Name, Description)
            {
                Changed = Changed,
                ChangedHandler = ChangedHandler,
                Coerce = Coerce,
                CoerceHandler = CoerceHandler,
                Validate = Validate,
                ValidateHandler = ValidateHandler,
                Options = Options,
                IsParentFreezable = IsParentFreezable,
                FromExistingProperty = true // Silverlight's property doesn't actually exist, but it does work the same way.
            };

            foreach (KeyValuePair<CompilationSymbol, string> entry in DefaultValues)
                silverlightProperty_.AddDefaultExpression(entry.Key, entry.Value);

            // The copy must be prepared before its Members are read in GetMembers.
            silverlightProperty_.Prepare();
        }

        protected override IEnumerable<Member> GetMembers()
        {
            var members = base.GetMembers();
            // With a static accessor a single initializer assigns the owner's field under the
            // Silverlight symbol; otherwise only the copy's members conditioned on Silverlight
            // alone are kept, since the non-Silverlight side is covered by AddOwner.
            var propertyMembers = IsExistingAttached
                ? new[] {
                    new InitializationMember(FieldName, OwnerTypeName + "." + FieldName)
                    {
                        MemberScope = Parent.TypeNamePrefix,
                        Condition = CompilationSymbol.Silverlight.Append(Condition)
                    }
                } :
                silverlightProperty_.Members
                    .Where(m => m.Condition.Equals(CompilationSymbol.Silverlight))
                    .Select(m =>
                    {
                        // The member object itself is changed, appending this property's condition
                        // to the Silverlight symbol.
                        m.Condition = m.Condition.Append(Condition);
                        return m;
                    });

            return members.Concat(propertyMembers);
        }

        protected override Doc CreateFieldDoc()
        {
            // Loaded field docs are merged into a doc that already rewrites references to the
            // owner type.
            if (fieldDoc_ != null)
                return CreateDependencyPropertyDoc().AddDocElements(fieldDoc_.Elements());
            return base.CreateFieldDoc();
        }

        protected override Doc CreateAccessorDoc()
        {
            // Precedence is external include tag, then inheritance from the owner's property when
            // it has a static accessor, then the docs loaded in the constructor.
            var doc = CreateDependencyPropertyDoc();
            if (GlobalSettings.ExternalDocumentationPrefix != null)
            {
                doc.UseIncludeTag();
            }
            else if (IsExistingAttached)
            {
                doc.InheritFrom = "P:" + ownerDocTypeName_ + "." + AccessorName;
            }
            else if (accessorDoc_ != null)
            {
                // The accessor docs are loaded in the constructor only with no external prefix
                // and a non-attached property.
                doc.AddDocElements(accessorDoc_.Elements());
            }
            return doc;
        }

        private Doc CreateDependencyPropertyDoc()
        {
            Doc doc = CreateDoc();

            // A quoted reference to the owner's property, such as "Owner.Full.Name.Value", is
            // rewritten to a "P:" reference on the parent type; the second replacement rewrites
            // any remaining quoted owner type name to the parent's doc type name.
            string longHandlerName = '"' + ExistingProperty.OwnerType.FullName + "." + AccessorName + '"';
            doc = doc.AddReplacement(longHandlerName,
                "\"P:{0}.{1}\"", Doc.GetDocTypeName(Parent.TypeFullName, true), AccessorName);

            return doc.AddReplacement(string.Concat('"', ExistingProperty.OwnerType.FullName),
                "\"{0}", Doc.GetDocTypeName(Parent.TypeName, true));
        }

        private void WriteExistingDependencyPropertyInitializer(ICodeWriter writer, DependencyPropertyMetadata args)
        {
            // Throws when the arguments describe a Silverlight build, where AddOwner is not
            // emitted.
            Ensure.ArgSatisfies(!args.Silverlight, "args",
                "AddOwner only works for non-Silverlight builds.");

            // The only extended options is metadata and overrides.
            // Validate and Coerce are getting the existing property's implementation.
            bool needsParameters = args.MetadataKind != DependencyPropertyMetadataKind.Base
                || args.ChangedHandler != null;

            // Compare the current value in the base metadata
            // with the value we want to return by default.  If they
            // are not the same, then emit a PropertyMetadata object
            // that combines both properties.
            if (!needsParameters)
            {
                var baseMetadata = existingProperty_.DefaultMetadata;
                var defaultValue = (T)baseMetadata.DefaultValue;

                string newDefaultValue = Parent.TypeRepository.GetValueString(defaultValue);
                string propertyDefaultValue;
                // The unconditional default is preferred; if absent the NotSilverlight default is
                // used, and the indexer throws KeyNotFoundException when neither exists.
                if (!DefaultValues.TryGetValue(CompilationSymbol.None, out propertyDefaultValue))
                {
                    propertyDefaultValue = DefaultValues[CompilationSymbol.NotSilverlight];
                }
                // Both defaults are compared as generated source strings, so a metadata argument
                // is emitted only when the text differs.
                needsParameters = newDefaultValue != propertyDefaultValue;
            }

            // The result is either "Owner.Field.AddOwner(typeof(Parent))" or the same call with
            // typeof(Parent) and the metadata arguments on separate indented lines.
            writer.Write("{0}.{1}.AddOwner", OwnerTypeName, FieldName);

            using (Enclose.Parenthesis(writer))
            {
                string type = string.Format("typeof({0})", Parent.TypeName);
                if (!needsParameters)
                {
                    writer.Write(type);
                }
                else
                {
                    using (Enclose.NewLine(writer))
                    using (Enclose.Indent(writer))
                    {
                        writer.WriteLine(type + ",");
                        args.Write(writer);
                    }
                }
            }
        }

        private static FieldInfo GetDependencyPropertyField(DependencyProperty existingProperty)
        {
            Ensure.NotNull(existingProperty);
            // Returns null when the owner has no field named after the property plus MemberKind.
            return existingProperty.OwnerType.GetField(existingProperty.Name + MemberKind);
        }

        private static string GetDependencyPropertyName(DependencyProperty existingProperty)
        {
            Ensure.NotNull(existingProperty);
            return existingProperty.Name;
        }

        private static string GetDependencyPropertyDescription(DependencyProperty existingProperty)
        {
            // With an external documentation prefix the description is not read from XML docs and
            // stays null.
            if (GlobalSettings.ExternalDocumentationPrefix != null)
                return null;

            FieldInfo field = GetDependencyPropertyField(existingProperty);
            return XmlDocumentation.GetSummary(field);
        }
    }
}
