using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Plugin.Sdk.Wpf.Dialogs.Diagnostics.Enums;
using Plugin.Sdk.Wpf.Dialogs.Diagnostics.Models;
using Plugin.Sdk.V8.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using Splat;
using ILogger = Serilog.ILogger;

namespace Plugin.Sdk.Wpf.Dialogs.Diagnostics
{
    /// <summary>
    /// Представляет модель представлений диагностического окна.
    /// </summary>
    public sealed class DiagnosticsViewModel : ReactiveObject, IRoutableViewModel, IEnableLogger
    {
        private readonly ILogger _logger;
        private readonly Func<IEnumerable<DiagnosticItem>> _diagnosticAction;
        private readonly CompositeDisposable _disposables;
        private readonly ObservableAsPropertyHelper<IEnumerable<DiagnosticItem>> _diagnosticsItems;

        /// <summary>
        /// Конструктор
        /// </summary>
        public DiagnosticsViewModel(ILogger logger, IScreen screen, string title, string description, string continueButtonText, Func<IEnumerable<DiagnosticItem>> diagnosticAction)
        {
            _logger = logger;
            _diagnosticAction = diagnosticAction;
            HostScreen = screen;
            Title = title;
            Description = description;
            ContinueButtonText = continueButtonText;

            DiagnosticCommand = ReactiveCommand.CreateFromObservable(Diagnostic);
            ContinueCommand = ReactiveCommand.CreateFromObservable(Continue);

            // Each run of the command replaces the list. An empty result keeps the loader showing,
            // as the view treats "no items" the same as "still loading"; a failed run shows its
            // error as an item.
            _diagnosticsItems = DiagnosticCommand
                .Merge(DiagnosticCommand.ThrownExceptions.Select(ex => new[] { new DiagnosticItem { Name = Title, Information = ex.Message, Status = DiagnosticsStatus.Error } }))
                .ToProperty(this, x => x.DiagnosticsItems, scheduler: RxApp.MainThreadScheduler);

            // Errors from either command go to ThrownExceptions and are logged. Without these
            // subscriptions ReactiveUI would rethrow them on the scheduler.
            _disposables = new CompositeDisposable
            {
                ContinueCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger?.Error(ex, ex.Message);
                }),
                DiagnosticCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger?.Error(ex, ex.Message);
                })
            };
        }

        /// <summary>
        /// Возвращает модели элементов диагностики.
        /// </summary>
        public IEnumerable<DiagnosticItem> DiagnosticsItems =>
            _diagnosticsItems.Value;

        /// <summary>
        /// Возвращает или задает команду продолжения.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ContinueCommand { get; }

        /// <summary>
        /// Возвращает или задает команду для диагностики.
        /// </summary>
        public ReactiveCommand<Unit, IEnumerable<DiagnosticItem>> DiagnosticCommand { get; }

        /// <summary>
        /// Возвращает диспетчер.
        /// </summary>
        public Dispatcher? Dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher;

        /// <summary>
        /// Возвращает путь.
        /// </summary>
        public string UrlPathSegment => nameof(DiagnosticsViewModel);

        /// <summary>
        /// Возвращает хост.
        /// </summary>
        public IScreen HostScreen { get; }

        /// <summary>
        /// Возвращает или задает заголовок.
        /// </summary>
        [Reactive]
        public string Title { get; set; }

        /// <summary>
        /// Возвращает или задает описание.
        /// </summary>
        [Reactive]
        public string Description { get; set; }

        /// <summary>
        /// Возвращает или задает текст кнопки продолжения.
        /// </summary>
        [Reactive]
        public string ContinueButtonText { get; set; }

        /// <summary>
        /// Продолжить.
        /// </summary>
        public IObservable<Unit> Continue() =>
            Observable.Start(() =>
            {
                // Continue runs on a background scheduler, and closing a window must happen on its
                // own dispatcher. With no AppRouterScreen host, Dispatcher is null and nothing
                // happens.
                Dispatcher?.Invoke(CloseView);
            });

        /// <summary>
        /// Диагностика.
        /// </summary>
        public IObservable<IEnumerable<DiagnosticItem>> Diagnostic()
        {
            // Task.Run keeps the caller's diagnostic delegate off the UI thread; the result is
            // then delivered to DiagnosticsItems on the main thread scheduler.
            return Observable.StartAsync(() => Task.Run(() => _diagnosticAction.Invoke()));
        }

        /// <summary>
        /// Закрывает окно.
        /// </summary>
        private void CloseView()
        {
            try
            {
                if (HostScreen is not AppRouterScreen screen)
                    return;

                screen.View.Close();
            }
            finally
            {
                // The subscriptions are disposed even when the host is not an AppRouterScreen or
                // Close throws, so the view model can close only once in a useful way.
                _disposables?.Dispose();
            }
        }
    }
}
