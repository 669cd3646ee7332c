/*
 * Describes one settable member, given by a name, a type and a method, for editing and for writing
 * out as text. The constructor works out the display type name, whether the value is editable, and
 * the list of choices, all from the type and the method's DefaultValueAttribute. The choices are
 * cached per type across instances. Value is the editable string: setting it to a different string
 * raises PropertyChanged, and AppendTo writes the member out as one chained-call line using the
 * current Value.
 */
using CyveVio.Restricted;
using System;
using System.Diagnostics;
using System.Reflection;
using System.ComponentModel;
using System.Threading;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CyveVio.Primitives.Snippets
{
    [DebuggerDisplay("SetMemberData: Name={Name}, Type={TypeName}, Method={Method}, Value={Value}")]
    public class SetMemberData : INotifyPropertyChanged
    {
        public const String ValuePropertyName = "Value";

        /// <summary>
        /// Shared across all instances; it holds the choice list built for each type, before any
        /// default is moved to the front.
        /// </summary>
        static readonly Dictionary<Type, ReadOnlyCollection<String>> TypeEntries = new Dictionary<Type, ReadOnlyCollection<String>>();
        readonly String _privateBackingFieldForProperty_Name;
        readonly Type _privateBackingFieldForProperty_Type;
        readonly MethodInfo _privateBackingFieldForProperty_Method;
        readonly String _privateBackingFieldForProperty_TypeName;
        readonly Boolean _privateBackingFieldForProperty_IsEditable;
        readonly ReadOnlyCollection<String> _privateBackingFieldForProperty_Entries;
        String _privateBackingFieldForProperty_Value;
        PropertyChangedEventHandler _privateBackingFieldForEvent_PropertyChanged;

        public SetMemberData( String name, Type type, MethodInfo method )
        {
            _privateBackingFieldForProperty_Name = name;
            _privateBackingFieldForProperty_Type = type;
            _privateBackingFieldForProperty_Method = method;
            _privateBackingFieldForProperty_TypeName = GetTypeName( type );
            _privateBackingFieldForProperty_IsEditable = GetIsEditable( type );
            _privateBackingFieldForProperty_Entries = GetEntries( type, method );
        }

        public String Name
        {
            get { return _privateBackingFieldForProperty_Name; }
        }

        public Type Type
        {
            get { return _privateBackingFieldForProperty_Type; }
        }

        public MethodInfo Method
        {
            get { return _privateBackingFieldForProperty_Method; }
        }

        public String TypeName
        {
            get { return _privateBackingFieldForProperty_TypeName; }
        }

        public Boolean IsEditable
        {
            get { return _privateBackingFieldForProperty_IsEditable; }
        }

        public ReadOnlyCollection<String> Entries
        {
            get { return _privateBackingFieldForProperty_Entries; }
        }

        public String Value
        {
            get { return _privateBackingFieldForProperty_Value; }
            set
            {
                // An ordinal string comparison, so assigning the same text again raises no event;
                // null and an equal string are treated as different.
                if ( !EqualityComparer<String>.Default.Equals( _privateBackingFieldForProperty_Value, value ) )
                {
                    _privateBackingFieldForProperty_Value = value;
                    OnPropertyChanged( ValuePropertyName );
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                _privateBackingFieldForEvent_PropertyChanged += value;
            }
            remove
            {
                _privateBackingFieldForEvent_PropertyChanged -= value;
            }
        }

        protected virtual void OnPropertyChanged( PropertyChangedEventArgs e )
        {
            e.GuardParam( "e" ).NotNull();
            // Reads the delegate once, atomically, so a handler removed on another thread between
            // the null check and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handlerCopy = Interlocked.CompareExchange( ref _privateBackingFieldForEvent_PropertyChanged, null, null );
            if ( handlerCopy != null ) handlerCopy( this, e );
        }

        protected void OnPropertyChanged( String propertyName )
        {
            var e = new PropertyChangedEventArgs( propertyName );
            OnPropertyChanged( e );
        }

        public StringBuilder AppendTo( StringBuilder sb )
        {
            var v = Ex.GetValueString( Value, Type );
            // Writes two TabString indents, a dot, the method name with every "PART_" removed, and
            // the value in parentheses. For example, method PART_Width with value text 10 gives
            // .Width( 10 ) followed by a newline.
            return sb.Append( Ex.TabString ).Append( Ex.TabString )
                              .Append( '.' ).Append( Method.Name.Replace( "PART_", "" ) )
                              .Append( "( " ).Append( v ).AppendLine( " )" );
        }

        static String GetTypeName( Type type )
        {
            return Ex.GetTypeName( type );
        }

        static Boolean GetIsEditable( Type type )
        {
            // Enums and Boolean are picked from a fixed choice list; every other type is free
            // text.
            return !IsFixedType( type );
        }

        static Boolean IsFixedType( Type type )
        {
            return type.IsEnum || type == typeof( Boolean );
        }

        static ReadOnlyCollection<String> GetEntries( Type type, MethodInfo declaringMethod )
        {
            var defaultValue = declaringMethod.GetCustomAttribute<DefaultValueAttribute>().GetValueOrDefault( a => a.Value, null );
            // A flags list is used only when the type carries FlagsAttribute and the default is a
            // String; a flags enum with a non-string default falls through to its enum names.
            var isFlags = type.GetCustomAttribute<FlagsAttribute>().HasValue() && defaultValue is String;
            ReadOnlyCollection<String> entries;
            // The cache is keyed by type alone, so every member of the same type shares the
            // entries built for the first one seen; a flags list split from a member's own default
            // is neither cached nor taken from the cache. The static dictionary has no lock.
            if ( isFlags || !TypeEntries.TryGetValue( type, out entries ) )
            {
                if ( isFlags )
                {
                    // Splits on commas with no trimming, so "A, B" gives "A" and " B".
                    entries = defaultValue.ToString().Split( ',' ).ToReadOnlyCollection();
                }
                else if ( type.IsEnum )
                {
                    entries = Enum.GetNames( type ).ToReadOnlyCollection();
                }
                else if ( type == typeof( Boolean ) )
                {
                    entries = new[] { false, true }.Select( e => e.ToString() ).ToReadOnlyCollection();
                }
                else
                {
                    entries = Enumerable.Empty<String>().ToReadOnlyCollection();
                }
                if ( !isFlags )
                {
                    TypeEntries[type] = entries;
                }
            }
            // Moves the default to the front; for example, a Boolean default of true turns
            // False,True into True,False. A default missing from the list is still inserted.
            if ( defaultValue.HasValue() && !isFlags )
            {
                var defaultValueString = ( defaultValue ?? "" ).ToString();
                // Copies before editing so the collection held in the cache is left as it was.
                var entriesList = entries.ToList();
                entriesList.Remove( defaultValueString );
                entriesList.Insert( 0, defaultValueString );
                entries = entriesList.ToReadOnlyCollection();
            }
            return entries;
        }
    }
}
