/*
 * Contract for opening the plugin's windows. View models are resolved from the exposed Autofac
 * container with named constructor arguments, then either navigated into a router or shown in a
 * window. Ready-made notification, diagnostics and wait dialogs are built from plain strings and
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autofac;
using Plugin.Sdk.V8.Wpf.Enums;
using Plugin.Sdk.Wpf.Dialogs.Diagnostics.Models;
using ReactiveUI;

namespace Plugin.Sdk.V8.Wpf.Interfaces;

/// <summary>
/// Shows routed windows and navigates view models resolved from the container.
/// </summary>
public interface IDialogService
{
    IContainer Container { get; }

    /// <summary>
    /// Autofac matches each NamedParameter to a constructor parameter of the resolved type by its
    /// name.
    /// </summary>
    T Navigate<T>(IScreen screen, params NamedParameter[] parameters) where T : IRoutableViewModel;

    /// <summary>
    /// Same as the IScreen overload, but takes the RoutingState to navigate in directly.
    /// </summary>
    T Navigate<T>(RoutingState router, params NamedParameter[] parameters) where T : IRoutableViewModel;

    void ShowDialog<T>(params NamedParameter[] parameters) where T : IRoutableViewModel;

    /// <summary>
    /// Here the caller also picks a ProcessAttachingType and a Windows Forms Screen, such as the
    /// one ScreenHelper returns.
    /// </summary>
    void ShowDialog<T>(ProcessAttachingType attachingType, Screen screen, params NamedParameter[] parameters) where T : IRoutableViewModel;

    T Show<T>(params NamedParameter[] parameters) where T : IRoutableViewModel;

    T Show<T>(ProcessAttachingType attachingType, Screen screen, params NamedParameter[] parameters) where T : IRoutableViewModel;

    void ShowNotification(string title, string description, string continueButtonText);

    void ShowDiagnostics(string title, string description, string continueButtonText, Func<IEnumerable<DiagnosticItem>> diagnosticAction);

    void ShowWait(string title, string description, string cancelButtonText, Func<bool> isComplete, Action onCancel, Action onComplete);
}
