/*
 * Groups several SetMemberData entries into one editable item, exposing their names, their type
 * names and one shared value that raises INotifyPropertyChanged notifications. The read-only
 * collection constructor derives the name lists, the common name and the merged type label once.
 * The enumerable constructor sorts the members by name first and preselects the first combined
 * entry. AppendTo then picks one member, writes the shared value into it and lets it append itself
 * to the output.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using CyveVio.Restricted;

namespace CyveVio.Primitives.Snippets
{
	[DebuggerDisplay("SetMemberGroupData: Count={Members.Count}")]
	public class SetMemberGroupData : INotifyPropertyChanged
	{
		public SetMemberGroupData(ReadOnlyCollection<SetMemberData> members)
		{
			// The derived fields are filled through the public getters. Members must therefore be
			// stored first, and Names and TypeNames must be set before SharedName and
			// MergedTypeName.
			_privateBackingFieldForProperty_Members = members;
			_privateBackingFieldForProperty_Names = GetNames(Members);
			_privateBackingFieldForProperty_TypeNames = GetTypeNames(Members);
			_privateBackingFieldForProperty_SharedName = GetSharedName(Names);
			_privateBackingFieldForProperty_MergedTypeName = GetMergedTypeName(TypeNames);
		}

		public ReadOnlyCollection<SetMemberData> Members { get { return _privateBackingFieldForProperty_Members; } }
		public ReadOnlyCollection<string> Names { get { return _privateBackingFieldForProperty_Names; } }
		public ReadOnlyCollection<string> TypeNames { get { return _privateBackingFieldForProperty_TypeNames; } }
		public string SharedName { get { return _privateBackingFieldForProperty_SharedName; } }
		public string MergedTypeName { get { return _privateBackingFieldForProperty_MergedTypeName; } }

		public const string SelectedMemberIndexPropertyName = "SelectedMemberIndex";
		public int SelectedMemberIndex
		{
			get { return _privateBackingFieldForProperty_SelectedMemberIndex; }
			set
			{
				if (!EqualityComparer<int>.Default.Equals(_privateBackingFieldForProperty_SelectedMemberIndex, value))
				{
					int oldValue = _privateBackingFieldForProperty_SelectedMemberIndex;
					_privateBackingFieldForProperty_SelectedMemberIndex = value;
					// Both notifications fire after the new index is stored, with SelectedMember
					// before SelectedMemberIndex, so listeners read the new member.
					SelectedMemberIndexChanged(oldValue);
					OnPropertyChanged(SelectedMemberIndexPropertyName);
				}
			}
		}

		public const string SharedValuePropertyName = "SharedValue";
		public string SharedValue
		{
			get { return _privateBackingFieldForProperty_SharedValue; }
			set
			{
				if (!EqualityComparer<string>.Default.Equals(_privateBackingFieldForProperty_SharedValue, value))
				{
					_privateBackingFieldForProperty_SharedValue = value;
					OnPropertyChanged(SharedValuePropertyName);
				}
			}
		}

		#region Event Declarations

		public event PropertyChangedEventHandler PropertyChanged
		{
			add { _privateBackingFieldForEvent_PropertyChanged += value; }
			remove { _privateBackingFieldForEvent_PropertyChanged -= value; }
		}

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			e.GuardParam("e").NotNull();
			// Copies the handler to a local so that a handler removed between the null check and
			// the call cannot leave a null delegate being invoked.
			var propertyChangedEvent = _privateBackingFieldForEvent_PropertyChanged;
			if (!ReferenceEquals(propertyChangedEvent, null))
			{
				propertyChangedEvent.Invoke(this, e);
			}
		}

		protected void OnPropertyChanged(string propertyName)
		{
			var e = new PropertyChangedEventArgs(propertyName);
			this.OnPropertyChanged(e);
		}

		#endregion

		public SetMemberGroupData(IEnumerable<SetMemberData> members)
			: this(members.OrderBy(m => m.Name, MemberNameComparer.Instance).ToReadOnlyCollection())
		{
			if (Entries.Any())
			{
				// Entries concatenates every member's entries in member order, so this preselects
				// the first entry of that combined list.
				SharedValue = Entries.First();
			}
		}

		/// <summary>
		/// The entry at index 0, which the constructor preselects, counts as unset, so AppendTo
		/// writes nothing until some other value is chosen.
		/// </summary>
		public bool IsSet { get { return !string.IsNullOrEmpty(SharedValue) && SharedValueIndex != 0; } }
		public bool IsEditable { get { return Members.Any(m => m.IsEditable); } }
		public int SharedValueIndex { get { return Entries.IndexOf(SharedValue); } }
		public SetMemberData SelectedMember { get { return Members[SelectedMemberIndex]; } }

		IEnumerable<string> Entries { get { return Members.SelectMany(m => m.Entries); } }

		public StringBuilder AppendTo(StringBuilder sb)
		{
			if (IsSet)
			{
				SetMemberData member;
				// With one member, that member gets the value. If the names differ (SharedName is
				// empty), the user's selection gets it. With a common name, a negative
				// SharedValueIndex sends the value to Members[1], and otherwise it goes to
				// Members[0].
				if (Members.Count == 1)
				{
					member = Members.Single();
				}
				else if (SharedName.Length == 0)
				{
					member = Members[SelectedMemberIndex];
				}
				else if (SharedValueIndex < 0)
				{
					member = Members[1];
				}
				else
				{
					member = Members[0];
				}

				member.Value = SharedValue;
				member.AppendTo(sb);
			}
			return sb;
		}

		sealed class MemberNameComparer : IComparer<string>
		{
			public int Compare(string x, string y)
			{
				// Two names starting with "Default" reverse the ordinal comparison, e.g.
				// DefaultValue comes before DefaultExpression; other pairs keep it.
				var comparison = x.CompareTo(y);
				bool hasDefault = x.StartsWith("Default") && y.StartsWith("Default");
				return (hasDefault ? -comparison : comparison);
			}

			public static readonly MemberNameComparer Instance = new MemberNameComparer();
		}

		void SelectedMemberIndexChanged(int oldValue)
		{
			OnPropertyChanged("SelectedMember");
		}

		static ReadOnlyCollection<string> GetNames(IEnumerable<SetMemberData> members)
		{
			return members.Select(m => m.Name).ToReadOnlyCollection();
		}

		static ReadOnlyCollection<string> GetTypeNames(IEnumerable<SetMemberData> members)
		{
			return members.Select(m => m.TypeName).ToReadOnlyCollection();
		}

		static string GetSharedName(IEnumerable<string> names)
		{
			// Seeds with null so the first name is compared with itself and becomes the result.
			// Any later name that differs by Ex.OrdinalEqual gives "", which sticks. For example,
			// [Value, Value] gives Value, [Value, Text] gives "", and no names gives null.
			return names.Aggregate((string)null, (last, name) => Ex.OrdinalEqual(name, last ?? name) ? name : "");
		}

		static string GetMergedTypeName(IEnumerable<string> typeNames)
		{
			// Joins the distinct type names with " | ". For example, [int, string, int] gives "int
			// | string", and no names gives an empty string.
			return typeNames.Distinct().Aggregate(
				new StringBuilder(),
				(sb, t) => sb.Append(sb.Length > 0 ? " | " : "").Append(t),
				sb => sb.ToString());
		}

		private readonly ReadOnlyCollection<SetMemberData> _privateBackingFieldForProperty_Members;
		private readonly ReadOnlyCollection<string> _privateBackingFieldForProperty_Names;
		private readonly ReadOnlyCollection<string> _privateBackingFieldForProperty_TypeNames;
		private readonly string _privateBackingFieldForProperty_SharedName;
		private readonly string _privateBackingFieldForProperty_MergedTypeName;
		private int _privateBackingFieldForProperty_SelectedMemberIndex;
		private string _privateBackingFieldForProperty_SharedValue;
		private PropertyChangedEventHandler _privateBackingFieldForEvent_PropertyChanged;
	}
}
