using System;
using System.Linq;
using ReactiveUI;
using Splat;

namespace Plugin.Sdk.Wpf.Converters.Presenters
{
    /// <summary>
    /// Представляет логику конвертация текста в привычный пин код.
    /// </summary>
    public class PinCodePresenter : IBindingTypeConverter, IEnableLogger
    {
        /// <summary>
        /// Форматировать пин код.
        /// </summary>
        /// <param name="value">Значение пин кода.</param>
        public static string FormatPinCodeNumber(string value) =>
            string.Join(" ", value.ToArray());

        /// <inheritdoc />
        public int GetAffinityForObjects(Type fromType, Type toType) =>
            fromType == typeof(string) && toType == typeof(string) ? 100 : 0;

        /// <summary>
        /// Конвертировать значение.
        /// </summary>
        /// <param name="pin">Значение пин кода.</param>
        public string? Convert(string? pin) => TryConvert(pin, typeof(string), null, out var result) ? (string)result : pin;

        /// <inheritdoc />
        public bool TryConvert(object? from, Type toType, object? conversionHint, out object result)
        {
            // Only strings are formatted; anything else is returned unchanged with false.
            if (from is string text)
            {
                result = FormatPinCodeNumber(text);
                return true;
            }

            result = from;
            return false;
        }
    }
}
