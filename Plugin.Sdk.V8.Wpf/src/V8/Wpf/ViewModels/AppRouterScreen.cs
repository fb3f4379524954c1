/*
 * Holds the routing state one AppRouter window navigates with, plus a link back to that window.
 */
using Plugin.Sdk.V8.Wpf.Views;
using ReactiveUI;

namespace Plugin.Sdk.V8.Wpf.ViewModels;

public class AppRouterScreen : ReactiveObject, IScreen
{
    public AppRouterScreen()
    {
        Router = new RoutingState();
    }

    public RoutingState Router { get; }
    public AppRouter View { get; internal set; }
}
