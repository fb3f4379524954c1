namespace Plugin.Sdk.V8.Wpf.Enums;

/// <summary>
/// How a dialog window relates to the host's process.
/// </summary>
public enum ProcessAttachingType
{
    /// <summary>The window is owned by the host's main window.</summary>
    ToIikoFront,

    /// <summary>The window stands alone.</summary>
    Standalone
}
