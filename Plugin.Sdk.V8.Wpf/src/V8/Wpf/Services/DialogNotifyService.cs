/*
 * Every window or control passed to CreateKeyDownEvent pushes its key events into one shared
 * subject, so all of them fill the same buffer. OnKeyDown turns each key into text and appends it
 * under a lock, and the BarcodeCode setter sends each new buffer value into a throttled pipeline.
 * When that pipeline fires, OnBarcodeScanned logs and publishes the finished code, then removes it
 * from the front of the buffer under the same lock.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Plugin.Sdk.V8.Wpf.Interfaces;
using Serilog;

namespace Plugin.Sdk.V8.Wpf.Services;

/// <summary>
/// Collects keystrokes from attached windows and controls into BarcodeCode. Once 900 ms pass with
/// no new keystroke, the whole buffer is published on BarcodeScanned and then taken out of it.
/// </summary>
internal class DialogNotifyService : IDialogNotifyService
{
    private readonly ILogger _logger;
    /// <summary>
    /// Shared sink for key events from every attached window or control; KeyDown exposes it
    /// read-only and OnKeyDown is its one internal subscriber.
    /// </summary>
    private readonly Subject<KeyEventArgs> _keyDown;
    private readonly Subject<string> _barcodeScanned;
    /// <summary>
    /// Gets every value assigned to BarcodeCode, even one equal to the current buffer, and feeds
    /// the throttle built in the constructor.
    /// </summary>
    private readonly Subject<string> _barcodeCodeSubject;
    /// <summary>
    /// Held around the read-modify-write in OnKeyDown and the trim in OnBarcodeScanned so neither
    /// overwrites the other's change.
    /// </summary>
    private readonly object _barcodeCodeLock = new object();
    private string _barcodeCode;

    public DialogNotifyService(ILogger logger)
    {
        _logger = logger;
        _keyDown = new Subject<KeyEventArgs>();
        _barcodeScanned = new Subject<string>();
        _barcodeCodeSubject = new Subject<string>();
        // Starting at empty keeps _barcodeCode non-null for the StartsWith call in
        // OnBarcodeScanned. This first value also enters the throttle and, if no key follows
        // within 900 ms, is dropped by the empty check there.
        BarcodeCode = string.Empty;

        // Subject delivery is synchronous, so OnKeyDown runs on whichever thread raised the key
        // event, normally the UI thread.
        KeyDown.Subscribe(OnKeyDown);
        // Throttle passes on only the last value after 900 ms of quiet. Example: keys 1, 2, 3
        // arrive 50 ms apart, so the throttle sees "1", "12", "123" and emits only "123", 900 ms
        // after the 3. Throttle emits on a background thread, so BarcodeScanned subscribers are not
        // on the UI thread. ObserveOn takes OnBarcodeScanned out of Throttle's own lock, which a
        // keystroke takes while it holds _barcodeCodeLock.
        _barcodeCodeSubject.AsObservable()
            .Throttle(TimeSpan.FromMilliseconds(900))
            .ObserveOn(Scheduler.Default)
            .Subscribe(OnBarcodeScanned);
    }

    public IObservable<KeyEventArgs> KeyDown => _keyDown.AsObservable();
    public IObservable<string> BarcodeScanned => _barcodeScanned.AsObservable();

    /// <summary>
    /// Every assignment is published before the field is stored, so even an unchanged value
    /// restarts the 900 ms window.
    /// </summary>
    public string BarcodeCode
    {
        get => _barcodeCode;
        set
        {
            _barcodeCodeSubject.OnNext(value);
            _barcodeCode = value;
        }
    }

    /// <summary>
    /// Disposing the returned handle removes the KeyDown handler from the window; until then each
    /// key press on it goes into the shared subject.
    /// </summary>
    public IDisposable CreateKeyDownEvent(Window window)
    {
        return Observable.FromEventPattern<KeyEventHandler, KeyEventArgs>(
                h => window.KeyDown += h,
                h => window.KeyDown -= h)
            .Select(item => item.EventArgs)
            .Subscribe(_keyDown);
    }
    
    /// <summary>
    /// Same wiring as the Window overload, for a UserControl.
    /// </summary>
    public IDisposable CreateKeyDownEvent(UserControl control)
    {
        return Observable.FromEventPattern<KeyEventHandler, KeyEventArgs>(
                h => control.KeyDown += h,
                h => control.KeyDown -= h)
            .Select(item => item.EventArgs)
            .Subscribe(_keyDown);
    }

    /// <summary>
    /// The mapping depends only on the Key value and the modifiers, not on the keyboard layout.
    /// Shift counts only when it is the sole modifier, so Shift+Ctrl+1 takes the plain digit
    /// branch. Keys not listed, such as Enter, Tab or the numpad digits, give the empty string.
    /// </summary>
    private string ConvertKeyToString(Key key, ModifierKeys modifierKeys)
    {
        var keyConverter = new KeyConverter();
    
        switch (key)
        {
            case Key.Space:
                return " ";

            case Key.D0:
                // Shifted digit keys map to fixed symbols; with no modifier or any other mix, the
                // converter's text for the key is used.
                return modifierKeys == ModifierKeys.Shift ? ")" : keyConverter.ConvertToInvariantString(key);

            case Key.D1:
                return modifierKeys == ModifierKeys.Shift ? "!" : keyConverter.ConvertToInvariantString(key);

            case Key.D2:
                return modifierKeys == ModifierKeys.Shift ? "@" : keyConverter.ConvertToInvariantString(key);

            case Key.D3:
                return modifierKeys == ModifierKeys.Shift ? "#" : keyConverter.ConvertToInvariantString(key);

            case Key.D4:
                return modifierKeys == ModifierKeys.Shift ? "$" : keyConverter.ConvertToInvariantString(key);

            case Key.D5:
                return modifierKeys == ModifierKeys.Shift ? "%" : keyConverter.ConvertToInvariantString(key);

            case Key.D6:
                return modifierKeys == ModifierKeys.Shift ? "^" : keyConverter.ConvertToInvariantString(key);

            case Key.D7:
                return modifierKeys == ModifierKeys.Shift ? "&" : keyConverter.ConvertToInvariantString(key);

            case Key.D8:
                return modifierKeys == ModifierKeys.Shift ? "*" : keyConverter.ConvertToInvariantString(key);

            case Key.D9:
                return modifierKeys == ModifierKeys.Shift ? "(" : keyConverter.ConvertToInvariantString(key);

            // OnKeyDown lowercases every result, so the buffer holds letters in lowercase whether
            // or not Shift was down.
            case Key.A:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.B:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.C:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.D:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.E:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.F:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.G:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.H:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.I:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.J:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.K:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.L:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.M:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.N:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.O:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.P:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.Q:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.R:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.S:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.T:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.U:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.V:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.W:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.X:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.Y:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            case Key.Z:
                return modifierKeys == ModifierKeys.Shift ? keyConverter.ConvertToInvariantString(key).ToUpper() : keyConverter.ConvertToInvariantString(key);

            // Numpad operator keys map to fixed characters whatever the modifiers.
            case Key.Multiply:
                return "*";

            case Key.Add:
                return "+";

            case Key.Subtract:
                return "-";

            case Key.Decimal:
                return ".";

            case Key.Divide:
                return "/";

            // Each OEM key below maps to one fixed character, with Shift ignored.
            case Key.Oem1:
                return ":";

            case Key.OemPlus:
                return "+";

            case Key.OemComma:
                return ",";

            case Key.OemMinus:
                return "-";

            case Key.OemPeriod:
                return ".";

            case Key.Oem2:
                return "/";

            case Key.Oem3:
                return "~";

            case Key.Oem4:
                return "(";

            case Key.Oem5:
                return "|";

            case Key.Oem6:
                return ")";

            case Key.Oem7:
                return "\"";

            case Key.Oem102:
                return "\\";

            default:
                return string.Empty;
        }
    }
    
    private void OnKeyDown(KeyEventArgs args)
    {
        // A null KeyboardDevice is treated as no modifiers. A key that maps to the empty string is
        // still appended, which adds no text but restarts the throttle.
        string keyString = ConvertKeyToString(args.Key, args.KeyboardDevice?.Modifiers ?? ModifierKeys.None).ToLower().Replace("\n", string.Empty);
        // Appending assigns through the setter, so each key restarts the throttle window. The lock
        // keeps the append from interleaving with the clear after a scan.
        lock (_barcodeCodeLock)
            BarcodeCode += keyString;
    }

    /// <summary>
    /// Receives the last buffer snapshot on a Scheduler.Default thread, 900 ms after the last
    /// assignment.
    /// </summary>
    private void OnBarcodeScanned(string value)
    {
        // Empty snapshots, such as the initial value or an emptied buffer after a trim, are
        // skipped, so nothing is published for them.
        if (!string.IsNullOrEmpty(value))
        {
            _logger.Information("Barcode scanned: {BarcodeCode}", value);
            // Subscribers run before the trim. Example: value "123" while the buffer has grown to
            // "1234" leaves "4"; a buffer not starting with "123" is emptied. The trim assigns
            // through the setter, so it restarts the throttle.
            _barcodeScanned.OnNext(value);
            // Keys typed after the throttle fired stay in the buffer and start the next scan.
            lock (_barcodeCodeLock)
                BarcodeCode = _barcodeCode.StartsWith(value, StringComparison.Ordinal) ? _barcodeCode.Substring(value.Length) : string.Empty;
        }
    }
}
