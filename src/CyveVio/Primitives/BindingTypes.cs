/*
 * Helpers for WPF data binding. MatchPair holds a Value and a Result that are converted lazily to
 * whatever type a caller asks for. TitleCaseToLabelConverter is a one-way converter that puts
 * spaces between the capitalised words of a value's string form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Windows.Data;
using System.ComponentModel;

namespace CyveVio.Primitives
{
	[DebuggerDisplay("MatchPair: Value={Value}, Result={Result}")]
	public sealed class MatchPair
	{
		public object Value { get; set; }
		public object Result { get; set; }

		/// <summary>
		/// Caches the last conversion as a pair of target type and converted value, so Convert
		/// reconverts only when it is asked for a different type.
		/// </summary>
		KeyValuePair<Type, object> convertedValue_;
		public object GetConvertedValue(object value)
		{
			var type = value.GetValueOrDefault(v => v.GetType(), typeof(object));
			return Convert(type, Value, ref convertedValue_);
		}

		KeyValuePair<Type, object> convertedResult_;
		public object GetConvertedResult(Type resultType)
		{
			return Convert(resultType, Result, ref convertedResult_);
		}

		static object Convert(Type type, object original, ref KeyValuePair<Type, object> converted)
		{
			if (type != converted.Key)
			{
				object convertedObject;
				// Strings become enums by case-insensitive name. Other values use the type's
				// TypeConverterAttribute converter when it accepts the original's type, and
				// otherwise Convert.ChangeType.
				if (type.IsEnum && original is String)
				{
					convertedObject = Enum.Parse(type, (string)original, true);
				}
				else
				{
					var converter = type
						.GetCustomAttribute<TypeConverterAttribute>()
						.GetValueOrDefault(a => Type.GetType(a.ConverterTypeName, false, true), null)
						.GetValueOrDefault(converterType => (TypeConverter)Activator.CreateInstance(converterType), null);

					convertedObject = (converter.HasValue() && converter.CanConvertFrom(original.GetType()))
						? converter.ConvertFrom(original)
						: System.Convert.ChangeType(original, type);
				}
				converted = new KeyValuePair<Type, object>(type, convertedObject);
			}
			return converted.Value;
		}
	}

	public sealed class TitleCaseToLabelConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var sb = new StringBuilder(value.ToString());
			// Starts at 1, so the first character never gets a space. After a space is inserted at
			// i the capital moves to i+1, so i += 2 resumes after it. For example, "MaxLength"
			// finds L at 3 and becomes "Max Length".
			for (int i = 1; FindCapitalLetter(sb, ref i); i += 2)
			{
				sb.Insert(i, ' ');
			}
			return sb.ToString();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		static bool FindCapitalLetter(StringBuilder sb, ref int index)
		{
			for (int i = index; i < sb.Length; ++i)
			{
				if (char.IsUpper(sb[i]))
				{
					index = i;
					return true;
				}
			}
			return false;
		}

		#endregion
	}
}
