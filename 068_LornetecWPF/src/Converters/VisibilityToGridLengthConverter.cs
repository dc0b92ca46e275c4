/*
 * Picks a row or column size from a Visibility: Visible gets WhenVisible, every other value gets
 * WhenHidden, and writes back are ignored.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Lornetec.WPF.Converters
{
    public class VisibilityToGridLengthConverter : IValueConverter
    {
        private GridLength whenVisible_;
        private GridLength whenHidden_;

        public GridLength WhenVisible
        {
            get => whenVisible_;
            set => whenVisible_ = value;
        }

        public GridLength WhenHidden
        {
            get => whenHidden_;
            set => whenHidden_ = value;
        }

        public VisibilityToGridLengthConverter()
        {
            // By default a visible item takes one star share of the space and a hidden one
            // collapses to zero pixels.
            WhenVisible = new GridLength(1, GridUnitType.Star);
            WhenHidden = new GridLength(0);
        }

        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            if (value is Visibility)
            {
                Visibility visibility = (Visibility)value;

                if (visibility == Visibility.Visible)
                {
                    return WhenVisible;
                }
            }

            // Hidden, Collapsed, null and non-Visibility values all land here.
            return WhenHidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            // Binding.DoNothing leaves the source untouched when the grid size changes.
            return Binding.DoNothing;
        }
    }
}
