/*
 * Extension helpers for string casing, walking linked chains, joining and iterating sequences with
 * separator callbacks, reading attributes, and combining Extensions flags. All Join overloads
 * funnel into Iterate, which calls the separator callback before every item except the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Fennelin.Primitives.Members;

namespace Fennelin.Primitives
{

	public static class Util
	{

		public static string Capitalize(this string value)
		{
			Ensure.NotNullOrEmpty(value);
			return Char.ToUpperInvariant(value[0]) + value.Substring(1);
		}

		public static string Lowercase(this string value)
		{
			Ensure.NotNullOrEmpty(value);

			// A one-character string has no second character to test, so it is simply lowercased.
			if (value.Length > 1 && Char.IsUpper(value, 1))
			{ // Handle acronyms such as "SPFlag"
				return value;
			}
			else
			{ // Handle normal properties such as "SomeFlag"
				return Char.ToLowerInvariant(value[0]) + value.Substring(1);
			}
		}

		/// <summary>
		/// Yields start, then next(start), and so on until a null value; a null next yields only
		/// start, and a null start yields nothing.
		/// </summary>
		public static IEnumerable<T> Enumerate<T>(this T start, Func<T, T> next) where T : class
		{
			next = next ?? new Func<T, T>(x => null);

			for (T value = start; value != null; value = next(value))
			{
				yield return value;
			}
		}

		public static string Join(this IEnumerable<string> collection, string separator)
		{
			return Join(collection, separator, (i, s) => s);
		}

		public static string Join<T>(this IEnumerable<T> collection, string separator, Func<int, T, string> toString)
		{
			return Join(collection, (i, last) => separator, toString);
		}

		/// <summary>
		/// The separator receives the index of the item that follows it and whether that item is
		/// last; for a, b, c with (i, last) =&gt; last ? " and " : ", " the result is "a, b and c".
		/// </summary>
		public static string Join<T>(this IEnumerable<T> collection, Func<int, bool, string> separator, Func<int, T, string> toString)
		{
			Ensure.NotNull(collection, separator, toString);

			StringBuilder sb = new StringBuilder();
			Iterate(collection, (i, last) => sb.Append(separator(i, last)), (i, item) => sb.Append(toString(i, item)));
			return sb.ToString();
		}

		public static void Iterate<T>(this IEnumerable<T> collection, Action<int, bool> separate, Action<int, T> operate)
		{
			Ensure.NotNull(collection, separate, operate);

			// The sequence is copied to an array so its length is known for the last flag and it
			// is enumerated only once.
			T[] items = collection.ToArray();
			for (int i = 0; i < items.Length; ++i)
			{
				if (i > 0)
				{
					bool last = i == items.Length - 1;
					separate(i, last);
				}

				T item = items[i];
				operate(i, item);
			}
		}

		public static T GetAttribute<T>(MemberInfo member) where T : Attribute
		{
			Ensure.NotNull(member);
			// Inherited attributes are included; returns null when none match.
			return member.GetCustomAttributes(typeof(T), true).Cast<T>().FirstOrDefault();
		}

		public static Extensions GetUsedExtensions(this IEnumerable<Member> members)
		{
			// Null members are skipped and the flags are OR-ed together; an empty sequence gives
			// Extensions.None.
			return members
				.Where(m => m != null)
				.Aggregate(Extensions.None, (e, m) => e | m.UsedExtensions);
		}

		public static Extensions GetUsedExtensions(params Member[] members)
		{
			return GetUsedExtensions(members.AsEnumerable());
		}

	}
}
