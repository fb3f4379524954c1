/*
 * Window that shows whatever its AppRouterScreen's router navigates to, and feeds its own key
 * presses into the notify service while active.
 */
using System.Reactive.Disposables;
using System.Windows;
using Plugin.Sdk.V8.Wpf.Interfaces;
using Plugin.Sdk.V8.Wpf.ViewModels;
using ReactiveUI;

namespace Plugin.Sdk.V8.Wpf.Views;

public partial class AppRouter : Window, IViewFor<AppRouterScreen>
{
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(AppRouterScreen), typeof(AppRouter));

    public AppRouter(AppRouterScreen appRouterViewModel, IDialogNotifyService notifyService)
    {
        InitializeComponent();
        ViewModel = appRouterViewModel;
        // Back-link so code holding the view model can reach this window.
        ViewModel.View = this;
        // Both the binding and the key forwarding are disposed on deactivation and set up again on
        // reactivation.
        this.WhenActivated(disposables =>
        {
            this.OneWayBind(ViewModel, x => x.Router, x => x.RoutedViewHost.Router)
                .DisposeWith(disposables);
            notifyService.CreateKeyDownEvent(this).DisposeWith(disposables);
        });
    }

    public AppRouterScreen ViewModel
    {
        get => (AppRouterScreen)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    object IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (AppRouterScreen)value;
    }
}
