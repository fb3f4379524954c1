/*
 * Maps a DiagnosticsStatus to a solid brush for WPF bindings: green for Success, red for Error and
 * yellow for anything else. Conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Plugin.Sdk.Wpf.Dialogs.Diagnostics.Enums;

namespace Plugin.Sdk.Wpf.Dialogs.Diagnostics.Converters
{
    /// <inheritdoc />
    public class DiagnosticsStatusToBrushConverter : IValueConverter
    {
        /// <summary>
        /// Цвет ошибка.
        /// </summary>
        private readonly Color _red = Color.FromRgb(237, 88, 1);
        /// <summary>
        /// Цвет успех.
        /// </summary>
        private readonly Color _green = Color.FromRgb(112, 185, 108);
        /// <summary>
        /// Стандартный цвет.
        /// </summary>
        private readonly Color _yellow = Color.FromRgb(255, 168, 0);

        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not a DiagnosticsStatus, including null, fall through to the yellow
            // default, as do statuses other than Success and Error.
            if (value is DiagnosticsStatus targetValue)
            {
                if (targetValue == DiagnosticsStatus.Success)
                    return new SolidColorBrush(_green);

                if (targetValue == DiagnosticsStatus.Error)
                    return new SolidColorBrush(_red);
            }

            // A new brush is created on every call from the shared colour fields.
            return new SolidColorBrush(_yellow);
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            DependencyProperty.UnsetValue;
    }
}
