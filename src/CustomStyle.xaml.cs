/*
 * Value converters for WPF bindings that turn whether a bound value is null into a bool or a
 * button label. All three are one-way.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LicenseManagerForRvt.Helpers
{
    public class NullToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value == null; // Return true if null

        /// <summary>
        /// Binding.DoNothing leaves the source untouched if a two-way binding pushes a value back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => Binding.DoNothing;
    }

    public class NotNullToBoolConverter : IValueConverter
    {
        /// <summary>
        /// Any non-null value yields true, including an empty string or zero.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value != null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => Binding.DoNothing;
    }

    public class StatusConverter : IValueConverter
    {
        /// <summary>
        /// Only nullness picks the label; the value's content is never inspected.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value == null ? "Enable" : "Disable";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => Binding.DoNothing;
    }
}
