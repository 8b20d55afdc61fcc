/*
 * A one-way WPF converter that adds a numeric offset, given as the converter parameter string, to
 * a double binding value.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
namespace ElNotes
{
	public class MathConverter : IValueConverter 
	{
	    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	    {
	        double d = (double)value;
	        // The parameter is parsed with the current culture. For example, a value of 100 with
	        // the parameter "-20" gives 80.
	        return (d + double.Parse((string)parameter));
	    }
	    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture){
	      throw new NotSupportedException();
	   }
	}	
}
