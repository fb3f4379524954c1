using Autofac;

namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    /// Собственные регистрации плагина, которые SDK добавляет в контейнер при старте.
    /// </summary>
    public interface IFrontPlugin
    {
        void Configuration(ContainerBuilder builder);
    }
}
