using System;
using System.Reactive;
using System.Reactive.Linq;
using Plugin.Sdk.V8.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ILogger = Serilog.ILogger;

namespace Plugin.Sdk.V8.Wpf.Dialogs.Wait;

/// <summary>
/// Представляет модель представления окна ожидания.
/// </summary>
public sealed class WaitViewModel : DialogViewModel
{
    private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(500);

    private readonly Func<bool> _isComplete;
    private readonly Action _onCancel;
    private readonly Action _onComplete;

    public WaitViewModel(ILogger logger, IScreen screen, string title, string description, string cancelButtonText,
        Func<bool> isComplete, Action onCancel, Action onComplete)
        : base(logger, screen, title, description)
    {
        _isComplete = isComplete;
        _onCancel = onCancel;
        _onComplete = onComplete;
        CancelButtonText = cancelButtonText;
        CancelCommand = ReactiveCommand.CreateFromObservable(Cancel);
        WaitCommand = ReactiveCommand.CreateFromObservable(Wait);
        LogErrors(CancelCommand);
        LogErrors(WaitCommand);
    }

    /// <summary>
    /// Возвращает команду отмены.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    /// <summary>
    /// Возвращает команду ожидания.
    /// </summary>
    public ReactiveCommand<Unit, Unit> WaitCommand { get; }

    /// <summary>
    /// Возвращает или задает текст кнопки отмены.
    /// </summary>
    [Reactive]
    public string CancelButtonText { get; set; }

    /// <summary>
    /// Asks isComplete at once and then every PollInterval until it answers true; then calls
    /// onComplete and closes the window. Cancelling stops the asking.
    /// </summary>
    public IObservable<Unit> Wait() =>
        Observable.Timer(TimeSpan.Zero, PollInterval)
            .Select(_ => _isComplete())
            .FirstAsync(isComplete => isComplete)
            .TakeUntil(CancelCommand)
            .SelectMany(_ =>
            {
                _onComplete?.Invoke();
                return Close();
            });

    /// <summary>
    /// Calls onCancel and closes the window.
    /// </summary>
    public IObservable<Unit> Cancel()
    {
        _onCancel?.Invoke();
        return Close();
    }
}
