using System.Threading;
using System.Windows;

namespace Plugin.Sdk.V8.Wpf.Extensions;

public static class ApplicationExtensions
{
    /// <summary>
    /// Called on Application.Current. When no WPF application runs in the process (it is null),
    /// starts one on an STA thread that keeps running, and returns once its dispatcher runs.
    /// </summary>
    public static void Initialize(this Application application)
    {
        if (application != null)
            return;

        using var started = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            var app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            app.Startup += (_, _) => started.Set();
            app.Run();
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.IsBackground = true;
        thread.Start();
        started.Wait();
    }
}
