/*
 * Holds one named, typed argument of a snippet whose text value can be bound and raises
 * PropertyChanged only when that value actually changes. The value is formatted according to the
 * argument's Type when it is appended to snippet text.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using CyveVio.Restricted;

namespace CyveVio.Primitives.Snippets
{
	[DebuggerDisplay("ArgumentData: Name={Name}, Type={TypeName}, Value={Value}, Format={Format}")]
	public class ArgumentData : INotifyPropertyChanged
	{
		public const string ValuePropertyName = "Value";

		public ArgumentData(string name, Type type, string format)
		{
			Name = name;
			Type = type;
			Format = format;
			TypeName = GetTypeName(type);
		}

		public string Name { get; }
		public Type Type { get; }
		public string Format { get; }
		public string TypeName { get; }

		public string Value
		{
			get { return value_; }
			set
			{
				// An equal string raises no event, so two-way bindings do not loop on their own
				// writes.
				if(value_ != value)
				{
					value_ = value;
					OnPropertyChanged(ValuePropertyName);
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			e.GuardParam("e").NotNull();

			var propertyChanged = PropertyChanged;
			if(propertyChanged != null)
			{
				propertyChanged(this, e);
			}
		}

		protected void OnPropertyChanged(string propertyName)
		{
			var e = new PropertyChangedEventArgs(propertyName);
			OnPropertyChanged(e);
		}

		public bool IsDescription => Ex.OrdinalEqual(Name, "Description");

		public StringBuilder AppendTo(StringBuilder sb)
		{
			// The raw string is turned into text for the argument's Type through Ex.GetValueString
			// before it is appended.
			var text = Ex.GetValueString(Value, Type);
			return sb.Append(text);
		}

		private static string GetTypeName(Type type)
		{
			return Ex.GetTypeName(type);
		}
		private string value_;
	}
}
