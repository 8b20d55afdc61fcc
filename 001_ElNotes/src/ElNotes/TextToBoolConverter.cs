/*
 * A one-way WPF converter that gives true for any non-empty string, so that text presence can
 * drive a bool property.
 */
using System.Windows;
using System.Windows.Data;
namespace ElNotes
{
	public class TextToBoolConverter : IValueConverter 
	{
	    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
	    {
	        // Null and "" give false and "a" gives true. A value that is not a string throws on
	        // the cast.
	        return !(string.IsNullOrEmpty((string)value));
	    }
	    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture){
	      throw new System.NotSupportedException();
	    }
	}
}
