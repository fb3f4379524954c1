using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using Autofac;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.LogEventSinks;
using Plugin.Sdk.V8.Wpf.Dialogs.Notification;
using Plugin.Sdk.V8.Wpf.Dialogs.Wait;
using Plugin.Sdk.Wpf.Dialogs.Diagnostics;
using ReactiveUI;
using Serilog;
using Splat;

namespace Plugin.Sdk
{
	/// <summary>
	/// The start of a plugin: its constructor builds the container of the SDK's and the plugin's
	/// services, and Dispose tears it down.
	/// </summary>
	public abstract class EntryPointWpf<TFrontPlugin, TGeneralConstantsService> : IDisposable
		where TFrontPlugin : IFrontPlugin, new()
		where TGeneralConstantsService : IGeneralConstantsService
	{
		private readonly IContainer _container;

		protected EntryPointWpf()
		{
			// Every level reaches the host's log: Error with its exception, Fatal as an error,
			// the rest as information.
			var logger = new LoggerConfiguration()
				.WriteTo.Sink(new CustomSink(null, Error, Warn, Info, Info, Info, Error))
				.CreateLogger();

			var builder = PreBuild(new ContainerBuilder(), GetType().Assembly);
			builder.RegisterInstance(logger).As<Serilog.ILogger>();
			_container = builder.Build();
			V8.Wpf.PluginContext.SetContainer(_container);

			// RoutedViewHost finds the views through Splat: the SDK's three dialog views are registered
			// by name (AppRouter has no parameterless constructor and comes from the container),
			// the plugin's own views through its assembly.
			Locator.CurrentMutable.Register(() => new NotificationView(), typeof(IViewFor<NotificationViewModel>));
			Locator.CurrentMutable.Register(() => new WaitView(), typeof(IViewFor<WaitViewModel>));
			Locator.CurrentMutable.Register(() => new DiagnosticsView(), typeof(IViewFor<DiagnosticsViewModel>));
			Locator.CurrentMutable.RegisterViewsForViewModels(GetType().Assembly);

			foreach (var registration in _container.ComponentRegistry.Registrations
				         .Where(registration => registration.Activator.LimitType.GetCustomAttribute<PrecreationAttribute>() != null))
			{
				_container.ResolveService(registration.Services.First());
			}
		}

		/// <summary>
		/// Processors and handlers registered with the plugin are tied to it and released with it.
		/// </summary>
		public CompositeDisposable Subscription { get; } = new();

		public virtual ContainerBuilder PreBuild(ContainerBuilder builder, Assembly assembly)
		{
			return builder
				.AddPluginConfigurations(new TFrontPlugin())
				.AddGeneralConstantsService<TGeneralConstantsService>()
				.AddAndRegisterWorkers(assembly, Subscription)
				.AddAndRegisterHandlers(assembly, Subscription)
				.AddAndRegisterPluginStateHandler(Subscription);
		}

		public abstract void Info(string msg);

		public abstract void Warn(string msg);

		public abstract void Error(string msg, Exception ex);

		public abstract void Error(string msg);

		public void Dispose()
		{
			Subscription.Dispose();
			_container.Dispose();
		}
	}
}
