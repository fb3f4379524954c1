using System;
using System.Windows;
using ReactiveUI;
using Splat;

namespace Plugin.Sdk.Wpf.Converters
{
    /// <summary>
    /// Представляет конвертер с логикой для отображения элемент интерфейса по значению bool  true.
    /// </summary>
    public class TrueToVisibleConverter : IBindingTypeConverter, IEnableLogger
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        public TrueToVisibleConverter()
        {
            //Nothing
        }

        /// <inheritdoc />
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            if (fromType == typeof(bool) && toType == typeof(Visibility))
                return 100;

            return 0;
        }

        /// <inheritdoc />
        public bool TryConvert(object from, Type toType, object? conversionHint, out object result)
        {
            if (from is bool b)
            {
                // Hidden rather than Collapsed, so the layout does not shift when the value
                // toggles.
                result = b ? Visibility.Visible : Visibility.Hidden;
                return true;
            }

            // A non-bool reports failure with Hidden, the opposite default of
            // TrueToHiddenConverter.
            result = Visibility.Hidden;
            return false;
        }
    }
}
