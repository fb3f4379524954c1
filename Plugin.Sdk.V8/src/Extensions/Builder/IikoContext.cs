/*
 * Extension methods on Autofac's ContainerBuilder wire the plugin into a container: the plugin's
 * own configuration, a constants service, the PluginContext services, and every worker, events
 * handler, payment processor and cheque task processor found in a given assembly. Each scanned
 * type is a single instance whose OnActivated callback runs when Autofac first builds it and adds
 * it, or the handle returned by PluginContext.Operations, to one shared CompositeDisposable, so
 * disposing that object tears them down together. Each callback resolves Serilog.ILogger from the
 * container, so a logger must be registered before these types are resolved. Every method returns
 * the same builder so calls can chain.
 */
using System;
using System.Reactive.Disposables;
using System.Reflection;
using Autofac;
using Plugin.Sdk.Handlers;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Exceptions;
using IFrontPlugin = Plugin.Sdk.Interfaces.IFrontPlugin;

namespace Plugin.Sdk.Extensions.Builder
{
    public static class IikoContext
    {
        /// <summary>
        /// Fallback PIN, used only when the constants service's IikoUserPin is null; an empty
        /// string from the service is passed on as it is.
        /// </summary>
        private const string IikoUserPin = "YOUR_PIN";

        public static ContainerBuilder AddPluginConfigurations(this ContainerBuilder builder, IFrontPlugin frontPlugin)
        {
            // The plugin receives the builder itself and can add any registrations of its own
            // before the container is built.
            frontPlugin.Configuration(builder);

            return builder;
        }

        public static ContainerBuilder AddGeneralConstantsService<T>(this ContainerBuilder builder) where T : IGeneralConstantsService
        {
            // SingleInstance gives one constants object per container, shared by every consumer,
            // including the credentials delegate in AddIiko.
            builder.RegisterType<T>().As<IGeneralConstantsService>().SingleInstance();

            return builder;
        }

        public static ContainerBuilder AddAndRegisterWorkers(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription)
        {
            // The filter keeps any type in the assembly that implements IWorker, and
            // RegisterAssemblyTypes registers each as its own concrete type by default. Nothing is
            // added to the subscription until something resolves that type.
            builder.RegisterAssemblyTypes(assembly).Where(type => typeof(IWorker).IsAssignableFrom(type)).SingleInstance().OnActivated(args =>
            {
                var logger = args.Context.Resolve<Serilog.ILogger>();
                var worker = args.Instance as IWorker;
                try
                {
                    // The IDisposable cast throws for a worker that isn't disposable; that case
                    // lands in the catch below, so the worker is still handed out but is not part
                    // of the subscription.
                    subscription.Add((IDisposable)worker!);
                    logger.Information("Worker {WorkerName} was registered.", worker!.GetType().Name);
                }
                catch (Exception e)
                {
                    // Failures are only logged, so activation still succeeds and the caller gets
                    // the instance.
                    logger.Error(e, e.Message);
                }
            });

            return builder;
        }

        public static ContainerBuilder AddAndRegisterPluginStateHandler(this ContainerBuilder builder, CompositeDisposable subscription)
        {
            // Unlike the scanned registrations, this one type is registered directly and added to
            // the subscription without a cast.
            builder.RegisterType<PluginStateHandler>().SingleInstance().OnActivated(args =>
            {
                var logger = args.Context.Resolve<Serilog.ILogger>();
                var handler = args.Instance;
                try
                {
                    subscription.Add(handler);
                    logger.Information("Handler {HandlerName} was registered.", handler.GetType().Name);
                }
                catch (Exception e)
                {
                    logger.Error(e, e.Message);
                }
            });

            return builder;
        }


        public static ContainerBuilder AddAndRegisterHandlers(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription)
        {
            builder.RegisterAssemblyTypes(assembly).Where(type => typeof(IEventsHandler).IsAssignableFrom(type)).SingleInstance().OnActivated(args =>
            {
                var logger = args.Context.Resolve<Serilog.ILogger>();
                var handler = args.Instance as IEventsHandler;
                try
                {
                    // IEventsHandler instances are added without an IDisposable cast.
                    subscription.Add(handler!);
                    logger.Information("Handler {HandlerName} was registered.", handler!.GetType().Name);
                }
                catch (Exception e)
                {
                    logger.Error(e, e.Message);
                }
            });

            return builder;
        }
        
        public static ContainerBuilder AddAndRegisterPaymentProcessors(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription)
        {
            builder.RegisterAssemblyTypes(assembly).Where(type => typeof(IPaymentProcessor).IsAssignableFrom(type)).SingleInstance().OnActivated(args =>
            {
                var logger = args.Context.Resolve<Serilog.ILogger>();
                var processor = args.Instance as IPaymentProcessor;
                try
                {
                    // The handle returned by RegisterPaymentSystem goes into the subscription, not
                    // the processor itself, and every processor is registered with the same
                    // arguments: false and FiscalPaymentTypeGroup.Cash.
                    subscription.Add(PluginContext.Operations.RegisterPaymentSystem(processor!, false, FiscalPaymentTypeGroup.Cash));
                    logger.Information("Payment processor {ProcessorName} was registered.", processor!.GetType().Name);
                }
                catch (LicenseRestrictionException e)
                {
                    logger.Information(e, "Payment processor {ProcessorName} wasn't registered.", processor!.GetType().Name);
                }
                catch (PaymentSystemRegistrationException)
                {
                    logger.Information("Payment processor {ProcessorName} already registered.", processor!.GetType().Name);
                }
                catch (Exception e)
                {
                    logger.Error(e, e.Message);
                }
            });

            return builder;
        }
        
        public static ContainerBuilder AddAndRegisterChequeTaskProcessor(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription)
        {
            builder.RegisterAssemblyTypes(assembly).Where(type => typeof(IChequeTaskProcessor).IsAssignableFrom(type)).SingleInstance().OnActivated(args =>
            {
                var logger = args.Context.Resolve<Serilog.ILogger>();
                var processor = args.Instance as IChequeTaskProcessor;
                try
                {
                    // As with payment processors, the handle returned by
                    // RegisterChequeTaskProcessor is what gets disposed with the subscription.
                    subscription.Add(PluginContext.Operations.RegisterChequeTaskProcessor(processor!));
                    logger.Information("Cheque processor {ProcessorName} was registered.", processor!.GetType().Name);
                }
                catch (LicenseRestrictionException e)
                {
                    logger.Information(e, "Cheque processor {ProcessorName} wasn't registered.", processor!.GetType().Name);
                }
                catch (Exception e)
                {
                    logger.Error(e, e.Message);
                }
            });

            return builder;
        }
        
        public static ContainerBuilder AddIiko(this ContainerBuilder builder)
        {
            // Each delegate reads PluginContext when the service is resolved, not when the
            // container is built. No lifetime is given, so Autofac's default runs the delegate
            // again on every resolve.
            builder.Register(_ => PluginContext.Log).As<ILog>();
            builder.Register(_ => PluginContext.Services).As<IServiceProvider>();
            builder.Register(_ => PluginContext.Licensing).As<ILicensingService>();
            builder.Register(_ => PluginContext.Operations).As<IOperationService>();
            builder.Register(_ => PluginContext.Integration).As<IPluginIntegrationService>();
            builder.Register(_ => PluginContext.Notifications).As<INotificationService>();
            // Credentials are made on each resolve. First a PIN login is tried, with the PIN taken
            // from the constants service or, when that is null, from the constant above. Any
            // exception from that login moves on to the default credentials.
            builder.Register(context =>
            {
                var pin = context.Resolve<IGeneralConstantsService>().IikoUserPin ?? IikoUserPin;
                try
                {
                    return PluginContext.Operations.AuthenticateByPin(pin);
                }
                catch (Exception e)
                {
                    context.Resolve<Serilog.ILogger>().Error(e, "Не найден пользователь с указанным пином. Будут применены стандартные Credentials");
                    try
                    {
                     // Only AuthenticationException is caught here, so any other exception from
                     // GetDefaultCredentials escapes the delegate and fails the resolution.
                     return PluginContext.Operations.GetDefaultCredentials();
                    }
                    catch (AuthenticationException ex)
                    {
                        context.Resolve<Serilog.ILogger>().Error(ex, "Не удалось применить стандартные Credentials для плагина");
                        // When both attempts fail, the delegate gives null, which Autofac refuses:
                        // resolving ICredentials then throws DependencyResolutionException.
                        return default;
                    }
                }
            }).As<ICredentials>();

            return builder;
        }
    }
}
