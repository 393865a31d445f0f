/*
 * Converts a bound height into a maximum row height that is 20 units smaller.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace FTM.UI.ExDuplicates
{
	public class MaxRowHeightValue : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				throw new ArgumentException("MaxRowHeightValue expects a height value", "values");
			}
			// A height of 300 becomes 280; a value that is not a boxed double throws on the cast.
			return (double)value - 20;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
