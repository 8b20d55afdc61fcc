/*
 * A one-way WPF value converter that negates a boolean, for example turning IsChecked true into
 * IsEnabled false.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
namespace ElNotes
{
	public class BoolConverter : IValueConverter 
	{
	    public Object Convert(Object value, Type targetType, Object parameter,System.Globalization.CultureInfo culture){
	      // Unboxes the value directly, so a null or non-bool value throws instead of converting.
	      return !((bool)value);
	    }
	    public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture){
	      throw new NotSupportedException();
	    }
	}
}
