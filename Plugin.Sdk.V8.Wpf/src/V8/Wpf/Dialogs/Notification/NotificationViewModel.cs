using System.Reactive;
using Plugin.Sdk.V8.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ILogger = Serilog.ILogger;

namespace Plugin.Sdk.V8.Wpf.Dialogs.Notification;

/// <summary>
/// Представляет модель представления окна уведомления.
/// </summary>
public sealed class NotificationViewModel : DialogViewModel
{
    public NotificationViewModel(ILogger logger, IScreen screen, string title, string description, string continueButtonText)
        : base(logger, screen, title, description)
    {
        ContinueButtonText = continueButtonText;
        ContinueCommand = ReactiveCommand.CreateFromObservable(Close);
        LogErrors(ContinueCommand);
    }

    /// <summary>
    /// Возвращает команду продолжения: закрывает окно.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ContinueCommand { get; }

    /// <summary>
    /// Возвращает или задает текст кнопки продолжения.
    /// </summary>
    [Reactive]
    public string ContinueButtonText { get; set; }
}
