/*
 * Binds an enum value to a boolean by comparing names, and turns true back into the enum member
 * that the parameter names.
 */
using System;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Converters
{
	public class EnumMatchToBooleanConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
			if (value == null || parameter == null)
				return false;

			// Both sides are compared through ToString, ignoring case, so value Mode.Fast with
			// parameter "fast" gives true.
			string checkValue = value.ToString();
			string targetValue = parameter.ToString();
			return checkValue.Equals(targetValue,
				StringComparison.InvariantCultureIgnoreCase);
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
			if (value == null || parameter == null)
				return null;

			// False converts back to null, not to an enum member.
			if ((bool)value)
			{
				string useValue = parameter as string;
				// A Nullable<TEnum> target is unwrapped so Enum.Parse receives the enum type
				// itself.
				if (targetType.IsGenericType && targetType.GetGenericTypeDefinition() == typeof(Nullable<>))
					targetType = targetType.GetGenericArguments().First();
				return Enum.Parse(targetType, useValue);
			}
			return null;
		}

		/// <summary>
		/// Returns default(T) for a type known only at run time by closing the generic helper
		/// through reflection: typeof(int) gives a boxed 0, and a reference type gives null.
		/// </summary>
		public static object GetDefault(Type t)
		{
			Func<object> f = GetDefault<object>;
			return f.Method.GetGenericMethodDefinition().MakeGenericMethod(t).Invoke(null, null);
		}
		private static T GetDefault<T>()
		{
			return default(T);
		}
		#endregion
	}
}
