using Plugin.Sdk.Wpf.Dialogs.Diagnostics.Enums;

namespace Plugin.Sdk.Wpf.Dialogs.Diagnostics.Models
{
    /// <summary>
    /// Представляет элемент диагностики.
    /// </summary>
    public class DiagnosticItem
    {
        /// <summary>
        /// Возвращает или задает имя.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Возвращает или задает информацию.
        /// </summary>
        public string Information { get; set; }

        /// <summary>
        /// Возвращает или задает статус.
        /// </summary>
        public DiagnosticsStatus Status { get; set; }
    }
}
