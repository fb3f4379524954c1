// Part of the stand-in for ReactiveUI's WPF package: see RoutedViewHost.cs.
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;

namespace ReactiveUI.Wpf
{
    /// <summary>
    /// ReactiveUI finds this class by its name when it initialises, and lets it register the WPF parts.
    /// </summary>
    public class Registrations : IWantsToRegisterStuff
    {
        public void Register(Action<Func<object>, Type> registerFunction)
        {
            registerFunction(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
            // Until a WPF application runs, the dispatcher is missing and work runs at once.
            RxApp.MainThreadScheduler = new WaitForDispatcherScheduler(() => new DispatcherScheduler(Application.Current?.Dispatcher));
        }
    }

    /// <summary>
    /// A FrameworkElement view is active from Loaded until Unloaded.
    /// </summary>
    public class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view) => typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            if (view is not FrameworkElement element)
                return Observable.Empty<bool>();

            var loaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                h => element.Loaded += h, h => element.Loaded -= h).Select(_ => true);
            var unloaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                h => element.Unloaded += h, h => element.Unloaded -= h).Select(_ => false);
            return loaded.Merge(unloaded).StartWith(element.IsLoaded).DistinctUntilChanged();
        }
    }
}
