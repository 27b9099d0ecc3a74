using System;
using System.Globalization;
using Xamarin.Forms;

namespace IXVORIX
{
    // App.xaml "StringEmptyToBool": true when the bound string has text.
    public class StringNullOrEmptyBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value, an empty string or a value that is not a string all give false.
            return !string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter works one way only; a two-way binding throws here.
            throw new NotImplementedException();
        }
    }
}
