namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    /// Отправка событий аналитики.
    /// </summary>
    public interface IPluginMetricService
    {
        void ReportEvent(string key);

        void ReportEvent<T>(string key, T customData) where T : class;
    }
}
