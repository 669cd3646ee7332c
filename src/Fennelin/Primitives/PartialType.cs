/*
 * Generates C# source for a partial class or struct that augments or derives from a reflected WPF
 * type. Callers configure an instance through fluent methods that add implementers (properties,
 * events, interfaces, template parts) and settings. Run then prepares each implementer, gathers
 * their members plus an optional DefaultStyleKey metadata override, adds needed sub-namespaces,
 * and writes usings, namespace, attributes, the type header with its base and interface list, and
 * the body. The nested PartialTypeMembers sorts members into ordered buckets and builds a static
 * constructor, instance constructors and OnApplyTemplate from initializer members, each calling a
 * hook method it also adds. TypeRepository collects namespaces as a side effect of type tests and
 * name lookups, so anything recorded after WriteUsingDeclarations misses the using list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Fennelin.Primitives.Implementers;
using Fennelin.Primitives.Members;

namespace Fennelin.Primitives
{
    public sealed class PartialType
    {
        /// <summary>
        /// Text per insertion point, filled by InsertText and written verbatim by WriteInsertion;
        /// repeated inserts at one point are concatenated in call order.
        /// </summary>
        private readonly Dictionary<InsertionPoint, string> insertedText_ = new Dictionary<InsertionPoint, string>();
        /// <summary>
        /// Attributes for the generated static constructor; they only appear if type-scoped
        /// initializers cause that constructor to be generated.
        /// </summary>
        private readonly List<AttributeMember> cctorAttributes_ = new List<AttributeMember>();
        /// <summary>
        /// Attributes for the generated full instance constructor only; the from-values constructor
        /// built in PopulateLists does not receive them.
        /// </summary>
        private readonly List<AttributeMember> ctorAttributes_ = new List<AttributeMember>();
        /// <summary>
        /// Implementers in the order added; GetMembers keeps this order, so it decides member order
        /// within each output bucket.
        /// </summary>
        private readonly List<IImplementer> implementers_ = new List<IImplementer>();
        /// <summary>
        /// Records namespaces used by the generated code; its contents become the using
        /// declarations.
        /// </summary>
        private readonly TypeRepository typeRepository_ = new TypeRepository();
        private readonly string kind_;
        private readonly Type type_;
        private readonly string typeName_;
        private readonly string typeFullName_;
        private readonly string typeNamespace_;
        private readonly string simpleTypeName_;
        private readonly string docTypeName_;
        /// <summary>
        /// True when Type has a property whose name equals TypeName; TypeNamePrefix then switches
        /// to the namespace-qualified name so a static call qualified by the type name does not
        /// bind to that property.
        /// </summary>
        private readonly bool useFullNamePrefix_;
        /// <summary>
        /// True only when a base type was passed explicitly, which makes the generated header name
        /// BaseTypeName after the colon.
        /// </summary>
        private readonly bool isDerivedType_;
        private readonly Type baseType_;
        private readonly string baseTypeName_;
        /// <summary>
        /// Base name substituted under the Silverlight symbol; null means no alias is written in
        /// RunCore.
        /// </summary>
        private readonly string silverlightBaseTypeName_;


        /// <summary>
        /// Every public constructor funnels here. A null derivedTypeName means the reflected type's
        /// own name is used; a null baseType means Type.BaseType is taken as the base.
        /// </summary>
        private PartialType( string derivedTypeName, Type type, Type baseType, string silverlightBaseTypeName )
        {
            Ensure.NotNull( type );
            // Interfaces, enums used as classes or other kinds are rejected before any state is
            // set.
            Ensure.Satisfies( type.IsClass || type.IsValueType, "Can only generate code for class and struct types." );

            type_ = type;
            // Kind is written directly into the header as "partial class" or "partial struct".
            kind_ = type.IsClass ? "class" : "struct";
            isDerivedType_ = baseType != null;

            // An explicit name keeps any generic argument list in TypeName but strips it for
            // SimpleTypeName, which names constructors. Example: "Foo<T>" gives TypeName "Foo<T>"
            // and SimpleTypeName "Foo".
            if ( !String.IsNullOrEmpty( derivedTypeName ) )
            {
                typeName_ = derivedTypeName;
                int genericArgumentsIndex = derivedTypeName.IndexOf( '<' );

                // Requiring an index above zero leaves a name that starts with '<' uncut.
                if ( genericArgumentsIndex > 0 )
                    derivedTypeName = derivedTypeName.Substring( 0, genericArgumentsIndex );

                simpleTypeName_ = derivedTypeName;
            }
            else
            {
                // Without an explicit name both names come from the reflected type through
                // TypeRepository.
                typeName_ = TypeRepository.GetTypeName( type );
                simpleTypeName_ = TypeRepository.GetSimpleTypeName( type );
            }

            typeNamespace_ = TypeRepository.GetTypeNamespace( type );
            // Example: namespace "App.Controls" and name "Foo<T>" give "App.Controls.Foo<T>".
            typeFullName_ = typeNamespace_ + "." + typeName_;
            docTypeName_ = Doc.GetDocTypeName( typeName_, true );
            // An explicit base type wins; otherwise the reflected type's own base class is used.
            baseType_ = baseType ?? type.BaseType;
            baseTypeName_ = TypeRepository.GetTypeName( baseType_ );

            // An explicit Silverlight name wins; otherwise a Freezable base maps to
            // DependencyObject and a FrameworkContentElement base maps to FrameworkElement. Any
            // other base leaves this null.
            silverlightBaseTypeName_ = silverlightBaseTypeName ??
                ( baseType_ == typeof(Freezable) ? TypeRepository.GetTypeName( typeof(DependencyObject) ) : null ) ??
                ( baseType_ == typeof(FrameworkContentElement) ? TypeRepository.GetTypeName( typeof(FrameworkElement) ) : null );

            // Defaults derived from the reflected type; the fluent setters can replace them before
            // Run.
            IsSealed = Type.IsSealed;
            ConstructorAccessibility = Type.IsAbstract ? Accessibility.Protected : Accessibility.Public;
            // Abstract types and Panel-derived types default to not overriding DefaultStyleKey.
            OverrideDefaultStyleKey = !Type.IsAbstract && !typeof(Panel).IsAssignableFrom(Type);

            // GetProperty looks up a public property by name, so only a public property with the
            // type's name switches the prefix.
            useFullNamePrefix_ = Type.GetProperty( TypeName ) != null;

            // IsFreezable tests BaseType and, on a match, also records the Freezable namespace.
            // The implementer is added first, so its members precede those of implementers added
            // later.
            if ( IsFreezable )
            {
                // Only a base that is exactly Freezable makes the implementer declare its members;
                // a base deeper in the Freezable hierarchy leaves DeclareMembers false.
                bool inheritsMembers = BaseType != typeof(Freezable);
                Implementers.Add( new FreezableImplementer( this ) { DeclareMembers = !inheritsMembers } );
            }
        }


        /// <summary>
        /// Constructs a <see cref="PartialType"/> for augmenting an existing type.
        /// </summary>
        /// <param name="type"><see cref="Type"/> to augment.</param>
        public PartialType( Type type )
            : this( null, type, null, null )
        {
        }


        /// <summary>
        /// Constructs a <see cref="PartialType"/> for declaring a new type.
        /// </summary>
        /// <param name="name">Name of the type to declare.</param>
        /// <param name="baseType"><see cref="Type"/> of the base class of the new type.</param>
        /// <remarks>
        /// <para>
        /// This constructor should be used when creating a brand new type (i.e., it is not representing
        /// processing an existing code file).
        /// </para>
        /// </remarks>
        public PartialType( string name, Type baseType )
            : this( name, baseType, baseType, null )
        {
            // Because baseType is also passed as the type, namespace, sealing and abstractness
            // come from the base type while TypeName comes from name, and IsDerivedType is true.
            Ensure.NotNull( name );
        }


        /// <summary>
        /// <see cref="Type"/> describing the original clr type that will be augmented by code-generation.
        /// </summary>
        /// <param name="type"><see cref="Type"/> to augment.</param>
        /// <param name="baseType"><see cref="Type"/> of the intended base class of the augmented type.</param>
        /// <remarks>
        /// This constructor should be used when augmenting an existing type.
        /// </remarks>
        public PartialType( Type type, Type baseType )
            : this( null, type, baseType, null )
        {
            // Augmenting with an explicit base requires that base; a type naming itself as its
            // base is rejected with the type in the message.
            Ensure.NotNull( baseType );
            Ensure.ArgSatisfies( type != baseType, "baseType", "Cannot use {0} as its own base type.", type );
        }


        /// <summary>
        /// <see cref="Type"/> describing the original clr type that will be augmented by code-generation.
        /// </summary>
        /// <param name="type"><see cref="Type"/> to augment.</param>
        /// <param name="baseType"><see cref="Type"/> of the intended base class of the augmented type.</param>
        /// <param name="silverlightBaseTypeName">Qualified type name of the type that replaces <paramref name="baseType"/> when building with Silverlight.</param>
        public PartialType( Type type, Type baseType, string silverlightBaseTypeName )
            : this( null, type, baseType, silverlightBaseTypeName )
        {
            // Both the base type and its Silverlight replacement name must be given for this
            // overload.
            Ensure.ArgSatisfies( type != baseType, "baseType", "Cannot use {0} as its own base type.", type );
            Ensure.NotNull( baseType, silverlightBaseTypeName );
        }


        /// <summary>
        /// If the generated type is to be sealed set this to <c>true</c>.
        /// </summary>
        /// <param name="isSealed"><c>true</c> if the type is sealed; otherwise, <c>false</c>.</param>
        /// <remarks>
        /// The default is to match the value from the <see cref="Type"/> specified in the constructor.
        /// </remarks>
        public PartialType SetIsSealed( bool isSealed )
        {
            // Setters return this so configuration calls can be chained before Run.
            IsSealed = isSealed;
            return this;
        }


        /// <summary>
        /// PopulateLists lowercases the enum name to form the modifier, so Accessibility.Protected
        /// becomes "protected" on both generated instance constructors.
        /// </summary>
        public PartialType SetConstructorAccessibility( Accessibility constructorAccessibility )
        {
            ConstructorAccessibility = constructorAccessibility;
            return this;
        }


        /// <summary>
        /// The flag picks which list receives the SuppressMessage attribute; the static list is
        /// used only when a static constructor is generated.
        /// </summary>
        public PartialType AddConstructorSuppressionAttribute( string category, string id, string justification, bool staticConstructor )
        {
            var attributes = staticConstructor ? cctorAttributes_ : ctorAttributes_;
            attributes.Add( AttributeMember.SuppressMessage( category, id, justification ) );
            return this;
        }


        /// <summary>
        /// Indicates whether DefaultStyleKey should be overridden for FrameworkElement types.
        /// </summary>
        /// <remarks>
        /// Set this to <c>true</c> if the default style resource key for the <see cref="Type"/> doesn't
        /// match <see cref="Type"/> or <see cref="Type"/>'s base type.  The default is <c>true</c> if the
        /// type is not abstract and is <b>not</b> a <see cref="Panel"/> type.
        /// </remarks>
        public PartialType SetOverrideDefaultStyleKey( bool overrideDefaultStyleKey )
        {
            OverrideDefaultStyleKey = overrideDefaultStyleKey;
            return this;
        }


        /// <summary>
        /// Adds a namespace for the specified <see cref="Type"/> if it is not already present.
        /// </summary>
        /// <param name="type"><see cref="Type"/> to add the namespace for.</param>
        public PartialType AddNamespace( Type type )
        {
            // Recording the namespace here puts it in the using list written by
            // WriteUsingDeclarations.
            TypeRepository.AddNamespace( type );
            return this;
        }


        /// <summary>
        /// Adds a namespace if it is not already present.
        /// </summary>
        /// <param name="nmspace">Namespace to add.</param>
        public PartialType AddNamespace( string nmspace )
        {
            TypeRepository.AddNamespace( nmspace );
            return this;
        }


        /// <summary>
        /// No separator is added between inserts: inserting "A" then "B" at the same point writes
        /// "AB".
        /// </summary>
        public PartialType InsertText( InsertionPoint location, string text )
        {
            if ( !insertedText_.ContainsKey( location ) )
                insertedText_.Add( location, "" );

            insertedText_[ location ] += text;

            return this;
        }


        /// <summary>
        /// DisplayName, Category and Description are System.ComponentModel metadata on the method;
        /// nothing in this type reads them.
        /// </summary>
        [DisplayName( "Constant Property" )]
        [Category( "Properties" )]
        [Description( "Gets {0}." )]
        public PartialType AddConstantProperty<T>( string name, string description, T value, Action<ConstantProperty<T>> configure = null )
        {
            // Every Add method builds its implementer with this instance as owner and hands it to
            // AddImplementer, which runs configure before storing it.
            return AddImplementer( new ConstantProperty<T>( this, name, description, value ), configure );
        }


        public PartialType AddConstantProperty<T>( string name, T value, Action<ConstantProperty<T>> configure = null )
        {
            // Convenience overload passing a null description to the full overload.
            return AddConstantProperty<T>( name, null, value, configure );
        }


        [DisplayName( "Immutable Property" )]
        [Description( "Gets {0}." )]
        [Category( "Properties" )]
        public PartialType AddImmutableProperty<T>( string name, string description, Action<ImmutableProperty<T>> configure = null )
        {
            // The implementer is created without a value; anything else comes through configure.
            return AddImplementer( new ImmutableProperty<T>( this, name, description ), configure );
        }


        public PartialType AddImmutableProperty<T>( string name, Action<ImmutableProperty<T>> configure = null )
        {
            return AddImmutableProperty<T>( name, null, configure );
        }


        [Description( "Gets or sets {0}." )]
        [DisplayName( "Lazy Property" )]
        [Category( "Properties" )]
        public PartialType AddLazyProperty<T>( string name, string description, string initializerExpression, Action<LazyProperty<T>> configure = null )
            where T : class
        {
            // The initializer expression is source text passed through to the implementer.
            return AddImplementer( new LazyProperty<T>( this, name, description, initializerExpression ), configure );
        }


        public PartialType AddLazyProperty<T>( string name, string initializerExpression, Action<LazyProperty<T>> configure = null )
            where T : class
        {
            // Passes a null description to the full overload.
            return AddLazyProperty<T>( name, null, initializerExpression, configure );
        }


        [Description( "Gets or sets {0}." )]
        [DisplayName( "Mutable Property" )]
        [Category( "Properties" )]
        public PartialType AddMutableProperty<T>( string name, string description, Action<MutableProperty<T>> configure = null )
        {
            return AddImplementer( new MutableProperty<T>( this, name, description ), configure );
        }


        public PartialType AddMutableProperty<T>( string name, Action<MutableProperty<T>> configure = null )
        {
            return AddMutableProperty<T>( name, null, configure );
        }


        [Category( "Properties" )]
        [DisplayName( "Dependency Property" )]
        [Description( "Gets [or sets] {0}." )]
        public PartialType AddDependencyProperty<T>( string name, string description, Action<NewDependencyProperty<T>> configure = null )
        {
            // Declares a new dependency property; the overload taking a DependencyProperty instead
            // wraps an existing one.
            return AddImplementer( new NewDependencyProperty<T>( this, name, description ), configure );
        }


        public PartialType AddDependencyProperty<T>( string name, Action<NewDependencyProperty<T>> configure = null )
        {
            return AddDependencyProperty<T>( name, null, configure );
        }


        [DisplayName( "Existing Dependency Property" )]
        [Category( "Properties" )]
        public PartialType AddDependencyProperty<T>( DependencyProperty existingProperty, Action<ExistingDependencyProperty<T>> configure )
        {
            // Wraps an already registered dependency property; T should match its property type.
            return AddImplementer( new ExistingDependencyProperty<T>( this, existingProperty ), configure );
        }


        public PartialType AddDependencyProperty<T>( DependencyProperty existingProperty )
        {
            // The typed local selects the ExistingDependencyProperty<T> overload; a bare null
            // literal would match both this and the private Action<IImplementer> overload.
            Action<ExistingDependencyProperty<T>> configure = null;
            return AddDependencyProperty<T>( existingProperty, configure );
        }


        /// <summary>
        /// Private generic bridge found by reflection in the non-generic overload below; its name,
        /// generic definition and exact parameter types must stay as that query expects.
        /// </summary>
        PartialType AddDependencyProperty<T>( DependencyProperty existingProperty, Action<IImplementer> configure )
        {
            // A null configure stays null so AddImplementer skips the callback; otherwise the
            // untyped callback receives the typed implementer.
            Action<ExistingDependencyProperty<T>> typedConfigure = configure == null ? default(Action<ExistingDependencyProperty<T>>) : p => configure( p );
            return AddDependencyProperty( existingProperty, typedConfigure );
        }


        /// <summary>
        /// Entry point when T is not known at compile time: reflection closes the private bridge
        /// over the property's own type. Example: a DependencyProperty whose PropertyType is double
        /// calls AddDependencyProperty&lt;double&gt;.
        /// </summary>
        public PartialType AddDependencyProperty( DependencyProperty existingProperty, Action<IImplementer> configure )
        {
            // Single throws unless exactly one non-public instance generic method named
            // AddDependencyProperty takes (DependencyProperty, Action<IImplementer>), so renaming
            // or re-typing the bridge breaks this call.
            var addDependencyPropertyMethodInfo = GetType()
                .GetMethods( BindingFlags.NonPublic | BindingFlags.Instance )
                .Where( m => m.IsGenericMethodDefinition && m.Name == "AddDependencyProperty" )
                .Select( m => new { m, parameters = m.GetParameters() } )
                .Where( a => a.parameters.Length == 2 && a.parameters[ 0 ].ParameterType == typeof( DependencyProperty ) && 
                    a.parameters[ 1 ].ParameterType == typeof( Action<IImplementer> ) )
                .Select( a => a.m )
                .Single();
            var genericMethodOverload = addDependencyPropertyMethodInfo.MakeGenericMethod( existingProperty.PropertyType );
            // MethodInfo.Invoke wraps any exception thrown inside the bridge in a
            // TargetInvocationException, so callers see that wrapper.
            return (PartialType)genericMethodOverload.Invoke( this, new object[] { existingProperty, configure } );
        }


        public PartialType AddDependencyProperty( DependencyProperty existingProperty )
        {
            // Generic overloads cannot infer T from a null argument, so this resolves to the
            // reflection-based overload.
            return AddDependencyProperty( existingProperty, null );
        }


        [DisplayName( "Metadata Override" )]
        [Category( "Framework" )]
        public PartialType AddMetadataOverride<T>( DependencyProperty existingProperty, Action<MetadataOverride<T>> configure )
        {
            // Overrides metadata of an existing dependency property for this type; configure
            // supplies the details.
            return AddImplementer( new MetadataOverride<T>( this, existingProperty ), configure );
        }


        public PartialType AddMetadataOverride<T>( DependencyProperty existingProperty, T defaultValue )
        {
            // Shortcut whose only configuration is setting the default value.
            return AddImplementer( new MetadataOverride<T>( this, existingProperty ), o => o.SetDefaultValue( defaultValue ) );
        }


        [DisplayName( "Template Part" )]
        [Description( "Gets {0}." )]
        [Category( "Framework" )]
        public PartialType AddTemplatePart<T>( string name, string description, Action<TemplatePart<T>> configure = null )
            where T : class
        {
            // Template parts are reference types; the name identifies the part.
            return AddImplementer( new TemplatePart<T>( this, name, description ), configure );
        }


        public PartialType AddTemplatePart<T>( string name, Action<TemplatePart<T>> configure = null )
            where T : class
        {
            return AddTemplatePart<T>( name, null, configure );
        }


        [DisplayName( "Event" )]
        [Description( "Occurs when {0}." )]
        [Category( "Events" )]
        public PartialType AddEvent<T>( string name, string description, Action<Event<T>> configure = null )
        {
            // T is passed through to the Event implementer as its type argument.
            return AddImplementer( new Event<T>( this, name, description ), configure );
        }


        public PartialType AddEvent<T>( string name, Action<Event<T>> configure = null )
        {
            return AddEvent<T>( name, null, configure );
        }


        [Category( "Interfaces" )]
        [DisplayName( "INotifyPropertyChanged" )]
        public PartialType ImplementINotifyPropertyChanged( Action<NotifyPropertyChangedInterface> configure = null )
        {
            // Adds an implementer that produces INotifyPropertyChanged support members.
            return AddImplementer( new NotifyPropertyChangedInterface( this ), configure );
        }


        [DisplayName( "IEquatable" )]
        [Category( "Interfaces" )]
        public PartialType ImplementIEquatable( string[] equatablePropertyNames, Action<EquatableInterface> configure = null )
        {
            // Only implementers already added are considered, so equatable properties must be
            // added before this call. A null name array marks every target equatable.
            var targets = Implementers.OfType<EquatableInterface.ITarget>();
            EquatableInterface.ITarget[] equatableProperties;

            if ( equatablePropertyNames == null )
            {
                equatableProperties = targets.ToArray();
            }
            else
            {
                // Names match implementer names ignoring case: "width" matches a property named
                // "Width".
                equatableProperties = equatablePropertyNames.Join( targets, name => name, prop => prop.Name, ( name, prop ) => prop, StringComparer.OrdinalIgnoreCase )
                    .ToArray();

                // A count mismatch means some names matched nothing; those names are joined into
                // the message passed to Ensure.Satisfies.
                if ( equatableProperties.Length != equatablePropertyNames.Length )
                {
                    string missing = String.Join( ", ",
                        equatablePropertyNames.Where( name => !equatableProperties.Any( p => name.Equals( p.Name, StringComparison.OrdinalIgnoreCase ) ) )
                            .ToArray() );
                    Ensure.Satisfies( false, "Could not find equatable properties for all names: {0}", missing );
                }
            }

            // Targets are flagged before the interface implementer is created and added.
            foreach ( var equatableProperty in equatableProperties )
                equatableProperty.Equatable = true;

            return AddImplementer( new EquatableInterface( this ), configure );
        }


        /// <summary>
        /// With no arguments the params array is empty, not null, so the join matches nothing and
        /// no property is marked equatable.
        /// </summary>
        public PartialType ImplementIEquatable( params string[] equatablePropertyNames )
        {
            return ImplementIEquatable( equatablePropertyNames, null );
        }


        [Category( "Misc" )]
        [DisplayName( "Property Name Constants" )]
        public PartialType ImplementPropertyNameConstants( Action<PropertyNameConstants> configure = null )
        {
            // Adds an implementer that produces property name constants.
            return AddImplementer( new PropertyNameConstants( this ), configure );
        }


        /// <summary>
        /// configure runs before the implementer is stored, so while it runs the implementer is not
        /// yet in Implementers. A null implementer is rejected.
        /// </summary>
        PartialType AddImplementer<T>( T implementer, Action<T> configure )
            where T : IImplementer
        {
            Ensure.NotNull( implementer );

            if ( configure != null )
                configure( implementer );

            implementers_.Add( implementer );

            return this;
        }


        /// <summary>
        /// Repository of <see cref="Type"/>s used by this instance to track namespace usage.
        /// </summary>
        public TypeRepository TypeRepository { get { return typeRepository_; } }


        /// <summary>
        /// <see cref="Type"/> for the primary type being modified by this instance.
        /// </summary>
        public Type Type { get { return type_; } }


        /// <summary>
        /// The qualified name of <see cref="Type"/>, inclusive of nested types but excluding the namespace.
        /// </summary>
        public string TypeName { get { return typeName_; } }


        /// <summary>
        /// The qualified name of <see cref="Type"/>, inclusive of nested types and the namespace.
        /// </summary>
        public string TypeFullName { get { return typeFullName_; } }


        /// <summary>
        /// The name to use as the qualifier for type-specific static members.
        /// </summary>
        public string TypeNamePrefix { get { return useFullNamePrefix_ ? TypeFullName : TypeName; } }


        /// <summary>
        /// The simple name of <see cref="Type"/>, exclusive of nested types and the namespace.
        /// </summary>
        public string SimpleTypeName { get { return simpleTypeName_; } }


        /// <summary>
        /// The name of <see cref="Type"/> as it would be referenced in code documentation.
        /// </summary>
        /// <remarks>
        /// This could differ from the results of <see cref="Type.Name"/> if <see cref="Type"/> represents a generic
        /// type definition ("MyType`1"), nested types ("MyType+MyNestedType"), or an array type ("MyType[]").
        /// </remarks>
        public string DocTypeName { get { return docTypeName_; } }


        /// <summary>
        /// The namespace of <see cref="Type"/>.
        /// </summary>
        public string Namespace { get { return typeNamespace_; } }


        /// <summary>
        /// Indicates whether <see cref="Type"/> is in an <i>.Internal</i> namespace.
        /// </summary>
        public bool IsInternal { get { return typeNamespace_.EndsWith( ".Internal" ); } }


        /// <summary>
        /// A string indicating the code kind of <see cref="Type"/>.
        /// </summary>
        public string Kind { get { return kind_; } }


        /// <summary>
        /// Indicates whether an existing class is being extended.
        /// </summary>
        /// <value>
        /// <c>true</c> if an existing class is being extended and the generated partial type should
        /// derive from the specified base class; otherwise, <c>false</c> if an existing class is being
        /// augmented.
        /// </value>
        /// <remarks>
        /// If this value is <c>false</c>, indicating that the intent is to augment a class, the <see cref="BaseType"/>
        /// property refers to the <i>expected</i> base class of the augmented type.
        /// </remarks>
        public bool IsDerivedType { get { return isDerivedType_; } }


        /// <summary>
        /// The source base class specified in the constructor.
        /// </summary>
        /// <remarks>
        /// If the constructor given to <see cref="PartialType"/> was an existing class, this is usually the same as <see cref="Type"/>.<see cref="Type.BaseType">BaseType</see>.
        /// </remarks>
        public Type BaseType { get { return baseType_; } }


        /// <summary>
        /// Name of BaseType as produced by TypeRepository; used in the header and in the
        /// Silverlight alias.
        /// </summary>
        public string BaseTypeName { get { return baseTypeName_; } }


        /// <summary>
        /// Null unless given explicitly or mapped from a Freezable or FrameworkContentElement base
        /// in the constructor.
        /// </summary>
        public string SilverlightBaseTypeName { get { return silverlightBaseTypeName_; } }


        /// <summary>
        /// Tests BaseType, not Type, and each matching TestType call records the matched type's
        /// namespace.
        /// </summary>
        public bool IsStyleable { get { return TestType( typeof(FrameworkElement) ) || TestType( typeof(FrameworkContentElement) ); } }


        /// <summary>
        /// Also records the Freezable namespace when it matches, which the constructor relies on.
        /// </summary>
        public bool IsFreezable { get { return TestType( typeof(Freezable) ); } }


        /// <summary>
        /// Initialized from the reflected type and changed by SetIsSealed.
        /// </summary>
        public bool IsSealed { get; set; }


        /// <summary>
        /// Public for concrete types, protected for abstract ones, unless changed by
        /// SetConstructorAccessibility.
        /// </summary>
        public Accessibility ConstructorAccessibility { get; set; }


        /// <summary>
        /// Read in GetMembers together with IsStyleable; both must hold for the override to be
        /// generated.
        /// </summary>
        public bool OverrideDefaultStyleKey { get; set; }


        /// <summary>
        /// Exposes the live list, so items added directly skip AddImplementer's null check and
        /// configure step.
        /// </summary>
        public IList<IImplementer> Implementers { get { return implementers_; } }


        /// <summary>
        /// Builds the namespace from the first segment of the type's namespace. Example:
        /// "App.Controls" with "Validation" records "App.Validation"; a null or empty sub-namespace
        /// records nothing.
        /// </summary>
        private void AddSubNamespace( string subNamespace )
        {
            if ( String.IsNullOrEmpty( subNamespace ) )
                return;

            string rootNS = typeNamespace_.Split( '.' ).First();
            TypeRepository.AddNamespace( rootNS + "." + subNamespace );
        }


        /// <summary>
        /// Tests whether or not a property of the specified <paramref name="targetType"/> should be generated.
        /// </summary>
        /// <returns><c>true</c> if a property should be generated for the specified <paramref name="targetType"/>; otherwise, <c>false</c>.</returns>
        private bool TestType( Type targetType )
        {
            // Assignability is checked against BaseType so the test works even when Type does not
            // yet derive from the target.
            bool isTargetType = targetType.IsAssignableFrom( BaseType );

            if ( isTargetType )
                TypeRepository.AddNamespace( targetType );

            return isTargetType;
        }


        /// <summary>
        /// Runs after all implementers are prepared in RunCore; the DefaultStyleKey override
        /// members come first, then each implementer's members in list order.
        /// </summary>
        IList<Member> GetMembers()
        {
            var all = new List<Member>();

            if ( OverrideDefaultStyleKey && IsStyleable )
            {
                // Types under FrameworkElement use its key property; otherwise the base must be a
                // FrameworkContentElement, since IsStyleable held.
                Type defaultStyleKeyTargetType = TestType( typeof(FrameworkElement) ) ? typeof(FrameworkElement) : typeof(FrameworkContentElement);
                // DefaultStyleKeyProperty is read through reflection from the non-public static
                // field of the chosen element type.
                var defaultStyleKeyProperty = (DependencyProperty)defaultStyleKeyTargetType.GetField( "DefaultStyleKeyProperty", BindingFlags.Static | BindingFlags.NonPublic ).GetValue( null );
                // The default value is Type itself, so the generated override makes the type its
                // own default style key; the Silverlight override is enabled only for
                // Control-derived bases.
                ValueAccessor<object> defaultStyleKeyOverride = new MetadataOverride<object>( this, defaultStyleKeyProperty, defaultStyleKeyTargetType )
                    .SetOverrideInSilverlight( TestType( typeof(Control) ) )
                    .SetDefaultValue( Type );

                // This override is not in Implementers, so RunCore's prepare loop never reaches it
                // and it is prepared here.
                defaultStyleKeyOverride.Prepare();
                all.AddRange( defaultStyleKeyOverride.Members );
            }

            all.AddRange( Implementers.SelectMany( i => i.Members ) );

            return all;
        }


        /// <summary>
        /// Writes to the given writer with a leading blank line.
        /// </summary>
        public void Run( ICodeWriter writer )
        {
            Run( writer, true );
        }


        /// <summary>
        /// Buffers the whole output and passes it to write in one call; if generation throws, write
        /// is never called because the exception propagates first.
        /// </summary>
        public void Run( Action<string> write )
        {
            Ensure.NotNull( write );

            var codeWriter = new StringBuilderCodeWriter();

            Run( codeWriter, false );

            write( codeWriter.ToString() );
        }


        /// <summary>
        /// Shared by both public Run overloads; only the writer overload asks for the leading blank
        /// line.
        /// </summary>
        void Run( ICodeWriter writer, bool includeNewLine )
        {
            Ensure.NotNull( writer );

            try
            {
                if ( includeNewLine )
                    writer.WriteLine();

                RunCore( writer );
            }
            catch ( Exception ex )
            {
                // On failure the partial output is kept, followed by an ERROR marker and the
                // exception text as comment lines, and the exception is rethrown.
                writer.WriteLine( "ERROR" );
                writer.WriteLine( "// Code generation failed:" );

                string exceptionText = ex.ToString();

                // Splitting on Environment.NewLine with no option to drop empties keeps blank
                // lines of the exception text as empty comment lines.
                foreach ( string line in exceptionText.Split( new[] { Environment.NewLine }, StringSplitOptions.None ) )
                    writer.WriteLine( "//   " + line );

                throw;
            }
        }


        /// <summary>
        /// Every implementer is prepared before GetMembers reads any Members. The loop reads Count
        /// on each pass, so implementers added to the list during Prepare are prepared too.
        /// </summary>
        void RunCore( ICodeWriter writer )
        {
            for ( int i = 0; i < Implementers.Count; i++ )
            {
                var implementer = Implementers[ i ];
                implementer.Prepare();
            }

            var members = GetMembers();
            // Extension flags come from the members in use; a Freezable type always needs the
            // Freezable extension.
            var requiredExtensions = Util.GetUsedExtensions( members );

            if ( IsFreezable )
                requiredExtensions |= Extensions.Freezable;

            // Sub-namespaces must be recorded here, before WriteUsingDeclarations, to appear among
            // the usings.
            if ( requiredExtensions.HasFlag( Extensions.Validation ) )
                AddSubNamespace( GlobalSettings.ValidationSubNamespace );

            if ( requiredExtensions.HasFlag( Extensions.DependencyProperties ) )
                AddSubNamespace( GlobalSettings.DependencyPropertySubNamespace );

            if ( requiredExtensions.HasFlag( Extensions.Freezable ) )
                AddSubNamespace( GlobalSettings.FreezableSubNamespace );

            // Building the member lists resolves base-constructor parameter type names through
            // TypeRepository before usings are written.
            var memberList = new PartialTypeMembers( this, members );

            WriteUsingDeclarations( writer );

            writer.WriteLine( "namespace {0}", Namespace );
            using ( Enclose.Braces( writer ) )
            {
                writer.WriteLine();

                // Under the Silverlight symbol a using alias maps the base type's name to its
                // replacement, so the same header compiles for both builds.
                if ( !string.IsNullOrEmpty( SilverlightBaseTypeName ) )
                {
                    writer.WriteLineUnindented( "#if {0}", CompilationSymbol.Silverlight.Symbol );
                    writer.WriteLine( "using {0} = {1};", BaseTypeName, SilverlightBaseTypeName );
                    writer.WriteLineUnindented( "#endif" );
                    writer.WriteLine();
                }

                // Header order: type-level attributes, BeforeTypeDeclaration text, "partial kind
                // name", base and interface list, AfterTypeDeclaration text.
                WriteAttributes( writer, members );
                WriteInsertion( writer, InsertionPoint.BeforeTypeDeclaration );
                writer.Write( "partial {0} {1}", Kind, TypeName );
                WriteInterfaceDeclarations( writer, members );
                WriteInsertion( writer, InsertionPoint.AfterTypeDeclaration );
                writer.WriteLine();

                using ( Enclose.Braces( writer ) )
                {
                    // Body text inserted by callers precedes all generated members.
                    WriteInsertion( writer, InsertionPoint.Body );

                    memberList.Write( writer );
                }

                writer.WriteLine();
            }
        }


        /// <summary>
        /// Points never used with InsertText write nothing.
        /// </summary>
        void WriteInsertion( ICodeWriter writer, InsertionPoint location )
        {
            string inserted;

            if ( insertedText_.TryGetValue( location, out inserted ) )
                writer.Write( inserted );
        }




        void WriteUsingDeclarations( ICodeWriter writer )
        {
            // StartsWith is a plain string test, so with Namespace "App.Controls" both "App" and
            // "App.Controls" are excluded.
            var namespaces = TypeRepository.UsedNamespaces
                .Where( n => !Namespace.StartsWith( n ) ) // Don't include namespace of type being created.
                .OrderBy( n => n.Contains( '=' ) ? "Z" + n : n ) // A "Z" prefix is a hack to ensure that using Alias="..." declarations are sorted last.
                .GroupBy( n => n.StartsWith( "System" ) )
                .OrderBy( g => g.Key ? 0 : 1 )
                .SelectMany( g => g );

            foreach ( string ns in namespaces )
                writer.WriteLine( "using {0};", ns );

            // Caller-supplied using text follows the generated usings, then two blank lines
            // separate them from the namespace.
            WriteInsertion( writer, InsertionPoint.Usings );

            writer.WriteLine();
            writer.WriteLine();
        }


        /// <summary>
        /// Attribute members are written only here, above the declaration; PopulateLists drops them
        /// from the body.
        /// </summary>
        static void WriteAttributes( ICodeWriter writer, IEnumerable<Member> members )
        {
            var attributes = members.OfType<AttributeMember>().ToArray();

            if ( attributes.Any() )
                Member.WriteMembers( writer, attributes );
        }


        /// <summary>
        /// Writes nothing when there is no explicit base and no inheritance members. Inheritance
        /// members are written only here; PopulateLists drops them from the body.
        /// </summary>
        void WriteInterfaceDeclarations( ICodeWriter writer, IEnumerable<Member> members )
        {
            var inheritanceMembers = members.OfType<InheritanceMember>().ToArray();

            if ( !IsDerivedType && !inheritanceMembers.Any() )
                return;

            bool hasUnconditionalInheritors = inheritanceMembers.Any( i => i.Condition.IsUnconditional );
            // True when " :" is written before any conditional inheritors, so later separators
            // must be commas.
            bool preceded = IsDerivedType || hasUnconditionalInheritors;

            if ( preceded )
            {
                writer.Write( " :" );

                // A comma follows the base name only when unconditional inheritors come after it.
                // Example: base "Control" with one unconditional interface writes " : Control,"
                // then the interface.
                if ( IsDerivedType )
                    writer.Write( " " + BaseTypeName + ( hasUnconditionalInheritors ? "," : "" ) );
            }

            Member.WriteConditionalMembers( writer, inheritanceMembers, ( i, last ) =>
            {
                if ( i >= 0 )
                {
                    writer.Write( "," );
                    writer.WriteLine();
                }
            },
            ( groups, i ) =>
            {
                // For the first group with no unconditional inheritors this writes ":" when
                // nothing preceded it, otherwise ","; later groups always get ",".
                if ( i > 0 || ( i == 0 && !hasUnconditionalInheritors ) )
                    writer.WriteLine( "    {0}", i > 0 || preceded ? "," : ":" );
                else if ( i == 0 )
                    writer.WriteLine();
            } );
        }


        /// <summary>
        /// Sorts body members into ordered buckets and builds constructors and OnApplyTemplate from
        /// initializer members. Write emits the non-empty buckets in enum order, separated by two
        /// blank lines.
        /// </summary>
        sealed class PartialTypeMembers
        {
            /// <summary>
            /// Values index Lists directly, so their order is the order of sections in the
            /// generated body.
            /// </summary>
            enum MemberId
            {
                /// <summary>
                /// Attribute and inheritance members map here and are skipped, because RunCore
                /// writes them in the type header.
                /// </summary>
                Unsupported = -1,
                Field = 0,
                Initializer = 1,
                Accessor = 2,
                Method = 3,
                Group = 4,
                /// <summary>
                /// Sizes Lists, so it must stay one past the highest bucket value.
                /// </summary>
                Count = 5
            }

            readonly PartialType Parent;
            readonly List<Member>[] Lists;


            public PartialTypeMembers( PartialType parent, IEnumerable<Member> members )
            {
                Parent = parent;
                // One empty list per bucket, indexed by MemberId.
                Lists = Enumerable.Range( 0, (int)MemberId.Count ).Select( _ => new List<Member>() ).ToArray();

                PopulateLists( members );
            }


            /// <summary>
            /// Initializer members never go into the Initializer bucket themselves: they are split
            /// four ways and written inside generated methods. The bucket instead receives those
            /// generated methods.
            /// </summary>
            void PopulateLists( IEnumerable<Member> members )
            {
                var initType = new List<InitializationMember>();
                var initFromParam = new List<InitializationMember>();
                var initFromInstance = new List<InitializationMember>();
                var initTemplate = new List<InitializationMember>();

                foreach ( var member in members )
                {
                    var id = GetMemberId( member );

                    // Unsupported members are dropped here; GetMemberId has already thrown for any
                    // unknown member type.
                    if ( id == MemberId.Unsupported )
                        continue;
                    else if ( id == MemberId.Initializer )
                    {
                        var initializer = (InitializationMember)member;

                        // Instance ("this"-scoped) initializers are split by whether they take a
                        // constructor parameter. The rest are split by whether they run at
                        // template time (OnApplyTemplate-scoped) or in the static constructor.
                        var list = initializer.IsInstance
                            ? ( initializer.IsParameterValue ? initFromParam : initFromInstance )
                            : ( initializer.IsOnApplyTemplate ? initTemplate : initType );

                        list.Add( initializer );
                    }
                    else
                        Lists[ (int)id ].Add( member );
                }

                // Generated constructors and methods go into the Initializer bucket, so they are
                // written after fields and before accessors.
                var generatedMethods = Lists[ (int)MemberId.Initializer ];
                {
                    var additionalMembers = new List<Member>();

                    // A static constructor exists only when type-scoped initializers exist; its
                    // body runs each one, then calls InitializeType qualified by TypeNamePrefix.
                    if ( initType.Any() )
                    {
                        const string staticConstructorName = ".cctor";

                        var staticConstructorBlock = new BlockMember( staticConstructorName, w =>
                        {
                            Member.WriteMembers( w, initType );
                            w.WriteLine();
                            w.WriteLine( Parent.TypeNamePrefix + ".InitializeType();" );
                        } );

                        // The simple type name with an empty return type gives the constructor its
                        // name.
                        var staticConstructor = new MethodMember( Parent.SimpleTypeName, "", staticConstructorBlock )
                        {
                            Modifiers = "static",
                        };

                        staticConstructor.AddAttributes( Parent.cctorAttributes_ );

                        // The CA1810 suppression is added only for classes, never for structs.
                        if ( Parent.Type.IsClass )
                            staticConstructor.Attributes.Add( AttributeMember.SuppressMessage( "Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", "AUTOGEN: Initializes static members." ) );

                        generatedMethods.Add( staticConstructor );

                        // The InitializeType member is collected separately so it is appended
                        // after all generated constructors and OnApplyTemplate.
                        additionalMembers.Add( new MethodMember( "InitializeType", "void" ) { Modifiers = "static" } );
                    }

                    // Parameter-based initializers are listed first; instance constructors are
                    // considered only when either list is non-empty.
                    var instanceMembers = initFromParam.Concat( initFromInstance ).ToArray();

                    if ( instanceMembers.Any() )
                    {
                        // Example: Accessibility.Public becomes the modifier "public".
                        string constructorAccessibility = Util.Lowercase( Parent.ConstructorAccessibility.ToString() );

                        var baseParameters = Enumerable.Empty<ParameterMember>();
                        // The base constructor with the most parameters is chosen, whatever its
                        // accessibility; when several tie, the first one returned by reflection
                        // wins.
                        var baseConstructor = Parent.BaseType.GetConstructors( BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance )
                            .OrderByDescending( c => c.GetParameters().Length )
                            .FirstOrDefault();

                        if ( baseConstructor != null )
                            baseParameters = MethodMember.GetParameters( baseConstructor, CreateParameter ).ToArray();

                        // Matching is by name. Example: parameter initializers {A, B} and instance
                        // initializers {B, C} give initOnlyFromValue {C} and
                        // inconsequentialInitializers {A}.
                        var initOnlyFromValue = FilterInitializers( initFromInstance, initFromParam );
                        var inconsequentialInitializers = FilterInitializers( initFromParam, initFromInstance );

                        // Example: a struct with only instance initializers and a parameterless
                        // base gets no full constructor, while a class does.
                        bool createFullConstructor = initFromParam.Any() || baseParameters.Any() || ( initFromInstance.Any() && Parent.Type.IsClass ); // Full constructor is always wanted if base has parameters.
                        // With the example above, one inconsequential initializer against two
                        // parameter initializers makes the counts differ, so a from-values
                        // constructor is built.
                        bool createFromValuesConstructor = inconsequentialInitializers.Length != initFromParam.Count && ( Parent.Type.IsClass || inconsequentialInitializers.Any() ); // Always create a from values constructor unless it's a struct, or one has no parameters; then we'd have a duplicate constructor.

                        // Whenever the from-values constructor is built, parameter initializers
                        // exist, so the full constructor is also built and this doc is set.
                        Doc fullConstructorDoc = null;

                        if ( createFullConstructor )
                        {
                            string baseArguments = Util.Join( baseParameters, ", ", ( i, baseParam ) => baseParam.Name );
                            // With base parameters the block name is the chained ": base(...)"
                            // call and is written; otherwise ".ctor" is used and WriteName stays
                            // false.
                            string constructorName = baseParameters.Any() ? ( "    : base(" + baseArguments + ")" ) : ".ctor";

                            var constructorBlock = new BlockMember( constructorName, w =>
                            {
                                // Full constructor body: parameter initializers, a blank line,
                                // value-only initializers, a blank line, then the
                                // InitializeInstance call.
                                if ( initFromParam.Any() )
                                {
                                    Member.WriteMembers( w, initFromParam );

                                    if ( initOnlyFromValue.Any() )
                                        w.WriteLine();
                                }

                                if ( initOnlyFromValue.Any() )
                                {
                                    Member.WriteMembers( w, initOnlyFromValue );
                                }

                                w.WriteLine();
                                w.WriteLine( "this.InitializeInstance();" );
                            } );

                            constructorBlock.WriteName = baseParameters.Any();

                            var constructor = new MethodMember( Parent.SimpleTypeName, "", constructorBlock )
                            {
                                Modifiers = constructorAccessibility,
                            };

                            // Parameter order is base parameters, then inconsequential
                            // initializers, then the remaining parameter initializers. With the
                            // example: (base parameters, A, B).
                            var otherParameters = inconsequentialInitializers.Concat( initFromParam.Except( inconsequentialInitializers ) );

                            AddParameters( constructor, true, baseParameters, otherParameters );
                            constructor.AddAttributes( Parent.ctorAttributes_ );

                            // Kept so the from-values constructor's doc can depend on it.
                            fullConstructorDoc = constructor.Doc;

                            generatedMethods.Add( constructor );

                            // InitializeInstance is added only alongside the full constructor that
                            // calls it.
                            additionalMembers.Add( new MethodMember( "InitializeInstance", "void" ) );
                        }

                        if ( createFromValuesConstructor )
                        {
                            // Instance initializers that share a name with a parameter initializer
                            // supply the values for those parameters. With the example this leaves
                            // {B}.
                            var initializersForFromValuesConstructor = FilterInitializers( initFromInstance, initOnlyFromValue );
                            string baseArguments = Util.Join( baseParameters, ", ", ( i, baseParam ) => baseParam.Name );
                            // Arguments are base parameter names, then each inconsequential
                            // initializer's Value, then each selected instance initializer's
                            // Value.
                            string initializerArguments = Util.Join( inconsequentialInitializers.Concat( initializersForFromValuesConstructor ), ", ", ( i, init ) => init.Value );
                            // A comma joins the two parts only when both are non-empty.
                            string fromValuesArguments = baseArguments + ( baseArguments.Length > 0 && initializerArguments.Length > 0 ? ", " : "" ) + initializerArguments;

                            string fromValuesConstructorName = "    : this(" + fromValuesArguments + ")";

                            // The body is empty and WriteName is set, so only the ": this(...)"
                            // chain is written.
                            var fromValuesBlock = new BlockMember( fromValuesConstructorName, "" );
                            fromValuesBlock.WriteName = true;

                            var fromValuesConstructor = new MethodMember( Parent.SimpleTypeName, "", fromValuesBlock )
                            {
                                Modifiers = constructorAccessibility,
                            };

                            // Takes base parameters and inconsequential initializers only; passing
                            // false skips guards, since its arguments reach the full constructor,
                            // which checks them.
                            AddParameters( fromValuesConstructor, false, baseParameters, inconsequentialInitializers );
                            fromValuesConstructor.DocDependencies.Add( fullConstructorDoc );

                            generatedMethods.Add( fromValuesConstructor );
                        }
                    }

                    // OnApplyTemplate is generated only when template-scoped initializers exist;
                    // it calls the base first and InitializeTemplateParts last.
                    if ( initTemplate.Any() )
                    {
                        const string onApplyTemplateMethodName = "OnApplyTemplate";

                        var onApplyTemplateBlock = new BlockMember( onApplyTemplateMethodName, w =>
                        {
                            w.WriteLine( "base.{0}();", onApplyTemplateMethodName );
                            w.WriteLine();

                            // The callback writes a blank line between template initializers.
                            Member.WriteMembers( w, initTemplate, ( i, last ) =>
                            {
                                w.WriteLine();
                            } );

                            w.WriteLine();
                            w.WriteLine( "this.{0}();", "InitializeTemplateParts" );
                        } );

                        var onApplyTemplateMethod = new MethodMember( "OnApplyTemplate", "void", onApplyTemplateBlock );
                        // The doc inherits from FrameworkElement.OnApplyTemplate instead of
                        // getting its own summary.
                        onApplyTemplateMethod.Doc = new Doc( Parent.DocTypeName, Parent.TypeName, Parent.DocTypeName ) { InheritFrom = "System.Windows.FrameworkElement.OnApplyTemplate" };
                        onApplyTemplateMethod.Modifiers = "public override";
                        generatedMethods.Add( onApplyTemplateMethod );

                        additionalMembers.Add( new MethodMember( "InitializeTemplateParts", "void" ) );
                    }

                    // The hook methods come after every generated constructor and OnApplyTemplate,
                    // in the order InitializeType, InitializeInstance, InitializeTemplateParts.
                    generatedMethods.AddRange( additionalMembers );
                }
            }


            /// <summary>
            /// Creates a ParameterMember for the specified parameter information.
            /// </summary>
            ParameterMember CreateParameter( string name, Type type, string description )
            {
                // The description argument is ignored; only the name and the repository's type
                // name are kept.
                string typeName = Parent.TypeRepository.GetTypeName( type );
                return new ParameterMember( name, typeName );
            }


            /// <summary>
            /// Filters the initializers to only include those that aren't present in the <paramref name="exclude"/> collection.
            /// </summary>
            static InitializationMember[] FilterInitializers( IEnumerable<InitializationMember> source, IEnumerable<InitializationMember> exclude )
            {
                // Keeps source order and compares names with ordinal string equality; an empty
                // exclude collection keeps everything.
                return source.Where( sourceItem => !exclude.Any( excludedItem => sourceItem.Name == excludedItem.Name ) ).ToArray();
            }


            void AddParameters( MethodMember constructor, bool isFullConstructor, IEnumerable<ParameterMember> baseParameters, IEnumerable<InitializationMember> parameters )
            {
                // The summary lists base parameter names, then initializer Values; the first item
                // gets the " with the specified " prefix, and the last gets " and " or ", and "
                // depending on its index.
                string summaryParameters = Util.Join(
                    baseParameters.Select( p => p.Name ).Concat( parameters.Select( p => p.Value ) ),
                    ( i, last ) => last ? ( i == 1 ? " and " : ", and " ) : ", ",
                    ( i, p ) => ( i == 0 ? " with the specified " : "" ) + p );

                string parentTypeName = Parent.TypeName;
                string parentDocTypeName = Parent.DocTypeName;
                // Doc-style constructor signature: simple name plus parameter doc type names
                // joined by "," with no spaces.
                string constructorTypeName = Parent.SimpleTypeName + "(" + Util.Join( baseParameters.Select( p => Doc.GetDocTypeName( p.Type ) ).Concat( parameters.Select( p => Doc.GetDocTypeName( p.Type ) ) ), "," ) + ")";

                // The summary names the type as class or struct following Parent.Type.IsClass.
                constructor.Doc = new Doc( constructorTypeName, parentTypeName, parentDocTypeName ).AddSummary( "Initializes a new instance of the %see:type% {0}{1}.", Parent.Type.IsClass ? "class" : "struct", summaryParameters );

                if ( baseParameters.Any() )
                {
                    // Base parameters are documented through an include tag when an external
                    // documentation prefix is set and the type is not in an .Internal namespace;
                    // otherwise InheritFrom is set empty.
                    if ( GlobalSettings.ExternalDocumentationPrefix != null && !Parent.IsInternal )
                        constructor.Doc.UseIncludeTag();
                    else
                        constructor.Doc.InheritFrom = "";

                    // Base parameters come first, matching the order used in the ": base(...)" and
                    // ": this(...)" argument lists.
                    foreach ( var baseParam in baseParameters )
                        constructor.Parameters.Add( baseParam );
                }

                foreach ( var param in parameters )
                {
                    // Each parameter is named by the initializer's Value; guard exceptions are
                    // documented on both constructors but checked in the body only for the full
                    // constructor.
                    constructor.Parameters.Add( new ParameterMember( param.Value, param.Type ) { Doc = param.Doc } );
                    constructor.Doc.AddExceptions( param.Guards );

                    if ( isFullConstructor )
                        constructor.Body.AddGuards( param.Guards );
                }
            }


            /// <summary>
            /// The first matching test wins, so for a member whose class derives from several of
            /// these types, this check order decides its bucket.
            /// </summary>
            static MemberId GetMemberId( Member member )
            {
                if ( member is FieldMember )
                    return MemberId.Field;

                if ( member is InitializationMember )
                    return MemberId.Initializer;

                if ( member is AccessorMember )
                    return MemberId.Accessor;

                if ( member is MethodMember )
                    return MemberId.Method;

                if ( member is MemberGroup )
                    return MemberId.Group;

                if ( member is AttributeMember || member is InheritanceMember )
                    return MemberId.Unsupported;

                // Any other member type is an error rather than being silently dropped.
                throw new InvalidOperationException( "Unexpected member: " + member );
            }


            /// <summary>
            /// Starts and ends with a blank line; non-empty buckets are written in MemberId order
            /// with two blank lines between them, and empty buckets add nothing.
            /// </summary>
            public void Write( ICodeWriter writer )
            {
                bool includeTwoNewlines = false;

                writer.WriteLine();

                foreach ( var list in Lists )
                {
                    if ( !list.Any() )
                        continue;

                    if ( includeTwoNewlines )
                    {
                        writer.WriteLine();
                        writer.WriteLine();
                    }
                    else
                    {
                        includeTwoNewlines = true;
                    }

                    Member.WriteMembers( writer, list );
                }

                writer.WriteLine();
            }
        }
    }
}
