// Stand-in for ReactiveUI's WPF package (assembly ReactiveUI.Wpf), which no registry serves here.
// Only what the SDK's views use: RoutedViewHost for the xmlns http://reactiveui.net, activation of
// FrameworkElement views, and the WPF dispatcher as RxApp.MainThreadScheduler.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://reactiveui.net", "ReactiveUI")]

namespace ReactiveUI
{
    /// <summary>
    /// Shows the view that ViewLocator resolves for the router's current view model, with that view
    /// model set on it.
    /// </summary>
    public class RoutedViewHost : ContentControl
    {
        public static readonly DependencyProperty RouterProperty =
            DependencyProperty.Register(nameof(Router), typeof(RoutingState), typeof(RoutedViewHost),
                new PropertyMetadata(null, OnRouterChanged));

        private IDisposable _currentViewModelSubscription;

        public RoutingState Router
        {
            get => (RoutingState)GetValue(RouterProperty);
            set => SetValue(RouterProperty, value);
        }

        private static void OnRouterChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var host = (RoutedViewHost)sender;
            host._currentViewModelSubscription?.Dispose();
            host._currentViewModelSubscription = (e.NewValue as RoutingState)?.CurrentViewModel.Subscribe(host.ShowView);
        }

        private void ShowView(IRoutableViewModel viewModel)
        {
            var view = viewModel == null ? null : ViewLocator.Current.ResolveView(viewModel);
            if (view != null)
                view.ViewModel = viewModel;
            Content = view;
        }
    }
}
