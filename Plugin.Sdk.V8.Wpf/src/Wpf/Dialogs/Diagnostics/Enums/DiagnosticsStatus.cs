namespace Plugin.Sdk.Wpf.Dialogs.Diagnostics.Enums
{
    /// <summary>
    /// Представляет статус элемента диагностики.
    /// </summary>
    public enum DiagnosticsStatus
    {
        /// <summary>
        /// Статус не определён.
        /// </summary>
        Unknown,

        /// <summary>
        /// Успех.
        /// </summary>
        Success,

        /// <summary>
        /// Ошибка.
        /// </summary>
        Error
    }
}
