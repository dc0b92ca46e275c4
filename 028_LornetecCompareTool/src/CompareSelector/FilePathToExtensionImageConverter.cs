/*
 * WPF binding converter that turns a FileName or a string path into the image
 * IconExtensions.GetNewIcon returns for it; converting back is not supported.
 */
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.WPF.Extensions;
using System;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Data;

namespace Lornetec.CompareTool.CompareSelector {

    public class FilePathToExtensionImageConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // FileName is matched before string; null or any other value falls back to the icon
            // GetNewIcon returns for the name temp.pdf.
            ImageSource imageSource = value switch {
                FileName fileName => IconExtensions.GetNewIcon(fileName),
                string filePath => IconExtensions.GetNewIcon(filePath),
                _ => IconExtensions.GetNewIcon("temp.pdf")
            };

            return imageSource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
