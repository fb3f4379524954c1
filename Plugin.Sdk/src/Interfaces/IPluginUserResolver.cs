namespace Plugin.Sdk.Interfaces;

/// <summary>
/// Резолвер пользователя PluginUser, от имени которого работает плагин.
/// </summary>
public interface IPluginUserResolver
{
    void EnsureResolved();
}
