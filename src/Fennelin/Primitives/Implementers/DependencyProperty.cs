/*
 * Generates the C# source for a dependency or attached property: its identifier fields, a CLR
 * accessor or a pair of static Get/Set methods, and private static changed-callback shims, all
 * split between Silverlight and non-Silverlight output through CompilationSymbol conditions. The
 * fluent Set methods record configuration: attachment, setter accessibility, metadata options, and
 * the coerce, validate and changed kinds with their handler names. GetMembers then yields fields,
 * initializers, the accessor and the attached accessors in that order. BuildRegistrationArguments
 * turns that state into DependencyPropertyMetadata for one build flavor. The shim and helper
 * builders read that metadata together with the same derived flags, so each generated callback
 * matches what is registered. Calling Prepare through FreezableImplementer.ITarget sets
 * IsParentFreezable, which switches on further Silverlight helpers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Xml.Linq;
using Fennelin.Primitives.Members;


namespace Fennelin.Primitives.Implementers
{
    /// <summary>
    /// Subclasses supply the parent partial type, the name and the description. Everything else
    /// comes from the fluent Set methods, and those must be called before Fields, Accessor or
    /// GetMembers is read, because each of these re-derives its output from the current settings
    /// every time it is enumerated.
    /// </summary>
    public abstract class DependencyProperty<T> : ValueAccessor<T>, FreezableImplementer.ITarget
    {
        /// <summary>
        /// The delegate and identifier type names are resolved once, in the constructor, from the
        /// parent's TypeRepository. They are then reused in every callback string and field type
        /// this class emits.
        /// </summary>
        private readonly string changeCallbackName_;
        private readonly string coerceCallbackName_;
        private readonly string validateCallbackName_;
        private readonly string dependencyPropertyTypeName_;
        private readonly string dependencyPropertyKeyTypeName_;
        /// <summary>
        /// Null means no explicit target type was chosen, so AttachedTargetType falls back to
        /// UIElement.
        /// </summary>
        private Type attachedTargetType_;


        public override sealed string FieldName
        {
            // The identifier field name is the accessor name with MemberKind appended. The key
            // field, observe and update names are all built from it, so changing this changes
            // every reference in the generated code.
            get { return this.AccessorName + MemberKind; }
        }


        public override sealed string FieldTypeName
        {
            get { return this.dependencyPropertyTypeName_; }
        }


        public override sealed string FieldModifiers
        {
            // The accessibility text is followed by "static readonly". The private key fields in
            // Fields build their own modifiers and do not use this.
            get { return GetAccessibilityValue(this.Accessibility) + " " + this.StandardDependencyPropertyModifiers; }
        }


        public bool Attached { get; set; }


        public Type AttachedTargetType
        {
            // Both an unset value and an explicitly assigned null read back as UIElement. That
            // type is used for the element parameter of the attached Get/Set methods and for the
            // namespace import in Prepare.
            get { return this.attachedTargetType_ ?? typeof(UIElement); }


            set
            {
                // Null passes the check and resets to the UIElement default. Any other type must
                // be assignable to DependencyObject, and it is checked before it is stored.
                Ensure.ArgSatisfies(value == null || typeof(DependencyObject).IsAssignableFrom(value), "value",
                                    "Target type must derive from DependencyObject: {0}", value);
                this.attachedTargetType_ = value;
            }
        }


        public Accessibility SetterAccessibility { get; set; }


        public bool IsReadOnly
        {
            // Any setter accessibility other than Public counts as read-only, including protected
            // or internal. A read-only property gets the key-field pattern in Fields, and its
            // writes are routed through the "Key" name.
            get { return this.SetterAccessibility != Accessibility.Public; }
        }


        public FrameworkPropertyMetadataOptions Options { get; set; }


        /// <summary>
        /// When non-null, the Silverlight shim calls this method name with the target and the
        /// change args, instead of writing one invalidation call per option flag.
        /// </summary>
        public string SilverlightOptionsOverride { get; set; }


        public Coerce Coerce { get; set; }


        public Validate Validate { get; set; }


        public Changed Changed { get; set; }


        public string CoerceHandler { get; set; }


        public string ValidateHandler { get; set; }


        public string ChangedHandler { get; set; }


        /// <summary>
        /// When set, IsSilverlightInitializerRequired always returns true, even for an otherwise
        /// plain property.
        /// </summary>
        internal bool FromExistingProperty { get; set; }


        protected string StandardDependencyPropertyModifiers
        {
            get { return "static readonly"; }
        }


        protected string DependencyPropertyKeySuffix
        {
            // The suffix is "Key" only for read-only properties. The update and key-field names
            // therefore point at the DependencyPropertyKey field exactly when SetValue needs the
            // key.
            get { return this.IsReadOnly ? "Key" : ""; }
        }


        protected string DependencyPropertyKeyFieldName
        {
            get { return this.FieldName + this.DependencyPropertyKeySuffix; }
        }


        protected string DependencyPropertyObserveName
        {
            // With a type prefix P and field name F this gives "P.F". Reads use this name, and
            // writes use DependencyPropertyUpdateName, which may add the "Key" suffix.
            get { return this.Parent.TypeNamePrefix + "." + this.FieldName; }
        }


        protected string DependencyPropertyUpdateName
        {
            // For a writable property this equals the observe name. For a read-only one it ends in
            // "Key", so generated SetValue calls pass the key field.
            get { return this.DependencyPropertyObserveName + this.DependencyPropertyKeySuffix; }
        }


        protected string ShimChangedAction
        {
            // This is the name of the private static method that the metadata registers whenever a
            // shim is used. The Silverlight and non-Silverlight shims share it and are kept apart
            // by their conditions.
            get { return this.ChangedAction + "Shim"; }
        }


        protected string SilverlightSubpropertyChangedAction
        {
            // This names the instance method that CreateSilverlightFreezableHelper generates. The
            // shim hooks it to the old and new values through SafeSubpropertyChanged.
            get { return this.GetActionName("SubpropertyChanged") + "_SL"; }
        }


        protected string SilverlightRevertingValueFieldName
        {
            // This names the bool instance field that the generated shim sets around a revert. It
            // is used only for non-attached properties.
            get { return PropertyFieldNamePrefix + this.AccessorName + "_RevertingDependencyPropertyChange_SL"; }
        }


        /// <summary>
        /// This is set by FreezableImplementer.ITarget.Prepare, and only to true for non-attached
        /// properties. It enables the frozen-state check, the subproperty notification and the
        /// Validation extension.
        /// </summary>
        internal bool IsParentFreezable { get; set; }


        protected bool IsPropertyFreezable
        {
            // Attached properties are never treated as freezable. Interface-typed properties count
            // as freezable alongside Freezable-derived types.
            get { return !this.Attached && (typeof(Freezable).IsAssignableFrom(this.Type) || this.Type.IsInterface); }
        }


        private bool IsSilverlightPropertyFreezeHelperRequired
        {
            // Freezable property types whose namespace starts with "System" need no per-property
            // freeze helper. This flag also decides whether Silverlight default values are wrapped
            // in SafeFreeze.
            get { return this.IsPropertyFreezable && !this.Type.Namespace.StartsWith("System"); }
        }


        private bool IsSilverlightStyleFreezeHelperRequired
        {
            // The style freeze step runs only when the owning type is styleable. It freezes a new
            // value only when the property has no local value.
            get { return this.IsSilverlightPropertyFreezeHelperRequired && this.Parent.IsStyleable; }
        }


        protected bool IsSilverlightFreezableHelperRequired
        {
            // Subproperty tracking is needed only if someone listens: either a changed handler
            // exists or the parent itself is freezable and must be told of nested changes.
            get { return this.IsPropertyFreezable && (this.Changed != Changed.None || this.IsParentFreezable); }
        }


        protected bool IsSilverlightRevertingValueFieldRequired
        {
            // The shim reverts to OldValue after a failed validation or a write to a frozen
            // parent. This field marks that revert so the re-entrant callback returns early.
            // Attached properties cannot add a field to an arbitrary target, so they never get
            // one.
            get { return !this.Attached && (this.Validate != Validate.None || this.IsParentFreezable); }
        }


        protected bool IsSilverlightMetadataHelperRequired
        {
            get
            {
                // Option flags need hand-written invalidation calls in Silverlight output, unless
                // the property is already limited to non-Silverlight builds.
                return !this.Condition.Equals(CompilationSymbol.NotSilverlight) &&
                       this.Options != FrameworkPropertyMetadataOptions.None;
            }
        }


        protected bool IsChangedCallbackShimRequired
        {
            // Static and None handlers are registered directly. Every other Changed kind, such as
            // Virtual, Instance or Parameterless, needs a static shim that forwards to an instance
            // method.
            get { return this.Changed != Changed.None && this.Changed != Changed.Static; }
        }


        protected bool IsSilverlightShimRequired
        {
            get
            {
                // Any of these conditions means the Silverlight registration goes through the shim
                // instead of passing handlers directly.
                return this.IsSilverlightMetadataHelperRequired ||
                       this.IsParentFreezable ||
                       this.IsSilverlightStyleFreezeHelperRequired ||
                       this.IsSilverlightFreezableHelperRequired ||
                       this.Coerce != Coerce.None ||
                       this.Validate != Validate.None;
            }
        }


        protected bool IsSilverlightInitializerRequired
        {
            get
            {
                // A property with no shim, no freezable helper, no key, no options and at most a
                // static handler needs a Silverlight initializer only when a Silverlight-specific
                // default value is declared.
                if (!this.IsSilverlightShimRequired && !this.FromExistingProperty && 
                    !this.IsSilverlightFreezableHelperRequired && !this.IsReadOnly && 
                    this.Options == FrameworkPropertyMetadataOptions.None && 
                    (this.Changed == Changed.None || this.Changed == Changed.Static))
                {
                    return DefaultValues.Any(v => v.Key.Equals(CompilationSymbol.Silverlight));
                }

                return true;
            }
        }


        protected bool AffectsParent
        {
            get
            {
                // Either parent flag makes Prepare import the VisualTreeHelper namespace. The
                // Silverlight option writer emits VisualTreeHelper.GetParent for these flags.
                return this.Flags(FrameworkPropertyMetadataOptions.AffectsParentMeasure) ||
                       this.Flags(FrameworkPropertyMetadataOptions.AffectsParentArrange);
            }
        }


        protected override IEnumerable<FieldMember> Fields
        {
            get
            {
                // For a generic owning type, every identifier field gets the suppression
                // attribute. Otherwise the attribute is the empty attribute.
                AttributeMember attr = (this.Parent.Type.IsGenericType
                                            ? AttributeMember.SuppressStaticMembersInGenericTypes
                                            : AttributeMember.EmptyAttribute);

                // A read-only property yields four fields. The non-Silverlight build gets a
                // private DependencyPropertyKey and a public identifier. The Silverlight build
                // gets a private "Key" field and an internal identifier, both typed
                // DependencyProperty. Only the non-Silverlight public field carries docs and the
                // attribute.
                if (this.IsReadOnly)
                {
                    yield return new FieldMember(this.DependencyPropertyKeyFieldName, this.dependencyPropertyKeyTypeName_)
                    {
                        Modifiers = "private " + this.StandardDependencyPropertyModifiers,
                        SpaceOutput = true,
                        Condition = CompilationSymbol.NotSilverlight.Append(this.Condition),
                    };

                    FieldMember field = new FieldMember(this.FieldName, this.FieldTypeName);
                    field.Doc = this.CreateFieldDoc();
                    field.Modifiers = this.FieldModifiers;
                    field.SpaceOutput = true;
                    field.Condition = CompilationSymbol.NotSilverlight.Append(this.Condition);
                    field.Attributes.Add(attr);
                    yield return field;

                    // In Silverlight output the "Key" field has the plain DependencyProperty type,
                    // so generated SetValue calls compile against the same update name in both
                    // builds.
                    field = new FieldMember(this.DependencyPropertyKeyFieldName, this.FieldTypeName);
                    field.Modifiers = "private " + this.StandardDependencyPropertyModifiers;
                    field.SpaceOutput = true;
                    field.Condition = CompilationSymbol.Silverlight.Append(this.Condition);
                    yield return field;

                    field = new FieldMember(this.FieldName, this.FieldTypeName);
                    field.Modifiers = "internal " + this.StandardDependencyPropertyModifiers;
                    field.SpaceOutput = true;
                    field.Condition = CompilationSymbol.Silverlight.Append(this.Condition);
                    yield return field;
                }
                else
                {
                    FieldMember field = new FieldMember(this.FieldName, this.FieldTypeName);
                    field.Doc = this.CreateFieldDoc();
                    field.Modifiers = this.FieldModifiers;
                    field.SpaceOutput = true;
                    // A writable property shares one identifier field across the Silverlight and
                    // WPF builds; Members gives it the property's own condition.
                    field.Condition = CompilationSymbol.None;
                    field.Attributes.Add(attr);
                    yield return field;
                }
            }
        }


        protected override AccessorMember Accessor
        {
            get
            {
                // Attached properties have no instance accessor. They get static Get/Set methods
                // from AttachedAccessors instead, and GetMembers skips a null accessor.
                if (this.Attached)
                {
                    return null;
                }

                // The getter casts GetValue on the observe name, and the setter calls SetValue on
                // the update name. The setter gets its own accessibility keyword only when
                // SetterAccessibility compares greater than Accessibility in enum order; otherwise
                // it inherits the property's.
                var member = new AccessorMember(this.AccessorName, this.TypeName)
                {
                    Doc = this.CreateAccessorDoc(),
                    Modifiers = this.AccessorModifiers,
                    ObserveMember = this.CreateAccessorBlock(
                        ObserveAccessorName, 
                        string.Format("return ({0})this.GetValue({1});",
                        this.TypeName, this.DependencyPropertyObserveName)),
                    UpdateMember = this.CreateAccessorBlock(
                        (this.SetterAccessibility > this.Accessibility ? GetAccessibilityValue(this.SetterAccessibility) + " " : "") + UpdateAccessorName,
                        string.Format("this.SetValue({0}, value);", 
                        this.DependencyPropertyUpdateName)),
                };

                // The Silverlight shim is built from Silverlight metadata, so it carries the
                // Silverlight condition. The freezable helper receives that metadata's
                // changed-handler string so both call the same target.
                if (this.IsSilverlightShimRequired)
                {
                    DependencyPropertyMetadata args = this.BuildRegistrationArguments(true);
                    MethodMember changeShim = this.CreateChangedCallbackShim(args);
                    member.Helpers.Add(changeShim);

                    if (this.IsSilverlightFreezableHelperRequired)
                    {
                        var freezableHelper = this.CreateSilverlightFreezableHelper(args.ChangedHandler);
                        member.Helpers.Add(freezableHelper);
                    }

                    // The reverting flag field is emitted only under the Silverlight condition,
                    // which matches the only shim that reads or writes it.
                    if (this.IsSilverlightRevertingValueFieldRequired)
                    {
                        string boolTypeName = this.Parent.TypeRepository.GetTypeName(typeof(bool));
                        var revertingValueField = new FieldMember(this.SilverlightRevertingValueFieldName, boolTypeName)
                        {
                            Condition = CompilationSymbol.Silverlight,
                        };

                        member.Helpers.Add(revertingValueField);
                    }
                }

                // The instance-forwarding shim is built from non-Silverlight metadata. If no
                // Silverlight shim exists, its condition is cleared so this one method serves both
                // builds. Otherwise it stays NotSilverlight, and the Silverlight shim of the same
                // name covers the other build.
                if (this.IsChangedCallbackShimRequired)
                {
                    DependencyPropertyMetadata metadata = this.BuildRegistrationArguments(false);
                    MethodMember changedMember = this.CreateChangedCallbackShim(metadata);

                    if (!this.IsSilverlightShimRequired)
                    {
                        changedMember.Condition = CompilationSymbol.None;
                    }

                    member.Helpers.Add(changedMember);

                    // Only Virtual adds the protected virtual handler method. Instance and
                    // Parameterless handlers are left for the owning type to provide.
                    if (this.Changed == Changed.Virtual)
                    {
                        MethodMember virtualChanged = this.CreateVirtualChangedMethod();
                        member.Helpers.Add(virtualChanged);
                    }
                }

                return member;
            }
        }


        /// <summary>
        /// This yields the static Get and Set methods and, when needed, the Silverlight shim. The
        /// final check runs only if enumeration reaches the end, after the members have already
        /// been yielded.
        /// </summary>
        protected IEnumerable<MethodMember> AttachedAccessors
        {
            get
            {
                if (!this.Attached)
                {
                    yield break;
                }

                yield return this.CreateAttachedAccessor(true);
                yield return this.CreateAttachedAccessor(false);

                if (this.IsSilverlightShimRequired)
                {
                    DependencyPropertyMetadata metadata = this.BuildRegistrationArguments(true);
                    yield return this.CreateChangedCallbackShim(metadata);
                }

                // Attached properties have no instance to forward to, so any Changed kind that
                // needs an instance shim must not be configured on them.
                Ensure.Satisfies(!this.IsChangedCallbackShimRequired, 
                    "{0} dependency property changed callbacks are not supported on attached properties.", this.Changed);
            }
        }


        protected DependencyProperty(PartialType parent, string name, string description)
            : base(parent, name, description)
        {
            // The repository supplies the names that generated code uses for these framework
            // types, and the constructor resolves them here.
            TypeRepository repo = this.Parent.TypeRepository;
            this.changeCallbackName_ = repo.GetTypeName(typeof(PropertyChangedCallback));
            this.coerceCallbackName_ = repo.GetTypeName(typeof(CoerceValueCallback));
            this.validateCallbackName_ = repo.GetTypeName(typeof(ValidateValueCallback));
            this.dependencyPropertyTypeName_ = repo.GetTypeName(typeof(DependencyProperty));
            this.dependencyPropertyKeyTypeName_ = repo.GetTypeName(typeof(DependencyPropertyKey));
        }


        public DependencyProperty<T> SetAttached(bool attached)
        {
            this.Attached = attached;
            return this;
        }


        public DependencyProperty<T> SetAttached(Type targetType)
        {
            this.AttachedTargetType = targetType;
            // Passing null turns attachment off and also resets AttachedTargetType to its
            // UIElement default.
            this.Attached = (targetType != null);
            return this;
        }


        [Category("Read-Only")]
        public DependencyProperty<T> SetReadOnly(bool readOnly)
        {
            // Read-only maps to a Private setter and writable to a Public one. Finer control is
            // available through SetSetterAccessibility.
            Accessibility accessibility = readOnly ? Accessibility.Private : Accessibility.Public;
            this.SetSetterAccessibility(accessibility);
            return this;
        }


        [Category("Read-Only")]
        public DependencyProperty<T> SetSetterAccessibility(Accessibility setterAccessibility)
        {
            this.SetterAccessibility = setterAccessibility;
            return this;
        }


        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DependencyProperty<T> SetOptions(FrameworkPropertyMetadataOptions options, string slOverride)
        {
            this.Options = options;
            this.SilverlightOptionsOverride = slOverride;
            return this;
        }


        [DefaultValue("None,AffectsMeasure,AffectsArrange,AffectsRender,AffectsParentMeasure,AffectsParentArrange")]
        public DependencyProperty<T> SetOptions(FrameworkPropertyMetadataOptions options)
        {
            // Without an override, the Silverlight shim writes invalidation calls from the flags
            // themselves.
            return this.SetOptions(options, null);
        }


        public DependencyProperty<T> SetCoerce(Coerce coerce)
        {
            this.Coerce = coerce;
            return this;
        }


        public virtual DependencyProperty<T> SetValidate(Validate validate)
        {
            this.Validate = validate;
            return this;
        }


        public DependencyProperty<T> SetChanged(Changed changed)
        {
            this.Changed = changed;

            // These instance-style kinds get the conventional handler name "On" plus
            // ChangedAction. Other kinds keep any earlier ChangedHandler, and when that is null
            // BuildRegistrationArguments falls back to ChangedAction.
            if (this.Changed == Changed.Virtual || this.Changed == Changed.Instance || this.Changed == Changed.Parameterless)
            {
                this.ChangedHandler = "On" + this.ChangedAction;
            }

            return this;
        }


        public DependencyProperty<T> SetCoerce(string coerceHandler)
        {
            // This makes the coerce kind Custom with the given handler. A dotted name such as
            // "Other.Coerce" is emitted without the owning type prefix.
            this.Coerce = Coerce.Custom;
            this.CoerceHandler = coerceHandler;
            return this;
        }


        public virtual DependencyProperty<T> SetValidate(string validateHandler)
        {
            this.Validate = Validate.Custom;
            this.ValidateHandler = validateHandler;
            return this;
        }


        public DependencyProperty<T> SetChanged(string changedHandler)
        {
            // A named handler is always treated as Static, so it is registered directly rather
            // than through an instance shim.
            this.Changed = Changed.Static;
            this.ChangedHandler = changedHandler;
            return this;
        }


        protected override IEnumerable<Member> GetMembers()
        {
            // Fields must come before initializers and accessors, because generated member code
            // refers to the identifier fields.
            foreach (FieldMember field in this.Fields)
            {
                yield return field;
            }

            foreach (InitializationMember initialization in this.Initializers)
            {
                yield return initialization;
            }

            AccessorMember accessor = this.Accessor;

            if (accessor != null)
            {
                // The property's attributes are attached to the CLR accessor. Attached properties
                // have no accessor, so they do not receive them here.
                accessor.AddAttributes(this.Attributes);
                yield return accessor;
            }

            foreach (MethodMember attached in this.AttachedAccessors)
            {
                yield return attached;
            }
        }


        public override void Prepare()
        {
            base.Prepare();

            // Namespaces are registered before generation so that the emitted VisualTreeHelper
            // call and the attached target type name resolve.
            if (this.AffectsParent)
            {
                this.Parent.TypeRepository.AddNamespace(typeof(VisualTreeHelper));
            }

            if (this.Attached)
            {
                this.Parent.TypeRepository.AddNamespace(this.AttachedTargetType);
            }
        }


        protected virtual Doc CreateFieldDoc()
        {
            // The summary and returns text refer to the accessor by a "P:" cref. For attached
            // properties, which have no real CLR property, a missing description switches the doc
            // to an include tag.
            string property = this.Attached ? "attached" : "dependency";
            string tag = Doc.GetDocTypeName(this.Parent.TypeFullName);

            Doc fieldDoc = this.CreateDoc(this.FieldName)
                .AddSummary("Identifies the <see cref='P:{0}.{1}'/> {2} property.", tag, this.AccessorName, property)
                .AddReturns("The identifier for the <see cref='P:{0}.{1}'/> {2} property.", tag, this.AccessorName, property);

            if (this.Attached && this.Description == null)
            {
                fieldDoc.UseIncludeTag().UseDocMembers(onlyDocMembers: false);
            }

            return fieldDoc;
        }


        protected virtual Doc CreateAccessorDoc()
        {
            // The summary reads "Gets" for read-only and "Gets or sets" otherwise. The exceptions
            // are derived from the configured Guards.
            string getsDesc = this.IsReadOnly ? "Gets {0}." : "Gets or sets {0}.";

            return this.CreateDoc()
                .AddSummary(getsDesc, this.Description)
                .AddExceptions(guards: this.Guards);
        }


        protected DependencyPropertyMetadata BuildRegistrationArguments(bool silverlight)
        {
            // Arguments are appended positionally, each tagged with the metadata kind it requires.
            // Order matters: default value, framework options, changed callback, then coerce.
            var result = new DependencyPropertyMetadata(this.Parent.TypeRepository, silverlight);

            string defaultValue = this.GetDefaultValueForMetadata(silverlight);
            result.AddMetadataArgument(defaultValue, DependencyPropertyMetadataKind.Base);

            if (this.IsParentFreezable)
            {
                result.UsedExtensions |= Extensions.Validation;
            }

            // The Freezable extension is needed when a freeze helper is emitted or when the
            // default value already calls SafeFreeze, for example after GetDefaultValueForMetadata
            // wrapped it.
            if (this.IsSilverlightStyleFreezeHelperRequired || 
                this.IsSilverlightFreezableHelperRequired || 
                defaultValue.Contains("SafeFreeze"))
            {
                result.UsedExtensions |= Extensions.Freezable;
            }

            // Framework option flags are passed as a metadata argument only in non-Silverlight
            // output. In Silverlight output the shim emulates them.
            if (!silverlight && this.Options != FrameworkPropertyMetadataOptions.None)
            {
                result.AddMetadataArgument(
                    this.Parent.TypeRepository.GetValueString(this.Options, false),
                    DependencyPropertyMetadataKind.Framework);
            }

            // A shim is used for the Silverlight build when any Silverlight helper is needed, and
            // in either build when the handler is instance-style. The shim delegate then takes the
            // changed-callback slot.
            bool useSilverlightShim = silverlight && this.IsSilverlightShimRequired;
            bool useInstanceShim = this.IsChangedCallbackShimRequired;
            bool useChangedCallbackShim = useSilverlightShim || useInstanceShim;

            if (useChangedCallbackShim)
            {
                string value = this.CreateCallbackString("new {0}({2}.{1})", this.changeCallbackName_, this.ShimChangedAction);
                result.AddMetadataArgument(value, DependencyPropertyMetadataKind.Base);
            }

            // This example assumes handler "OnFooChanged" and type prefix "Owner". For Static
            // without a shim the result is "new <callback type>(Owner.OnFooChanged)". For an
            // instance shim it is the bare "OnFooChanged", which the shim calls on the instance.
            // With only a coerce kind, the non-Silverlight result is a typed null that keeps the
            // coerce argument in its position.
            string changedCallbackFormat = null;

            if (useInstanceShim)
            {
                changedCallbackFormat = "{1}";
            }
            else if (this.Changed != Changed.None)
            {
                changedCallbackFormat = useSilverlightShim ? "{2}.{1}" : "new {0}({2}.{1})";
            }
            else if (this.Coerce != Coerce.None)
            {
                changedCallbackFormat = silverlight ? null : "({0})null";
            }

            result.ChangedHandler = this.CreateCallbackString(changedCallbackFormat, this.changeCallbackName_, this.ChangedHandler ?? this.ChangedAction);

            // When a shim is registered, the handler string is only recorded for the shim body to
            // call. Adding it as an argument as well would register two changed callbacks.
            if (!useChangedCallbackShim)
            {
                result.AddMetadataArgument(result.ChangedHandler, DependencyPropertyMetadataKind.Base);
            }

            string coerceFormat = null;
            if (this.Coerce == Coerce.Custom)
            {
                coerceFormat = silverlight ? "{2}.{1}" : "new {0}({2}.{1})";
            }
            else if (this.Coerce == Coerce.NonNegative)
            {
                coerceFormat = silverlight
                                   ? "DependencyPropertyCallbacks.CoerceNonNegative<{3}>"
                                   : "new {0}(DependencyPropertyCallbacks.CoerceNonNegative<{3}>)";

                result.UsedExtensions |= Extensions.DependencyProperties;
            }

            result.CoerceHandler = this.CreateCallbackString(coerceFormat, this.coerceCallbackName_, this.CoerceHandler ?? this.CoerceAction);

            // The coerce handler is registered only in non-Silverlight output. In the Silverlight
            // shim the same string is called directly, and that call is followed by SetValue.
            if (!silverlight)
            {
                result.AddMetadataArgument(result.CoerceHandler, DependencyPropertyMetadataKind.UI);
            }

            string validateFormat = null;
            if (this.Validate == Validate.Custom)
            {
                validateFormat = silverlight ? "{2}.{1}" : "new {0}({2}.{1})";
            }
            else if (this.Validate == Validate.Enum)
            {
                validateFormat = silverlight
                                     ? "DependencyPropertyCallbacks.IsValidEnum<{3}>"
                                     : "new {0}(DependencyPropertyCallbacks.IsValidEnum<{3}>)";
            }
            else if (this.Validate == Validate.NotNull)
            {
                validateFormat = silverlight
                                     ? "DependencyPropertyCallbacks.IsNotNull<{3}>"
                                     : "new {0}(DependencyPropertyCallbacks.IsNotNull<{3}>)";
            }

            // The validation handler is stored on the result but not appended as a metadata
            // argument here. In Silverlight output the shim invokes it and reverts on failure.
            result.ValidationHandler = this.CreateCallbackString(
                validateFormat, 
                this.validateCallbackName_, 
                this.ValidateHandler ?? this.ValidateAction);

            if (!string.IsNullOrEmpty(result.ValidationHandler))
            {
                result.UsedExtensions |= Extensions.DependencyProperties;

                if (silverlight)
                {
                    result.UsedExtensions |= Extensions.Validation;
                }
            }

            return result;
        }


        protected bool InitializeDefaultValueInConstructor(string defaultValue)
        {
            // This is true only for a read-only property whose default is a "new " expression. In
            // that case the metadata registers default(T) instead of the expression.
            return this.IsReadOnly && defaultValue != null && defaultValue.StartsWith("new ");
        }


        private bool Flags(FrameworkPropertyMetadataOptions option)
        {
            // All bits of the option must be set. A single-flag option is therefore matched
            // exactly against Options.
            return (this.Options & option) == option;
        }


        private string GetDefaultValueForMetadata(bool silverlight)
        {
            string defaultValue;

            // An unconditional default, keyed None, wins. Otherwise the Silverlight or
            // NotSilverlight entry is used, and if neither exists defaultValue stays null.
            if (!this.DefaultValues.TryGetValue(CompilationSymbol.None, out defaultValue))
            {
                CompilationSymbol symbol = silverlight ? CompilationSymbol.Silverlight : CompilationSymbol.NotSilverlight;
                this.DefaultValues.TryGetValue(symbol, out defaultValue);
            }

            string result;
            // This example uses TypeName "double". An empty default becomes "default(double)". "5"
            // becomes "(double)5". Defaults starting with "new " or the type name are kept as
            // written. A Silverlight default such as "new X()" on a type needing the freeze helper
            // becomes "(new X()).SafeFreeze()", unless the default is "null" or already calls
            // SafeFreeze.
            if (string.IsNullOrEmpty(defaultValue) || this.InitializeDefaultValueInConstructor(defaultValue))
            {
                result = "default(" + this.TypeName + ")";
            }
            else
            {
                if (defaultValue.StartsWith("new ") || defaultValue.StartsWith(this.TypeName))
                {
                    result = defaultValue;
                }
                else
                {
                    result = "(" + this.TypeName + ")" + defaultValue;
                }

                if (silverlight && this.IsSilverlightPropertyFreezeHelperRequired && 
                    defaultValue != "null" && !defaultValue.Contains("SafeFreeze("))
                {
                    result = "(" + result + ").SafeFreeze()";
                }
            }

            return result;
        }


        private string CreateCallbackString(string format, string callbackTypeName, string actionName)
        {
            if (format == null)
            {
                return null;
            }

            // A dotted action name is already qualified, so the type-prefix placeholder and its
            // dot are removed. With "new {0}({2}.{1})" and "Other.Handle", the result is "new
            // <callback type>(Other.Handle)".
            if (actionName.Contains('.'))
            {
                format = format.Replace("{2}.", "");
            }

            // The placeholders are {0} for the callback type name, {1} for the handler name, {2}
            // for the owning type prefix and {3} for the property type name, which the generic
            // helper callbacks use.
            return string.Format(format, callbackTypeName, actionName, this.Parent.TypeNamePrefix, this.TypeName);
        }


        private MethodMember CreateVirtualChangedMethod()
        {
            // The signature and XML docs of RangeBase.OnMinimumChanged serve as a template. Its
            // oldMinimum and newMinimum parameters become oldValue and newValue of the property
            // type. References to RangeBase.Minimum in the docs are rewritten to this property.
            MethodInfo member = typeof(RangeBase).GetMethod("OnMinimumChanged", BindingFlags.Instance | BindingFlags.NonPublic);
            string documentedMember = member.DeclaringType.FullName + ".Minimum";
            string typeNamePrefix = Doc.GetDocTypeName(this.Parent.TypeNamePrefix, showNumberedGenericArguments: null);

            IEnumerable<ParameterMember> parameters = MethodMember.GetParameters(member, (name, type, description) =>
                {
                    var parameter = this.CreateParameter(name.Replace("Minimum", "Value"), this.TypeName, description);
                    parameter.Doc.AddReplacement(documentedMember, "{0}.{1}", typeNamePrefix, this.AccessorName);
                    return parameter;
                });

            XElement virtualMethodDoc = XmlDocumentation.GetDocMember(member);

            Doc doc = this.CreateDoc()
                .AddReplacement(documentedMember, "{0}.{1}", typeNamePrefix, this.AccessorName)
                .AddDocElements(XmlDocumentation.FilterElements(virtualMethodDoc, "param"));

            // A parameterless method with the same name and a null body is added as a helper. The
            // generated virtual method forwards to it.
            MethodMember emptyChanged = new MethodMember(this.ChangedHandler, "void", null);

            BlockMember block = new BlockMember(this.ChangedHandler, writer =>
            {
                // Call empty OnChanged handler.
                writer.WriteLine("this.{0}();", this.ChangedHandler);
            });

            // The generated method is protected virtual with old and new typed values, and its
            // body only calls the parameterless overload.
            MethodMember result = new MethodMember(this.ChangedHandler, "void", block)
            {
                Modifiers = "protected virtual",
                Doc = doc,
                Helpers =
                {
                    emptyChanged,
                },
            };

            return result.AddParameters(parameters);
        }


        private MethodMember CreateChangedCallbackShim(DependencyPropertyMetadata args)
        {
            // The shim copies the parameter list of PropertyChangedCallback.Invoke: first the
            // changed object, then the change args. Docs are removed, since the shim is private.
            MethodInfo source = typeof(PropertyChangedCallback).GetMethod("Invoke");
            ParameterMember[] parameters = MethodMember
                .GetParameters(source, (name, type, description) =>
                {
                    var p = this.CreateParameter(name, type, "empty description of " + name);
                    p.Doc = null;
                    return p;
                })
                .ToArray();

            string objectName = parameters[0].Name;
            string changedArgsName = parameters[1].Name;
            // An attached shim works on the object parameter directly. An instance shim first
            // casts it to the owning type in a local named "self", which every later step refers
            // to.
            string targetName = this.Attached ? objectName : "self";

            BlockMember block = new BlockMember(this.ShimChangedAction, writer =>
            {
                // This example uses a non-attached Silverlight shim with Enum validation and a
                // Static handler. The output is the cast, a guard returning while reverting,
                // "object value = e.NewValue", the validation call with revert and guard, and
                // finally "Handler(self, e)". Blank lines go after the reverting guard and after
                // validation.
                bool useEmptyEndOfMethod = !this.Attached;

                bool silverlightCoerceNoOps = args.Silverlight && args.CoerceHandler != null;
                bool silverlightValidationNoOps = args.Silverlight && args.ValidationHandler != null;
                // Unlike the other flags, this one does not depend on Silverlight. The changed
                // handler is forwarded by both shims.
                bool silverlightChangedNoOps = args.ChangedHandler != null;

                bool silverlightRevertField = args.Silverlight && this.IsSilverlightRevertingValueFieldRequired;
                bool silverlightFreezableHelper = args.Silverlight && this.IsSilverlightFreezableHelperRequired;
                bool silverlightStyleFreezerHelper = args.Silverlight && this.IsSilverlightStyleFreezeHelperRequired;
                bool silverlightIsParentFreezable = args.Silverlight && this.IsParentFreezable;
                bool silverlightProvideFrameworkMetadataFlags = args.Silverlight && this.IsSilverlightMetadataHelperRequired;

                // The reverting flag is raised around SetValue with the old value. The nested
                // change notification then hits the early return instead of rerunning validation
                // or handlers.
                Action revert = () =>
                {
                    if (!this.Attached)
                    {
                        writer.WriteLine("{0}.{1} = true;", targetName, this.SilverlightRevertingValueFieldName);
                    }

                    writer.WriteLine("{0}.SetValue({1}, {2}.OldValue);", targetName, this.DependencyPropertyUpdateName, changedArgsName);

                    if (!this.Attached)
                    {
                        writer.WriteLine("{0}.{1} = false;", targetName, this.SilverlightRevertingValueFieldName);
                    }
                };

                Action writeCast = () =>
                {
                    writer.WriteLine("{0} {1} = ({0}){2};", this.Parent.TypeName, targetName, objectName);
                };

                Action dontChangeWhileReverting = () =>
                {
                    writer.WriteLine("if ({0}.{1})", targetName, this.SilverlightRevertingValueFieldName);
                    using (Enclose.Indent(writer))
                    {
                        writer.WriteLine("return;");
                    }
                };

                Action assertNotReadOnly = () =>
                {
                    writer.WriteLine("if ({0}.IsFrozen)", targetName);
                    using (Enclose.Braces(writer))
                    {
                        revert();
                        // The frozen check first restores the old value and then emits a guard
                        // whose condition is always false. The message names the frozen object.
                        writer.WriteLine("{0}.GuardValue(\"this\").Satisfies(false, \"Cannot set a property on object '{{0}}' because it is in a read-only state.\", {0});", targetName);
                    }
                };

                Action getNewValue = () =>
                {
                    writer.WriteLine("object value = {0}.NewValue;", changedArgsName);
                };

                Action coerce = () =>
                {
                    // If coercion changes the value, the shim writes the coerced value and stops.
                    // The nested notification then reruns this shim with the coerced value, so
                    // validation and handlers see only coerced values.
                    writer.WriteLine("object coercedValue = {0}({1}, value);", args.CoerceHandler, objectName);
                    writer.WriteLine("if (!object.Equals(coercedValue, value))");
                    using (Enclose.Braces(writer))
                    {
                        writer.WriteLine("{0}.SetValue({1}, coercedValue);", targetName, this.DependencyPropertyUpdateName);
                        writer.WriteLine("return;");
                    }
                };

                Action validate = () =>
                {
                    writer.WriteLine("bool isValid = {0}(value);", args.ValidationHandler);
                    writer.WriteLine("if (!isValid)");
                    using (Enclose.Braces(writer))
                    {
                        revert();
                        writer.WriteLine("value.GuardParam(\"value\").Satisfies(false, \"'{{0}}' is not a valid value for property '{0}'.\", value);", this.AccessorName);
                    }
                };

                Action freeze = () =>
                {
                    // The "self" name is fixed here. This step is enabled only when the property
                    // is freezable, which excludes attached properties. The new value is frozen
                    // only when no local value is set, so values from styles are frozen.
                    writer.WriteLine("object localValue = self.ReadLocalValue({0});", this.FieldName);
                    writer.WriteLine("if (object.ReferenceEquals(localValue, DependencyProperty.UnsetValue))");
                    using (Enclose.Indent(writer))
                    {
                        writer.WriteLine("{0}.NewValue.SafeFreeze();", changedArgsName);
                    }
                };

                Action attachSubpropertyChanged = () =>
                {
                    // The subproperty callback is detached from the old value and attached to the
                    // new one, so nested changes in the current value reach the generated helper.
                    writer.WriteLine("{0}.OldValue.SafeSubpropertyChanged({1}.{2}, false);", changedArgsName, targetName, this.SilverlightSubpropertyChangedAction);
                    writer.WriteLine("{0}.NewValue.SafeSubpropertyChanged({1}.{2}, true);", changedArgsName, targetName, this.SilverlightSubpropertyChangedAction);
                };

                var invokeChanged = new Action(() =>
                {
                    // Parameterless handlers are called with no arguments. Instance shims pass old
                    // and new values cast to the property type. Any other handler receives the
                    // target and the raw change args.
                    if (this.Changed == Changed.Parameterless)
                    {
                        writer.WriteLine("{0}.{1}();", targetName, args.ChangedHandler);
                    }
                    else if (this.IsChangedCallbackShimRequired)
                    {
                        writer.WriteLine("{0}.{1}(({2}){3}.OldValue, ({2}){3}.NewValue);", targetName, args.ChangedHandler, this.TypeName, changedArgsName);
                    }
                    else
                    {
                        writer.WriteLine("{0}({1}, {2});", args.ChangedHandler, targetName, changedArgsName);
                    }
                });

                Action subpropertyChanged = () =>
                {
                    writer.WriteLine("{0}.OnSubpropertyChanged();", targetName);
                };

                Action metadataOptions = () =>
                {
                    if (this.SilverlightOptionsOverride != null)
                    {
                        writer.WriteLine("{0}({1}, {2});", this.SilverlightOptionsOverride, targetName, changedArgsName);
                    }
                    else
                    {
                        this.WriteSilverlightMetadataOptions(writer, targetName);
                    }
                };

                // Order is significant. The cast comes first, then the reverting guard and frozen
                // check, then coerce before validate, then freezing and subscription, and last the
                // handler, the parent notification and the layout invalidation.
                var invokes = new[]
                {
                    new { Write = writeCast,            Enable = useEmptyEndOfMethod,                                   Separate = false },
                    new { Write = dontChangeWhileReverting, Enable = silverlightRevertField,                            Separate = true },
                    new { Write = assertNotReadOnly,    Enable = silverlightIsParentFreezable,                          Separate = true },
                    new { Write = getNewValue,          Enable = silverlightCoerceNoOps || silverlightValidationNoOps,  Separate = false },
                    new { Write = coerce,               Enable = silverlightCoerceNoOps,                                Separate = true },
                    new { Write = validate,             Enable = silverlightValidationNoOps,                            Separate = true },
                    new { Write = freeze,               Enable = silverlightStyleFreezerHelper,                         Separate = true },
                    new { Write = attachSubpropertyChanged, Enable = silverlightFreezableHelper,                        Separate = true },
                    new { Write = invokeChanged,        Enable = silverlightChangedNoOps,                               Separate = false },
                    new { Write = subpropertyChanged,   Enable = silverlightIsParentFreezable,                          Separate = false },
                    new { Write = metadataOptions,      Enable = silverlightProvideFrameworkMetadataFlags,              Separate = false },
                };

                // A blank line is written before a step only when the previously written step
                // asked for separation. Disabled steps neither write anything nor reset this.
                bool separate = false;
                foreach (var invoke in invokes)
                {
                    if (invoke.Enable)
                    {
                        if (separate)
                        {
                            writer.WriteLine();
                        }

                        separate = invoke.Separate;
                        invoke.Write();
                    }
                }
            });

            var result = new MethodMember(this.ShimChangedAction, "void", block)
            {
                Modifiers = "private static",
                Condition = (args.Silverlight ? CompilationSymbol.Silverlight : CompilationSymbol.NotSilverlight),
            };

            return result.AddParameters(parameters);
        }


        private MethodMember CreateSilverlightFreezableHelper(string changedHandler)
        {
            // The helper uses the EventHandler signature because it is hooked up through
            // SafeSubpropertyChanged on the old and new values.
            MethodInfo source = typeof(EventHandler).GetMethod("Invoke");
            ParameterMember[] parameters = MethodMember.GetParameters(source, (name, type, description) =>
                {
                    var p = this.CreateParameter(name, type, "empty description of " + name);
                    p.Doc = null;
                    return p;
                })
                .ToArray();

            var callbackBlock = new BlockMember(this.SilverlightSubpropertyChangedAction, writer =>
            {
                if (this.Changed == Changed.Parameterless)
                {
                    writer.WriteLine("this.{0}();", changedHandler);
                }
                else if (this.IsChangedCallbackShimRequired)
                {
                    // A nested change leaves the property value itself unchanged, so the same
                    // value is passed as both old and new. A static handler gets null change args.
                    writer.WriteLine("{0} value = this.{1};", this.TypeName, this.AccessorName);
                    writer.WriteLine("this.{0}(value, value);",  changedHandler);
                }
                else if (changedHandler != null)
                {
                    writer.WriteLine("{0}(this, null);", changedHandler);
                }

                // A freezable parent also reports the nested change upward through its own
                // OnSubpropertyChanged.
                if (this.IsParentFreezable)
                {
                    writer.WriteLine("this.OnSubpropertyChanged();");
                }
            });

            MethodMember result = new MethodMember(this.SilverlightSubpropertyChangedAction, "void", callbackBlock)
            {
                Modifiers = "private",
                Condition = CompilationSymbol.Silverlight,
            };

            return result.AddParameters(parameters);
        }


        private void WriteSilverlightMetadataOptions(ICodeWriter writer, string targetName)
        {
            // Each enum value is checked against Options. A flag that is not set gives a masked
            // value matching no case, and None masks to zero, which also matches none. Any set
            // flag without a Silverlight equivalent throws. Each local is declared once, however
            // many flags use it.
            var declaredLocals = new HashSet<string>();
            // This example uses targetName "self" and Options of AffectsMeasure and
            // AffectsParentArrange. It writes "self.InvalidateMeasure();", then declares parent
            // from VisualTreeHelper.GetParent(self), checks it for null and writes "
            // parent.InvalidateArrange();".
            foreach (FrameworkPropertyMetadataOptions option in Enum.GetValues(typeof(FrameworkPropertyMetadataOptions)))
            {
                bool parent = false;
                string callback = null;

                switch (this.Options & option)
                {
                    case FrameworkPropertyMetadataOptions.AffectsParentMeasure:
                        parent = true;
                        callback = "InvalidateMeasure";
                        break;
                    case FrameworkPropertyMetadataOptions.AffectsMeasure:
                        callback = "InvalidateMeasure";
                        break;

                    case FrameworkPropertyMetadataOptions.AffectsParentArrange:
                        parent = true;
                        callback = "InvalidateArrange";
                        break;
                    case FrameworkPropertyMetadataOptions.AffectsArrange:
                        callback = "InvalidateArrange";
                        break;

                    case FrameworkPropertyMetadataOptions.AffectsRender:
                        callback = "InvalidateRender";
                        break;

                    case FrameworkPropertyMetadataOptions.Inherits:
                    case FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior:
                    case FrameworkPropertyMetadataOptions.NotDataBindable:
                    case FrameworkPropertyMetadataOptions.BindsTwoWayByDefault:
                    case FrameworkPropertyMetadataOptions.Journal:
                    case FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender:
                        throw new NotSupportedException(string.Format(
                            "{0} metadata flag value is not supported in silverlight.", option));
                }

                if (callback != null)
                {
                    // The leading spaces in "    parent" and "    target" indent the call under
                    // the preceding null check. A non-attached, non-parent call goes straight to
                    // the cast target.
                    string invocationTarget = parent ? "    parent" : (this.Attached ? "    target" : targetName);
                    if (parent)
                    {
                        if (declaredLocals.Add("parent"))
                            writer.WriteLine("UIElement parent = VisualTreeHelper.GetParent({0}) as UIElement;", targetName);
                        writer.WriteLine("if (!object.ReferenceEquals(parent, null))");
                    }
                    else if (this.Attached)
                    {
                        // An attached target is only a DependencyObject, so it is cast with "as
                        // UIElement" and null-checked before each invalidation.
                        if (declaredLocals.Add("target"))
                            writer.WriteLine("UIElement target = {0} as UIElement;", targetName);
                        writer.WriteLine("if (!object.ReferenceEquals(target, null))");
                    }

                    writer.WriteLine("{0}.{1}();", invocationTarget, callback);
                }
            }
        }


        private MethodMember CreateAttachedAccessor(bool getAccessor)
        {
            string returnTypeName = getAccessor ? this.TypeName : "void";
            string verb = getAccessor ? "Get" : "Set";
            string memberName = verb + this.AccessorName;
            // The getter always uses the accessor modifiers. A read-only setter instead uses only
            // the setter's accessibility keyword. "static" is appended later.
            string modifiers = (getAccessor || !this.IsReadOnly ? this.AccessorModifiers : GetAccessibilityValue(this.SetterAccessibility)) + " ";

            Type dock = typeof(DockPanel);
            Type dockPropertyType = typeof(Dock);
            string dockPropertyName = dockPropertyType.Name;

            // DockPanel.GetDock and SetDock serve as the template for the parameter list and docs
            // of the generated static Get and Set methods.
            MethodInfo member = dock.GetMethod(verb + dockPropertyName);

            IEnumerable<ParameterMember> parameters = MethodMember.GetParameters(member, (name, type, description) =>
                {
                    // The Dock-typed parameter becomes "value" of the property type. Every other
                    // parameter, namely the element, takes AttachedTargetType.
                    if (type == dockPropertyType)
                    {
                        name = "value";
                        type = this.Type;
                    }
                    else
                    {
                        type = this.AttachedTargetType;
                    }

                    var p = this.CreateParameter(name, type, description);
                    // References to the Dock type in the parameter docs are rewritten to the
                    // property type.
                    p.Doc.AddReplacement(dockPropertyType.FullName + '"', "{0}\"", Doc.GetDocTypeName(TypeName, showNumberedGenericArguments: null));
                    
                    return p;
                });
            // The element comes first in both template methods. Its name is used in the generated
            // body and in the null guard.
            ParameterMember elementParameter = parameters.First();

            string elementName = elementParameter.Name;
            string callName = getAccessor ? this.DependencyPropertyObserveName : this.DependencyPropertyUpdateName;
            // For "Row" this yields "return (T)element.GetValue(<observe name>);" in GetRow and
            // "element.SetValue(<update name>, value);" in SetRow, so a read-only setter writes
            // through the key.
            string format = getAccessor ? "return ({0}){1}.GetValue({2});" : "{1}.SetValue({2}, value);";

            BlockMember block = new BlockMember(memberName, string.Format(format, this.TypeName, elementName, callName));
            // The target is guarded against null, with the exception always described since only doc
            // members are written, before GetValue or SetValue is called on it.
            block.AddGuards(Guard.NotNull(this.CreateDoc(), elementParameter.Name, forceDescription: true));

            XElement docMember = XmlDocumentation.GetDocMember(member);

            Doc doc = this.CreateDoc()
                .AddReplacement(dock.FullName + "." + dockPropertyName, "P:{0}.{1}", Doc.GetDocTypeName(this.Parent.TypeFullName), this.AccessorName)
                .AddDocElements(XmlDocumentation.FilterElements(docMember, "param"))
                .UseDocMembers(onlyDocMembers: true);

            if (this.Description != null)
            {
                // When a description exists it is added as a remark, for example "Gets the row."
                // or "Sets the row.".
                doc.AddDocElement("remarks", "{0}s {1}.", verb, this.Description);
            }

            MethodMember result = new MethodMember(memberName, returnTypeName, block)
            {
                Doc = doc,
                Modifiers = modifiers + "static",
            };

            return result.AddParameters(parameters);
        }


        #region FreezableTarget Members

        bool FreezableImplementer.ITarget.Freezable
        {
            // The freezable implementer asks this to decide whether the property value takes part
            // in freezing.
            get { return this.IsPropertyFreezable; }
        }


        string FreezableImplementer.ITarget.PropertyName
        {
            get { return this.AccessorName; }
        }


        void FreezableImplementer.ITarget.Prepare(FreezableImplementer implementer)
        {
            // Attached properties never count their owner as freezable, so none of the
            // parent-freezable helpers are generated for them.
            this.IsParentFreezable = !this.Attached;
        }

        #endregion
    }
}
