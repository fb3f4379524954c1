/*
 * Adds the SDK's own services, dialog view models and router types to an Autofac builder. It
 * returns the same builder, so more registrations can be chained before Build.
 */
using Autofac;
using LazyCache;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Plugin.Sdk.V8.Wpf.Dialogs.Notification;
using Plugin.Sdk.V8.Wpf.Dialogs.Wait;
using Plugin.Sdk.V8.Wpf.Interfaces;
using Plugin.Sdk.V8.Wpf.Services;
using Plugin.Sdk.V8.Wpf.ViewModels;
using Plugin.Sdk.V8.Wpf.Views;
using Plugin.Sdk.Wpf.Dialogs.Diagnostics;
using Serilog;

namespace Plugin.Sdk.Extensions.Builder
{
    public static class SdkContext
    {
        /// <summary>
        /// Registers what the SDK's own classes ask for. Services are single instances; windows and
        /// view models are new for each resolve.
        /// </summary>
        public static ContainerBuilder AddAndRegisterSdkServices(this ContainerBuilder builder)
        {
            builder.RegisterType<PluginMetricService>().As<IPluginMetricService>().SingleInstance();
            // OnActivated runs once, when the single instance is first created, so the database is
            // set up before any caller gets the service.
            builder.RegisterType<LocalCacheService>().As<ILocalCacheService>().SingleInstance()
                .OnActivated(args => args.Instance.InitializeDataBase());
            // A delegate builds the cache and resolves ILogger from the container, so an ILogger
            // registration must exist by the time IAppCache is first resolved, or that resolve
            // fails.
            builder.Register(context => new SdkAppCache(new CachingService(), context.Resolve<ILogger>()))
                .As<IAppCache>().SingleInstance();
            builder.RegisterType<OrgStructureContextService>().As<IOrgStructureContext>().SingleInstance();
            builder.RegisterType<DialogService>().As<IDialogService>().SingleInstance();
            builder.RegisterType<DialogNotifyService>().As<IDialogNotifyService>().SingleInstance();

            builder.RegisterType<AppRouterScreen>();
            builder.RegisterType<AppRouter>();
            builder.RegisterType<DiagnosticsViewModel>();
            builder.RegisterType<NotificationViewModel>();
            builder.RegisterType<WaitViewModel>();

            return builder;
        }
    }
}
