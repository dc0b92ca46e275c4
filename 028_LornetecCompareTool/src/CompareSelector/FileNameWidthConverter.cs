/*
 * WPF binding converter that takes a double width, subtracts 100 and halves the rest; values that
 * are not doubles pass through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lornetec.CompareTool.CompareSelector {

    public class FileNameWidthConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is double width) {
                // For example, a width of 300 gives (300 - 100) / 2 = 100.
                return (width - 100) / 2 ;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
