namespace Plugin.Sdk.Models;

/// <summary>Описание одной страны: код набора, регион и лимит цифр, которые вводит оператор.</summary>
public readonly struct CountryPhoneEntry
{
    /// <summary>
    /// No validation is done. CallingCode is kept without "+", and MaxLength counts only national
    /// digits.
    /// </summary>
    public CountryPhoneEntry(string callingCode, string iso2, int maxLength)
    {
        CallingCode = callingCode;
        Iso2 = iso2;
        MaxLength = maxLength;
    }

    /// <summary>Код набора без ведущего знака «+» (например <c>"7"</c>, <c>"44"</c>).</summary>
    public string CallingCode { get; }

    /// <summary>Двухбуквенный ISO 3166-1 alpha-2 регион страны (например <c>"RU"</c>, <c>"GB"</c>).</summary>
    public string Iso2 { get; }

    /// <summary>Максимум цифр, которые ожидает мобильный номер без кода страны.</summary>
    public int MaxLength { get; }
}
