using System;
using System.Globalization;
using System.Reflection;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Converters
{
	/// <summary>
	/// Calls a parameterless public method, named by the converter parameter, on the bound value
	/// and shows its result.
	/// </summary>
	public sealed class MethodToValueConverter : IValueConverter
	{
		/// <summary>
		/// Converts a value.
		/// </summary>
		/// <param name="value">The value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>
		/// A converted value. If the method returns <see langword="null"/>, the valid null value is used.
		/// </returns>
		public object Convert(
			object value,
			Type targetType,
			object parameter,
			CultureInfo culture)
		{
			var methodName = parameter as string;

			// With no value or no method name, the value passes through unchanged.
			if (value == null || methodName == null)
			{
				return value;
			}

			// Only a public instance method taking no arguments matches; overloads with parameters
			// are ignored.
			var method = value.GetType().GetMethod(methodName, new Type[0]);

			// An unknown method name is not an error; the original value is shown instead.
			if (method == null)
			{
				return value;
			}

			// Any exception thrown by the method surfaces wrapped in a TargetInvocationException.
			return method.Invoke(value, new object[0]);
		}

		/// <summary>
		/// Not supported; this converter only works one way.
		/// </summary>
		/// <param name="value">The value that is produced by the binding target.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <exception cref="NotSupportedException">Always thrown.</exception>
		public object ConvertBack(
			object value,
			Type targetType,
			object parameter,
			CultureInfo culture)
		{
			throw new NotSupportedException("MethodToValueConverter can only be used for one way conversion.");
		}
	}
}
