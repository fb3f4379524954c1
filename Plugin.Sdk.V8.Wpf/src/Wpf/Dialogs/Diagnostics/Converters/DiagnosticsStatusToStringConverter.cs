/*
 * Turns Success and Error statuses into Russian labels for a WPF binding. Every other value yields
 * no label.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Plugin.Sdk.Wpf.Dialogs.Diagnostics.Enums;

namespace Plugin.Sdk.Wpf.Dialogs.Diagnostics.Converters
{
    /// <inheritdoc />
    public class DiagnosticsStatusToStringConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DiagnosticsStatus targetValue)
            {
                if (targetValue == DiagnosticsStatus.Success)
                    return "Успех";

                if (targetValue == DiagnosticsStatus.Error)
                    return "Ошибка";
            }

            // UnsetValue tells the binding that no value was produced, so it uses its fallback
            // value instead of a string.
            return DependencyProperty.UnsetValue;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            DependencyProperty.UnsetValue;
    }
}
