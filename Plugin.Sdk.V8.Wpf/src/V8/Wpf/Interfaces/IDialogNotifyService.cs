using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Plugin.Sdk.V8.Wpf.Interfaces;

/// <summary>
/// Turns keystrokes of attached windows and controls into scanned barcodes.
/// </summary>
public interface IDialogNotifyService
{
    IObservable<KeyEventArgs> KeyDown { get; }

    IObservable<string> BarcodeScanned { get; }

    string BarcodeCode { get; set; }

    IDisposable CreateKeyDownEvent(Window window);

    IDisposable CreateKeyDownEvent(UserControl control);
}
