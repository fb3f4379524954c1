namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    /// Фоновый обработчик плагина. Чтобы он освобождался вместе с плагином, он должен также
    /// реализовать IDisposable.
    /// </summary>
    public interface IWorker
    {
    }
}
