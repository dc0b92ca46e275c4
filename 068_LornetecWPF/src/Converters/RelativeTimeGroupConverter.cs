/*
 * Maps a bound DateTime to a grouping label from Utils.DateToTimeGroupingString, passing
 * ShowTimeOfDay through; non-dates and failures yield null, and the conversion is one-way.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetFramework;

namespace Lornetec.WPF.Converters
{
    [ValueConversion(typeof(DateTime), typeof(string))]
    public class RelativeTimeGroupConverter : IValueConverter
    {
        private bool showTimeOfDay_;

        private readonly DateTime? fixedNow_;

        [DefaultValue(false)]
        public bool ShowTimeOfDay
        {
            get => showTimeOfDay_;
            set => showTimeOfDay_ = value;
        }

        public RelativeTimeGroupConverter()
        {
            // Both the default and the fixed-time constructor start with ShowTimeOfDay off.
            ShowTimeOfDay = false;
        }

        public RelativeTimeGroupConverter(DateTime? fixedNowValue) :
            this()
        {
            fixedNow_ = fixedNowValue;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Null or any non-DateTime value returns null without reaching the formatter.
                if (!(value is DateTime))
                {
                    return null;
                }
                DateTime someDate = (DateTime)value;
                return Utils.DateToTimeGroupingString(someDate, ShowTimeOfDay);
            }
            catch (Exception ex)
            {
                // Errors are published through the shared exception handler and the binding
                // receives null instead of an exception.
                ExceptionsPubSub.Instance.RequestHandling(ex);
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
