using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Threading;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using ILogger = Serilog.ILogger;

namespace Plugin.Sdk.V8.Wpf.ViewModels;

/// <summary>
/// A dialog shown in an AppRouter window: a title, a description, and closing that window.
/// </summary>
public abstract class DialogViewModel : ReactiveObject, IRoutableViewModel, IEnableLogger
{
    private readonly ILogger _logger;
    private readonly CompositeDisposable _disposables = new();

    protected DialogViewModel(ILogger logger, IScreen screen, string title, string description)
    {
        _logger = logger;
        HostScreen = screen;
        Title = title;
        Description = description;
    }

    public string UrlPathSegment => GetType().Name;

    public IScreen HostScreen { get; }

    /// <summary>
    /// The dispatcher of the window; null when the host is not an AppRouterScreen.
    /// </summary>
    public Dispatcher Dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher;

    [Reactive]
    public string Title { get; set; }

    [Reactive]
    public string Description { get; set; }

    /// <summary>
    /// Errors of the command are logged instead of being rethrown on the scheduler.
    /// </summary>
    protected void LogErrors<TParam, TResult>(ReactiveCommand<TParam, TResult> command)
    {
        _disposables.Add(command.ThrownExceptions.Subscribe(ex => _logger?.Error(ex, ex.Message)));
    }

    /// <summary>
    /// Closes the window on its own dispatcher, then drops the error subscriptions.
    /// </summary>
    protected IObservable<Unit> Close() =>
        Observable.Start(() =>
        {
            Dispatcher?.Invoke(() =>
            {
                try
                {
                    (HostScreen as AppRouterScreen)?.View.Close();
                }
                finally
                {
                    _disposables.Dispose();
                }
            });
        });
}
