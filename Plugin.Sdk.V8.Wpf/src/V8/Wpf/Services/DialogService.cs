/*
 * Resolves routable view models from the Autofac container with named constructor parameters and
 * pushes them onto a ReactiveUI router. That router is either one the caller owns or one inside a
 * newly resolved AppRouter window. Window work runs synchronously on the WPF dispatcher, so
 * ShowDialog blocks until the modal window closes, while Show returns the view model once the
 * window is open. The container is read from PluginContext when the service is built, so
 * SetContainer has to be called first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autofac;
using DynamicData.Kernel;
using Plugin.Sdk.V8.Wpf.Dialogs.Notification;
using Plugin.Sdk.V8.Wpf.Dialogs.Wait;
using Plugin.Sdk.V8.Wpf.Enums;
using Plugin.Sdk.V8.Wpf.Extensions;
using Plugin.Sdk.V8.Wpf.Helpers;
using Plugin.Sdk.V8.Wpf.Interfaces;
using Plugin.Sdk.V8.Wpf.Views;
using Plugin.Sdk.Wpf.Dialogs.Diagnostics;
using Plugin.Sdk.Wpf.Dialogs.Diagnostics.Models;
using ReactiveUI;
using Serilog;
using Application = System.Windows.Application;

namespace Plugin.Sdk.V8.Wpf.Services;

internal class DialogService : IDialogService
{
    private readonly ILogger _logger;

    public DialogService(ILogger logger)
    {
        _logger = logger;
        // Captured once; a later SetContainer call does not reach an existing instance.
        Container = PluginContext.Container;
    }

    public IContainer Container { get; private set; }

    public T Navigate<T>(IScreen screen, params NamedParameter[] parameters) where T : IRoutableViewModel
    {
        // Adds the screen under the name "screen" and then continues with its router, so a view
        // model constructor can take parameters named screen and router.
        parameters = parameters.Append(new NamedParameter("screen", screen)).AsArray();
        return Navigate<T>(screen.Router, parameters);
    }

    public T Navigate<T>(RoutingState router, params NamedParameter[] parameters) where T : IRoutableViewModel
    {
        parameters = parameters.Append(new NamedParameter("router", router)).AsArray();
        var viewModel = Container.Resolve<T>(parameters);
        // If Resolve throws, the router is left unchanged because Navigate never runs.
        router.Navigate.Execute(viewModel);
        _logger.Information("Navigate to {RoutableViewModel}", viewModel.GetType().Name);
        
        return viewModel;
    }

    public void ShowDialog<T>(params NamedParameter[] parameters) where T : IRoutableViewModel
    {
        // Uses the default process attaching and the primary screen from ScreenHelper.
        ShowDialog<T>(ProcessAttachingType.ToIikoFront, ScreenHelper.GetPrimaryScreen(), parameters);
    }
    
    public void ShowDialog<T>(ProcessAttachingType attachingType, Screen screen, params NamedParameter[] parameters) where T : IRoutableViewModel
    {
        Application.Current.Initialize();
        // Invoke waits for the lambda, and ShowDialog inside it runs the modal loop, so the caller
        // is held until the window closes.
        Application.Current.Dispatcher.Invoke(() =>
        {
            var appRouter = CreateAndNavigate<T>(attachingType, screen, parameters);
            appRouter.ShowDialog();
        });
    }

    public T Show<T>(params NamedParameter[] parameters) where T : IRoutableViewModel
    {
        return Show<T>(ProcessAttachingType.ToIikoFront, ScreenHelper.GetPrimaryScreen(), parameters);
    }
    
    public T Show<T>(ProcessAttachingType attachingType, Screen screen, params NamedParameter[] parameters) where T : IRoutableViewModel
    {
        // Set inside the dispatcher lambda; Invoke returns only after the lambda has run, so
        // result is filled by the time it is returned.
        var result = default(T);
        Application.Current.Initialize();
        Application.Current.Dispatcher.Invoke(() =>
        {
            var appRouter = CreateAndNavigate<T>(attachingType, screen, out var viewModel, parameters);
            result = viewModel;
            appRouter.Show();
        });
        
        return result;
    }

    public void ShowNotification(string title, string description, string continueButtonText)
    {
        ShowDialog<NotificationViewModel>(
            new NamedParameter("title", title),
            new NamedParameter("description", description),
            new NamedParameter("continueButtonText", continueButtonText)
        );
    }

    public void ShowDiagnostics(string title, string description, string continueButtonText, Func<IEnumerable<DiagnosticItem>> diagnosticAction)
    {
        ShowDialog<DiagnosticsViewModel>(
            new NamedParameter("title", title),
            new NamedParameter("description", description),
            new NamedParameter("continueButtonText", continueButtonText),
            new NamedParameter("diagnosticAction", diagnosticAction)
        );
    }

    public void ShowWait(string title, string description, string cancelButtonText, Func<bool> isComplete, Action onCancel, Action onComplete)
    {
        ShowDialog<WaitViewModel>(
            new NamedParameter("title", title),
            new NamedParameter("description", description),
            new NamedParameter("cancelButtonText", cancelButtonText),
            new NamedParameter("isComplete", isComplete),
            new NamedParameter("onCancel", onCancel),
            new NamedParameter("onComplete", onComplete)
        );
    }

    /// <summary>
    /// Each call resolves its own AppRouter. A non-null screen moves the window there once it has
    /// loaded, and a null screen leaves placement alone. The target view model is navigated on the
    /// window's AppRouterScreen, which as an IScreen also supplies the screen and router
    /// parameters.
    /// </summary>
    private AppRouter CreateAndNavigate<T>(ProcessAttachingType attachingType, Screen screen, out T routableViewModel, params NamedParameter[] parameters) where T : IRoutableViewModel
    {
        var appRouter = Container.Resolve<AppRouter>();
        
        if (screen != null)
        {
            appRouter.Loaded += (sender, e) => sender.MoveToScreen(screen);
        }

        if (attachingType == ProcessAttachingType.ToIikoFront)
        {
            appRouter.AttachingToIikoWindowProcess();
        }
        
        routableViewModel = Navigate<T>(appRouter.ViewModel, parameters);

        return appRouter;
    }
    
    private AppRouter CreateAndNavigate<T>(ProcessAttachingType attachingType, Screen screen, params NamedParameter[] parameters) where T : IRoutableViewModel
    {
        return CreateAndNavigate<T>(attachingType, screen, out _, parameters);
    }
}
