using Plugin.Sdk.Interfaces;

namespace Plugin.Sdk.Services;

/// <summary>
/// Резолвер-заглушка, ничего не делает.
/// </summary>
internal sealed class NoopPluginUserResolver : IPluginUserResolver
{
    /// <summary>
    /// Left empty so callers can invoke it without checking which resolver they hold.
    /// </summary>
    public void EnsureResolved()
    {
        // Нечего резолвить.
    }
}
