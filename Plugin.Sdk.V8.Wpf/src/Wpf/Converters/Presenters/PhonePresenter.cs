/*
 * Formats phone text for ReactiveUI string-to-string bindings by keeping only the digits and
 * splitting them into groups after a country code. FormatPhoneNumber asks
 * PhoneCountryCodeValidator whether the leading 4, 3, 2 or 1 digits form a valid code, trying the
 * longest first, and picks the grouping for that code length. TryConvert and Convert pass strings
 * through it.
 */
using System;
using System.Linq;
using Plugin.Sdk.Wpf.Validators;
using ReactiveUI;
using Splat;

namespace Plugin.Sdk.Wpf.Converters.Presenters
{
    /// <summary>
    /// Представляет логику конвертация текста в привычного телефона.
    /// </summary>
    public class PhonePresenter : IBindingTypeConverter, IEnableLogger
    {
        /// <summary>
        /// Форматировать телефон.
        /// </summary>
        /// <param name="value">Значение телефона.</param>
        /// <remarks>
        /// Формат телефона (например): +7 900 000 00 00
        /// </remarks>
        public static string FormatPhoneNumber(string value)
        {
            value ??= string.Empty;

            const string format = "+{0} {1} {2} {3} {4}";
            var validator = new PhoneCountryCodeValidator();
            // Twelve spaces of padding keep every Substring below in range, since the furthest one
            // reads up to the twelfth character. Missing digits therefore show up as blanks, and
            // digits beyond the groups are dropped.
            var text = new string(value.Where(char.IsDigit).ToArray()) + "            ";
            var splitText = string.Empty;

            // The first accepted prefix wins, so a 4-digit code is preferred over any shorter code
            // it starts with.
            for (var i = 4; i > 0; i--)
            {
                var splitValue = text.Substring(0, i);
                var validate = validator.Validate(splitValue);

                if (!validate.IsValid) 
                    continue;

                splitText = text.Substring(i, text.Length - i);

                // A 4-digit code leaves room for only three groups, of 3, 2 and 2 digits.
                if (i == 4) 
                    return string.Format("+{0} {1} {2} {3}", splitValue, splitText.Substring(0, 3), splitText.Substring(3, 2), splitText.Substring(5, 2));
                if (i == 3) 
                    return string.Format(format, splitValue, splitText.Substring(0, 2), splitText.Substring(2, 3), splitText.Substring(5, 2), splitText.Substring(7, 2));
                if (i == 2) 
                    return string.Format(format, splitValue, splitText.Substring(0, 3), splitText.Substring(3, 3), splitText.Substring(6, 2), splitText.Substring(8, 2));
                // Example: for 79000000000, if '7' is the first accepted prefix, the rest splits
                // 3, 3, 2, 2 into +7 900 000 00 00.
                if (i == 1) 
                    return string.Format(format, splitValue, splitText.Substring(0, 3), splitText.Substring(3, 3), splitText.Substring(6, 2), splitText.Substring(8, 2));
            }

            // When no prefix is accepted, the first digit is still treated as the code, with the
            // same 1-3-3-2-2 split.
            return string.Format(format, text.Substring(0, 1),text.Substring(1, 3), text.Substring(4, 3), text.Substring(7, 2), text.Substring(9, 2));
        }

        /// <inheritdoc />
        public int GetAffinityForObjects(Type fromType, Type toType) =>
            fromType == typeof(string) && toType == typeof(string) ? 100 : 0;

        /// <summary>
        /// Конвертировать значение.
        /// </summary>
        /// <param name="phone">Значение телефона.</param>
        public string? Convert(string? phone) => TryConvert(phone, typeof(string), null, out var result) ? (string)result : phone;

        /// <inheritdoc />
        public bool TryConvert(object? from, Type toType, object? conversionHint, out object result)
        {
            if (from is string text)
            {
                result = FormatPhoneNumber(text);
                return true;
            }

            result = from;
            return false;
        }
    }
}
