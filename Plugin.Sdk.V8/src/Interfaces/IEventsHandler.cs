using System;

namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    /// Обработчик событий плагина; освобождается вместе с плагином.
    /// </summary>
    public interface IEventsHandler : IDisposable
    {
    }
}
