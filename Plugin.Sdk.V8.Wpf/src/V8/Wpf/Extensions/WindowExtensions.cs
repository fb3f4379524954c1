using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace Plugin.Sdk.V8.Wpf.Extensions;

public static class WindowExtensions
{
    /// <summary>
    /// Moves the window that raised the event into the screen's working area, centred. Any other
    /// sender is left alone.
    /// </summary>
    public static void MoveToScreen(this object sender, Screen screen)
    {
        if (sender is not Window window)
            return;

        // The working area is in device pixels, the window's position in device-independent units.
        var fromDevice = PresentationSource.FromVisual(window)?.CompositionTarget?.TransformFromDevice ?? System.Windows.Media.Matrix.Identity;
        var area = screen.WorkingArea;
        var topLeft = fromDevice.Transform(new Point(area.Left, area.Top));
        var size = fromDevice.Transform(new Vector(area.Width, area.Height));

        window.Left = topLeft.X + Math.Max(0, (size.X - window.ActualWidth) / 2);
        window.Top = topLeft.Y + Math.Max(0, (size.Y - window.ActualHeight) / 2);
    }

    /// <summary>
    /// Makes the main window of the host's process the owner of this window.
    /// </summary>
    public static void AttachingToIikoWindowProcess(this Window window)
    {
        new WindowInteropHelper(window).Owner = Process.GetCurrentProcess().MainWindowHandle;
    }
}
