using System;
using System.Linq;
using ReactiveUI;
using Splat;

namespace Plugin.Sdk.Wpf.Converters.Presenters
{
    /// <summary>
    /// Представляет логику конвертация текста в привычный пароля.
    /// </summary>
    public class PasswordPresenter : IBindingTypeConverter, IEnableLogger
    {
        /// <summary>
        /// Форматировать пароль.
        /// </summary>
        /// <param name="value">Значение пароля.</param>
        public static string FormatPassword(string value) =>
            new string(value.Select(c => '*').ToArray());

        /// <inheritdoc />
        public int GetAffinityForObjects(Type fromType, Type toType) =>
            fromType == typeof(string) && toType == typeof(string) ? 100 : 0;

        /// <summary>
        /// Конвертировать значение.
        /// </summary>
        /// <param name="text">Значение пароля.</param>
        public string? Convert(string? text) => TryConvert(text, typeof(string), null, out var result) ? (string)result : text;

        /// <inheritdoc />
        public bool TryConvert(object? from, Type toType, object? conversionHint, out object result)
        {
            // Non-string input, including null, is returned unchanged with false, so Convert
            // echoes it.
            if (from is string text)
            {
                result = FormatPassword(text);
                return true;
            }

            result = from;
            return false;
        }
    }
}
