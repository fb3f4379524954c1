namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    /// Константы плагина.
    /// </summary>
    public interface IGeneralConstantsService
    {
        /// <summary>
        /// Пин пользователя, от имени которого работает плагин; null - пин SDK по умолчанию.
        /// </summary>
        string IikoUserPin { get; }

        /// <summary>
        /// Ключ AppMetrica.
        /// </summary>
        string AppMetricaToken { get; }
    }
}
