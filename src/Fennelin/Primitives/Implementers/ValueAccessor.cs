/*
 * Abstract base for property accessors that can join generated equality and carry default-value
 * expressions keyed by compilation symbol. The Set methods clear the defaults and store either one
 * unconditional entry or a Silverlight/NotSilverlight pair when the two renderings of the value
 * differ. As an equatable target it reports its accessor name as the property name and needs no
 * preparation.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Fennelin.Primitives.Members;

namespace Fennelin.Primitives.Implementers
{
	public abstract class ValueAccessor<T> :
		AccessorImplementer<T>, EquatableInterface.ITarget
	{
		public const string PropertyFieldNamePrefix = "_privateBackingFieldForProperty_";

		protected const string MemberKind = "Property";

		protected const string ObserveAccessorName = "get";

		protected const string UpdateAccessorName = "set";


        /// <summary>
        /// Dictionary.Add throws on a repeated condition, so adding two defaults for the same
        /// symbol fails unless a Set method clears first.
        /// </summary>
        private readonly Dictionary<CompilationSymbol, string> defaultValues_ =
            new Dictionary<CompilationSymbol, string>();


		public bool Equatable { get; set; }

		public Dictionary<CompilationSymbol, string> DefaultValues
		{
			get { return defaultValues_; }
		}


		protected override string FieldNamePrefix
		{
			get { return PropertyFieldNamePrefix; }
		}


		protected readonly string CoerceAction;

		protected readonly string ValidateAction;

		protected readonly string ChangingAction;

		protected readonly string ChangedAction;


		protected ValueAccessor(PartialType parent, string name, string description)
			: base(parent, name, description)
		{
			// The four action names are derived once here and are read-only afterwards.
			CoerceAction = GetActionName("Coerce");
			ValidateAction = GetActionName("Validate");
			ChangingAction = GetActionName("Changing");
			ChangedAction = GetActionName("Changed");
		}


		public ValueAccessor<T> AddDefaultExpression(CompilationSymbol condition, string defaultValue)
		{
			DefaultValues.Add(condition, defaultValue);
			return this;
		}

		public ValueAccessor<T> AddDefaultValue(CompilationSymbol condition, T defaultValue)
		{
			// Only the Silverlight condition gets the short rendering of the value.
			var isSilverlight = condition.Equals(CompilationSymbol.Silverlight);
			var defaultValueString = Parent.TypeRepository.GetValueString(defaultValue, isSilverlight);
			AddDefaultExpression(condition, defaultValueString);
			return this;
		}


		[Category("Default Value")]
		public ValueAccessor<T> SetDefaultExpression(string defaultValue)
		{
			DefaultValues.Clear();
			return AddDefaultExpression(CompilationSymbol.None, defaultValue);
		}

		[Category("Default Value")]
		public ValueAccessor<T> SetDefaultValue(T defaultValue)
		{
			string fullyQualifiedDefaultValue = Parent.TypeRepository.GetValueString(defaultValue, false);
			string shortDefaultValue = Parent.TypeRepository.GetValueString(defaultValue, true);
			// If both renderings match, a single None entry is kept; if not, each compilation
			// branch gets its own string.
			if (fullyQualifiedDefaultValue == shortDefaultValue)
			{
				SetDefaultExpression(fullyQualifiedDefaultValue);
			}
			else
			{
				DefaultValues.Clear();
				AddDefaultExpression(CompilationSymbol.NotSilverlight, fullyQualifiedDefaultValue);
				AddDefaultExpression(CompilationSymbol.Silverlight, shortDefaultValue);
			}
			return this;
		}


		#region EquatableInterface.ITarget Members

		string EquatableInterface.ITarget.PropertyName
		{
			// The accessor name is what the generated code reads as this.Name in its Equals and
			// GetHashCode terms.
			get { return AccessorName; }
		}

		/// <summary>
		/// Value accessors need no setup for equality generation.
		/// </summary>
		void EquatableInterface.ITarget.Prepare(EquatableInterface implementer)
		{
			// nop
		}

		#endregion
	}
}
