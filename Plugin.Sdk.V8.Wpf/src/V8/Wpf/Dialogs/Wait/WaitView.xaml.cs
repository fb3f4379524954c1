/*
 * WPF control for the wait dialog. While active, it binds the title, description and cancel text
 * of its WaitViewModel and wires the cancel button to the model's cancel command. When the control
 * is loaded it starts the model's wait command, so waiting begins as soon as the dialog appears.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Plugin.Sdk.V8.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.Sdk.V8.Wpf.Dialogs.Wait;

/// <summary>
/// View окна ожидания.
/// </summary>
public partial class WaitView : UserControl, IViewFor<WaitViewModel>
{
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(WaitViewModel), typeof(WaitView));

    public WaitView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            this.OneWayBind(ViewModel, x => x.Title, x => x.TitleTextBlock.Text)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, x => x.Description, x => x.DescriptionTextBlock.Text)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, x => x.CancelButtonText, x => x.CancelButton.Content)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.CancelCommand, view => view.CancelButton)
                .DisposeWith(disposable);
        });

        // Null checks skip theming when no ResourceService can be found.
        Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
    }

    public WaitViewModel ViewModel
    {
        get => (WaitViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    object IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (WaitViewModel)value;
    }

    /// <summary>
    /// Ожидание начинается при загрузке.
    /// </summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // ViewModel must be assigned before Loaded fires, or this line throws a
        // NullReferenceException. RunAsync subscribes to the command's observable, and its task is
        // not awaited, so the handler returns at once while the wait goes on. With
        // CancellationToken.None, nothing here can stop it.
        ViewModel.WaitCommand.Execute().RunAsync(CancellationToken.None);
    }
}
