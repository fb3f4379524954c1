using System;
using System.Windows;
using ReactiveUI;
using Splat;

namespace Plugin.Sdk.Wpf.Converters
{
    /// <summary>
    /// Представляет конвертер с логикой для скрытия элемент интерфейса по значению bool true.
    /// </summary>
    public class TrueToHiddenConverter : IBindingTypeConverter, IEnableLogger
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        public TrueToHiddenConverter()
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
                // The inverse of TrueToVisibleConverter. Hidden keeps the element's layout space.
                result = b ? Visibility.Hidden : Visibility.Visible;
                return true;
            }

            // A non-bool reports failure and leaves the element visible by default.
            result = Visibility.Visible;
            return false;
        }
    }
}
