/*
 * Turns runtime types and values into C# source text and records the namespaces a generated file
 * needs. Type names are resolved once per repository and cached, and resolving a name also records
 * its namespace or using-alias line. Generic names are built recursively from their arguments.
 * Global aliases live in a static map shared by all repositories and are removed by disposing the
 * handle returned when they are added. Values become literals or constructor expressions: strings,
 * enums, bools, doubles, sizes, points, solid brushes and types each have their own form, and
 * anything else uses its invariant-culture text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Fennelin;

namespace Fennelin.Primitives
{
    public sealed class TypeRepository
    {
        /// <summary>
        /// Kept in insertion order without duplicates; may hold empty strings, which UsedNamespaces
        /// filters out.
        /// </summary>
        private readonly List<string> namespaces_ = new List<string>();
        private readonly Dictionary<Type, string> typeNames_ = new Dictionary<Type, string>();

        private static readonly Dictionary<Color, string> Colors = typeof(Colors).GetProperties(BindingFlags.Static |
            BindingFlags.Public).Distinct(new PropertyComparer()).ToDictionary(p => (Color)p.GetValue(null, null), p => p.Name);

        private static readonly Dictionary<Type, string> CommonTypes = new Dictionary<Type, string> {
            { typeof(void), "void" },
            { typeof(object), "object" },
            { typeof(bool), "bool" },
            { typeof(char), "char" },
            { typeof(int), "int" },
            { typeof(long), "long" },
            { typeof(double), "double" },
            { typeof(string), "string" },
        };

        /// <summary>
        /// Static, so an alias added anywhere affects every repository until its handle is
        /// disposed.
        /// </summary>
        private static readonly Dictionary<Type, string> AliasedTypes = new Dictionary<Type, string>();

        public IEnumerable<string> UsedNamespaces
        {
            get { return namespaces_.Where(n => n.Length > 0); }
        }

        public static IDisposable AddGlobalAlias(Type type, string alias)
        {
            Ensure.NotNull(type);
            Ensure.NotNullOrEmpty(alias);
            // Re-adding the same type replaces the alias; disposing either handle removes it.
            AliasedTypes[type] = alias;
            return new RemoveGlobalAlias(type);
        }

        public void AddNamespace(string nmspace)
        {
            Ensure.NotNull(nmspace);
            if (!namespaces_.Contains(nmspace))
                namespaces_.Add(nmspace);
        }

        public void AddNamespace(Type type)
        {
            Ensure.NotNull(type);
            var nmspace = GetTypeNamespaceCore(type);
            AddNamespace(nmspace);
        }

        public string GetTypeNamespace(Type type)
        {
            Ensure.NotNull(type);
            return GetTypeNamespaceCore(type);
        }

        public string GetTypeName(Type type)
        {
            Ensure.NotNull(type);
            // Names are cached per repository, so a type's namespace is recorded only on its first
            // lookup.
            if (!typeNames_.ContainsKey(type))
                typeNames_[type] = GetTypeNameCore(type);
            return typeNames_[type];
        }

        public string GetSimpleTypeName(Type type)
        {
            Ensure.NotNull(type);
            var name = CommonTypes.ContainsKey(type) ? CommonTypes[type] : type.Name;
            var index = name.IndexOf('`');
            // Strips the generic arity suffix: "List`1" becomes "List". An index of 0 is left
            // alone.
            if (index > 0)
                name = name.Substring(0, index);
            return name;
        }

        public string GetValueString<T>(T value, bool silverlight = false)
        {
            if (value == null)
                return "null";
            // Numbers are written with the invariant culture, as C# literals need.
            var valueString = Convert.ToString(value, CultureInfo.InvariantCulture);

            if (value is string)
                return EscapeString(valueString);

            if (typeof(T).IsEnum)
            {
                // A flags value prints as "A, B", which becomes "T.A | T.B" with T the enum's
                // resolved name.
                var flags = valueString.Split(',');
                var valueTypeName = GetTypeName(typeof(T));
                return flags.Join(" | ", (i, flag) => valueTypeName + "." + flag.Trim());
            }

            if (value is bool?)
            {
                // Any boxed bool, nullable or not, matches here.
                return (bool?)(object)value == false ? "false" : "true";
            }

            if (value is double?)
            {
                var doubleValue = (double?)(object)value;
                if (double.IsNaN(doubleValue.Value))
                    return "double.NaN";
                if (double.IsPositiveInfinity(doubleValue.Value))
                    return "double.PositiveInfinity";
                if (double.IsNegativeInfinity(doubleValue.Value))
                    return "double.NegativeInfinity";
                return valueString;
            }
            if (value is Size?)
            {
                var sizeValue = (Size?)(object)value;
                // Checked first so the empty size is written by name instead of from its width and
                // height.
                if (sizeValue.Value.IsEmpty)
                    return "Size.Empty";

                var width = GetValueString(sizeValue.Value.Width, silverlight);
                var height = GetValueString(sizeValue.Value.Height, silverlight);
                return string.Format("new {0}({1}, {2})", typeof(Size).Name, width, height);
            }
            if (value is Point?)
            {
                var point = (Point?)(object)value;

                var x = GetValueString(point.Value.X, silverlight);
                var y = GetValueString(point.Value.Y, silverlight);
                return string.Format("new {0}({1}, {2})", typeof(Point).Name, x, y);
            }
            if (value is SolidColorBrush)
            {
                var colorValue = ((SolidColorBrush)(object)value).Color;
                var colorName = GetColorName(colorValue);
                string format;
                // An unnamed color is written as ARGB hex bytes, for example 0xff, 0x0, 0x80,
                // 0xff.
                if (colorName == null)
                    format = "new SolidColorBrush(Color.FromArgb(0x{1:x}, 0x{2:x}, 0x{3:x}, 0x{4:x}))";
                else if (silverlight)
                    format = "new SolidColorBrush(Colors.{0})";
                else
                    format = "Brushes.{0}";
                return string.Format(format, colorName, colorValue.A, colorValue.R, colorValue.G, colorValue.B);
            }

            if (value is Type)
                return string.Format("typeof({0})", GetTypeName((Type)(object)value));

            return valueString;
        }

        public static string EscapeString(string value)
        {
            // An empty string becomes string.Empty. Other text is quoted, with backslashes, quotes
            // and line breaks inside it escaped.
            return value.Length > 0 ? '"' + value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n") + '"' : "string.Empty";
        }

        static string GetColorName(Color color)
        {
            if (!Colors.ContainsKey(color))
                return null;
            return Colors[color];
        }

        static string GetTypeNamespaceCore(Type type)
        {
            var templateTypeAttribute = Util.GetAttribute<TemplateTypeAttribute>(type);
            if (templateTypeAttribute != null)
                return templateTypeAttribute.Namespace ?? "";

            var aliasTypeAttribute = Util.GetAttribute<AliasTypeAttribute>(type);
            if (aliasTypeAttribute != null)
                return GetAliasTypeNamespaceCore(type.Name, aliasTypeAttribute.Alias);

            if (AliasedTypes.ContainsKey(type))
                return GetAliasTypeNamespaceCore(AliasedTypes[type], type);

            return type.Namespace;
        }

        static string GetAliasTypeNamespaceCore(string alias, Type aliasedType)
        {
            // Gives "alias = Full.Type.Name", which is used where a namespace name would go.
            return alias + " = " + aliasedType.FullName;
        }

        string GetTypeNameCore(Type type)
        {
            var nmspace = GetTypeNamespaceCore(type);
            // Empty namespaces are never recorded from here.
            if (!string.IsNullOrEmpty(nmspace))
                AddNamespace(nmspace);

            if (type.IsGenericType)
            {
                // Each argument name is resolved through the cache, which also records its
                // namespace. For Dictionary`2 of int and string, the builder holds
                // "Dictionary<int, string, "; the ',' at length-2 becomes '>' and the trailing
                // space is dropped, giving "Dictionary<int, string>".
                return type.GetGenericArguments().Aggregate(new StringBuilder(type.Name.Substring(0,
                    type.Name.IndexOf('`')) + "<"), (sb, t) => sb.Append(GetTypeName(t)).Append(", "), sb =>
                {
                    sb[sb.Length - 2] = '>';
                    return sb.ToString(0, sb.Length - 1);
                });
            }
            // Generic types are handled first, so a generic type never takes its name from these
            // maps.
            if (CommonTypes.ContainsKey(type))
                return CommonTypes[type];
            if (AliasedTypes.ContainsKey(type))
                return AliasedTypes[type];
            return type.Name;
        }

        sealed class RemoveGlobalAlias : IDisposable
        {
            readonly Type type_;

            public RemoveGlobalAlias(Type type)
            {
                type_ = type;
            }

            public void Dispose()
            {
                // Removes whatever alias the type has now, even one set after this handle was
                // made.
                AliasedTypes.Remove(type_);
            }
        }

        private sealed class PropertyComparer : IEqualityComparer<PropertyInfo>
        {
            /// <summary>
            /// Compares the static property values, so properties holding the same color count as
            /// equal.
            /// </summary>
            public bool Equals(PropertyInfo x, PropertyInfo y)
            {
                var valueX = x.GetValue(null, null);
                var valueY = y.GetValue(null, null);
                return Equals(valueX, valueY);
            }

            public int GetHashCode(PropertyInfo obj)
            {
                var value = obj.GetValue(null, null);
                return value.GetHashCode();
            }
        }
    }
}

namespace Fennelin
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface)]
    public sealed class TemplateTypeAttribute : Attribute
    {
        public string Namespace { get; set; }

        public TemplateTypeAttribute()
            : this("")
        {
        }

        public TemplateTypeAttribute(string nmspace)
        {
            // Null becomes "", so Namespace is never null when set through a constructor.
            Namespace = nmspace ?? "";
        }
    }
}
