using System;
using System.Windows;
using ReactiveUI;
using Splat;

namespace Plugin.Sdk.Wpf.Converters
{
    /// <summary>
    /// Представляет конвертер с логикой отображения элемент интерфейса по значению bool.
    /// </summary>
    public class BoolToVisibilityConverter : IBindingTypeConverter, IEnableLogger
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        public BoolToVisibilityConverter()
        {
            Not = false;
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        public BoolToVisibilityConverter(bool not)
        {
            Not = not;
        }

        /// <summary>
        /// Возвращает или задает инвертированное отображение элемента.
        /// </summary>
        public bool Not { get; set; }

        /// <inheritdoc />
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            // Affinity 100 makes ReactiveUI choose this converter for bool to Visibility; 0
            // declines every other type pair.
            if (fromType == typeof(bool) && toType == typeof(Visibility))
                return 100;

            return 0;
        }

        /// <inheritdoc />
        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            if (from is bool b)
            {
                // XOR with Not inverts the result: true with Not=false gives Visible, and true
                // with Not=true gives Hidden. Hidden still reserves layout space, unlike
                // Collapsed.
                result = b ^ Not ? Visibility.Visible : Visibility.Hidden;
                return true;
            }

            // A non-bool reports failure, and the result is only a placeholder.
            result = Visibility.Visible;
            return false;
        }
    }
}
