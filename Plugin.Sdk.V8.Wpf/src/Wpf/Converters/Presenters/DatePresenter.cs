/*
 * Reformats date text for ReactiveUI string-to-string bindings. FormatDate parses the text and
 * writes it as a two-digit day, a two-digit month and a four-digit year separated by dots, or
 * returns an underscore mask when parsing fails. TryConvert and Convert pass strings through it.
 */
using System;
using ReactiveUI;
using Splat;

namespace Plugin.Sdk.Wpf.Converters.Presenters
{
    /// <summary>
    /// Представляет логику конвертация текста в привычный даты.
    /// </summary>
    public class DatePresenter : IBindingTypeConverter, IEnableLogger
    {
        /// <summary>
        /// Форматировать дату.
        /// </summary>
        /// <param name="value">Значение текста.</param>
        public static string FormatDate(string value)
        {
            // Null becomes empty, so parsing fails and the mask is returned instead of an
            // exception.
            value ??= string.Empty;

            if (DateTime.TryParse(value, out var date))
                return date.ToString("dd.MM.yyyy");

            return "__.__.____";
        }
        
        /// <inheritdoc />
        public int GetAffinityForObjects(Type fromType, Type toType) =>
            fromType == typeof(string) && toType == typeof(string) ? 100 : 0;

        /// <summary>
        /// Конвертировать значение.
        /// </summary>
        /// <param name="date">Значение даты.</param>
        public string? Convert(string? date) => TryConvert(date, typeof(string), null, out var result) ? (string)result : date;

        /// <inheritdoc />
        public bool TryConvert(object? from, Type toType, object? conversionHint, out object result)
        {
            if (from is string text)
            {
                result = FormatDate(text);
                return true;
            }

            // Null or non-string input is handed back unchanged with false, so Convert then
            // returns its own argument as is.
            result = from;
            return false;
        }
    }
}
