using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using Fennelin.Primitives;

namespace CyveVio.Primitives.Snippets
{
	/// <summary>
	/// One declaration of a template: a public method of Fennelin's PartialType that has a DisplayName,
	/// with its arguments and the Set members of the implementer that its configure callback takes.
	/// </summary>
	[DebuggerDisplay("DeclarationData: Name={Name}, Category={Category}")]
	public class DeclarationData
	{
		private readonly MethodInfo _privateBackingFieldForProperty_Method;
		private readonly ReadOnlyCollection<ArgumentData> _privateBackingFieldForProperty_Arguments;
		private readonly ReadOnlyCollection<SetMemberGroupData> _privateBackingFieldForProperty_MemberGroups;

		public DeclarationData(MethodInfo method, bool ignoreDocumentation)
		{
			_privateBackingFieldForProperty_Method = method;
			var description = method.GetCustomAttribute<DescriptionAttribute>().GetValueOrDefault(a => a.Description, null);
			var parameters = method.GetParameters();
			var configure = parameters.LastOrDefault(p => IsConfigure(p.ParameterType));
			_privateBackingFieldForProperty_Arguments = parameters
				.Where(p => p != configure)
				.Select(p => new ArgumentData(p.Name.Capitalize(), p.ParameterType, p.Name == "description" ? description : null))
				.Where(a => !(ignoreDocumentation && a.IsDescription))
				.ToReadOnlyCollection();
			_privateBackingFieldForProperty_MemberGroups = GetMemberGroups(configure).ToReadOnlyCollection();
			TypeArgument = "";
		}

		public MethodInfo Method { get { return _privateBackingFieldForProperty_Method; } }
		public string Name { get { return Method.GetCustomAttribute<DisplayNameAttribute>().DisplayName; } }
		public string Category { get { return Method.GetCustomAttribute<CategoryAttribute>().GetValueOrDefault(a => a.Category, ""); } }
		public bool IsGeneric { get { return Method.IsGenericMethodDefinition; } }
		public ReadOnlyCollection<ArgumentData> Arguments { get { return _privateBackingFieldForProperty_Arguments; } }
		public ReadOnlyCollection<SetMemberGroupData> MemberGroups { get { return _privateBackingFieldForProperty_MemberGroups; } }

		/// <summary>
		/// The type argument of a generic declaration, e.g. "int".
		/// </summary>
		public string TypeArgument { get; set; }

		/// <summary>
		/// The declarations of PartialType: its public methods that have a DisplayName.
		/// </summary>
		public static IEnumerable<DeclarationData> GetDeclarations(bool ignoreDocumentation)
		{
			return typeof(PartialType).GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.Where(m => m.GetCustomAttribute<DisplayNameAttribute>().HasValue())
				.Select(m => new DeclarationData(m, ignoreDocumentation));
		}

		/// <summary>
		/// One chained declaration as templates write them, with the arguments chosen at construction, e.g.
		/// <c>    .AddMutableProperty&lt;int&gt;( "count", "the number of items", p => p</c> then
		/// <c>        .SetDefaultValue( 5 ) )</c>, with set members only where they are set.
		/// </summary>
		public string GetDeclarationText(bool ignoreDocumentation)
		{
			var sb = new StringBuilder();
			sb.Append(Ex.TabString).Append('.').Append(Method.Name);
			if (IsGeneric)
			{
				sb.Append('<').Append(TypeArgument).Append('>');
			}

			sb.Append('(');
			for (int i = 0; i < Arguments.Count; ++i)
			{
				Arguments[i].AppendTo(sb.Append(i == 0 ? " " : ", "));
			}

			var setGroups = MemberGroups.Where(g => g.IsSet).ToArray();
			if (setGroups.Any())
			{
				sb.Append(Arguments.Any() ? ", " : " ").AppendLine("p => p");
				foreach (var group in setGroups)
				{
					group.AppendTo(sb);
				}

				sb.Length -= Ex.NewLineLength;
			}

			return sb.AppendLine(" )").ToString();
		}

		private static bool IsConfigure(Type type)
		{
			return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Action<>);
		}

		/// <summary>
		/// The one-argument Set methods of the implementer, grouped by their Category where they have
		/// one, else by name.
		/// </summary>
		private static IEnumerable<SetMemberGroupData> GetMemberGroups(ParameterInfo configure)
		{
			if (configure == null)
			{
				return Enumerable.Empty<SetMemberGroupData>();
			}

			var implementerType = configure.ParameterType.GetGenericArguments()[0];
			return implementerType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.Where(m => m.Name.StartsWith("Set") && m.Name.Length > 3 && m.GetParameters().Length == 1)
				.Select(m => new SetMemberData(m.Name.Substring(3), m.GetParameters()[0].ParameterType, m))
				.GroupBy(s => s.Method.GetCustomAttribute<CategoryAttribute>().GetValueOrDefault(a => a.Category, s.Name))
				.Select(g => new SetMemberGroupData(g));
		}
	}
}
