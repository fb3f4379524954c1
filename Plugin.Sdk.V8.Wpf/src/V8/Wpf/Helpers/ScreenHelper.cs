/*
 * Returns the Windows Forms primary display, for calls that need a Screen.
 */
using System.Windows.Forms;

namespace Plugin.Sdk.V8.Wpf.Helpers;

public static class ScreenHelper
{
    public static Screen GetPrimaryScreen()
    {
        return Screen.PrimaryScreen;
    }
}
