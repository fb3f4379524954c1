/*
 * Sets up the WPF plugin entry point for the V8 front API. PreBuild adds front-API,
 * payment-processor, cheque-task-processor and SDK service registrations to the Autofac builder
 * and then passes the builder to the base PreBuild. The logging overrides send every message to
 * PluginContext.Log.
 */
using System;
using Autofac;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using System.Reflection;

namespace Plugin.Sdk
{
	public abstract class EntryPointWpfV8<TFrontPlugin, TGeneralConstantsService> : EntryPointWpf<TFrontPlugin,
		TGeneralConstantsService>,
		Resto.Front.Api.IFrontPlugin
		where TFrontPlugin : Plugin.Sdk.Interfaces.IFrontPlugin, new()
		where TGeneralConstantsService : IGeneralConstantsService
	{
		public override ContainerBuilder PreBuild(ContainerBuilder builder, Assembly assembly)
		{
			// The two processor registrations get the plugin assembly and Subscription. All four
			// additions run before the base PreBuild call.
			builder
				.AddIiko()
				.AddAndRegisterPaymentProcessors(assembly, Subscription)
				.AddAndRegisterChequeTaskProcessor(assembly, Subscription)
				.AddAndRegisterSdkServices();

			return base.PreBuild(builder, assembly);
		}
		
		public override void Info(string msg)
		{
			PluginContext.Log.Info(msg);
		}

		public override void Warn(string msg)
		{
			PluginContext.Log.Warn(msg);
		}

		public override void Error(string msg, Exception ex)
		{
			// A null exception goes to the message-only overload, so Error(msg, ex) is never
			// called with null.
			if (ex is null)
			{
				PluginContext.Log.Error(msg);
				return;
			}

			PluginContext.Log.Error(msg, ex);
		}

		public override void Error(string msg)
		{
			Error(msg, null);
		}
	}
}
