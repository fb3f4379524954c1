/*
 * Code-behind for the diagnostics dialog: it binds the title, description, button text and result
 * list of DiagnosticsViewModel to named controls, and wires the continue button to
 * ContinueCommand. The Loaded handler starts DiagnosticCommand. Until that command yields a
 * non-empty list, the loading border stays visible and the content panel stays collapsed. The view
 * model is held in a dependency property, so the ReactiveUI bindings follow it when it is
 * replaced.
 */
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Plugin.Sdk.Wpf.Dialogs.Diagnostics.Models;
using Plugin.Sdk.V8.Wpf.Services;
using Plugin.Sdk.V8.Wpf.ViewModels;
using ReactiveUI;
using Splat;

namespace Plugin.Sdk.Wpf.Dialogs.Diagnostics
{
    /// <summary>
    /// View диагностирующий систему на совместимость с плагином front api.
    /// </summary>
    public partial class DiagnosticsView : UserControl, IViewFor<DiagnosticsViewModel>
    {
        /// <summary>
        /// <see cref="DependencyProperty" />
        /// </summary>
        public static readonly DependencyProperty
            ViewModelProperty = DependencyProperty.Register(
                "ViewModel",
                typeof(DiagnosticsViewModel),
                typeof(DiagnosticsView));

        /// <summary>
        /// Конструктор.
        /// </summary>
        public DiagnosticsView()
        {
            // The controls must exist before the bindings below refer to them.
            InitializeComponent();

            // Bindings are created on activation and disposed on deactivation. The two visibility
            // bindings use opposite conditions, so exactly one of the loader and the content is
            // shown.
            this.WhenActivated(disposable =>
            {
                //Заголовок
                this.OneWayBind(ViewModel, x => x.Title, x => x.TitleTextBlock.Text)
                    .DisposeWith(disposable);

                //Описание
                this.OneWayBind(ViewModel, x => x.Description, x => x.DescriptionTextBlock.Text)
                    .DisposeWith(disposable);

                //Текст кнопки
                this.OneWayBind(ViewModel, x => x.ContinueButtonText, x => x.ContinueButton.Content)
                    .DisposeWith(disposable);

                //Элементы диагностики
                this.OneWayBind(ViewModel, x => x.DiagnosticsItems, x => x.DiagnosticsItemsControl.ItemsSource)
                    .DisposeWith(disposable);

                //Индикатор загрузки диагностики операционной системы
                this.OneWayBind(ViewModel, x => x.DiagnosticsItems, x => x.LoadingBorder.Visibility,
                    x => x != null && x.Any() ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(disposable);

                //Содержимое диагностики
                this.OneWayBind(ViewModel, x => x.DiagnosticsItems, x => x.ContentPanel.Visibility,
                    x => x != null && x.Any() ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposable);

                //Команда нажатия на кнопку
                this.BindCommand(ViewModel, viewModel => viewModel.ContinueCommand, view => view.ContinueButton)
                    .DisposeWith(disposable);
            });

            // Theme resources are applied to this control's resource dictionary when a
            // ResourceService is registered; otherwise the step is skipped.
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }

        /// <summary>
        /// Возвращает или задает модель представления диагностического окна.
        /// </summary>
        public DiagnosticsViewModel ViewModel
        {
            // Reads go through the dependency property, so a value set from XAML is also seen
            // here.
            get => (DiagnosticsViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <inheritdoc />
        object? IViewFor.ViewModel
        {
            get => ViewModel;
            // Assigning an object that is not a DiagnosticsViewModel makes the cast throw.
            set => ViewModel = (DiagnosticsViewModel)value!;
        }

        /// <summary>
        /// Событие инициализации элемента управления.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //Запуск диагностики при загрузке
            ViewModel.DiagnosticCommand.Execute().RunAsync(CancellationToken.None);
        }
    }
}
