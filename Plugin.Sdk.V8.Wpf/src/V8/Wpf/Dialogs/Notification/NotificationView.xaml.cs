/*
 * WPF control for the notification dialog. While active, it shows the title, description and
 * button text of its NotificationViewModel and wires the continue button to the model's command.
 * It drops these bindings when it is deactivated. Theme resources are applied once, at
 * construction.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.Sdk.V8.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.Sdk.V8.Wpf.Dialogs.Notification;

/// <summary>
/// View окна уведомления.
/// </summary>
public partial class NotificationView : UserControl, IViewFor<NotificationViewModel>
{
    /// <summary>
    /// A dependency property backs ViewModel, so WPF can set and observe it like any other property
    /// of the control.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(NotificationViewModel), typeof(NotificationView));

    public NotificationView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            this.OneWayBind(ViewModel, x => x.Title, x => x.TitleTextBlock.Text)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, x => x.Description, x => x.DescriptionTextBlock.Text)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, x => x.ContinueButtonText, x => x.ContinueButton.Content)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, viewModel => viewModel.ContinueCommand, view => view.ContinueButton)
                .DisposeWith(disposable);
        });

        // With no Locator or no registered ResourceService, the null checks skip theming and the
        // control keeps its own resources.
        Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
    }

    public NotificationViewModel ViewModel
    {
        get => (NotificationViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    object IViewFor.ViewModel
    {
        get => ViewModel;
        // A value of another type makes this cast throw; null passes through.
        set => ViewModel = (NotificationViewModel)value;
    }
}
