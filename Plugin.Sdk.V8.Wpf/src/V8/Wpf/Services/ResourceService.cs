/*
 * Loads a dark and a light theme dictionary from component URIs and merges one of them into a
 * caller's dictionary.
 */
using System;
using System.Windows;

namespace Plugin.Sdk.V8.Wpf.Services;

public abstract class ResourceService
{
    protected virtual string DarkThemeUri => "/Plugin.Sdk.V8.Wpf;component/Styles/Theme.Colors.Dark.xaml";
    protected virtual string LightThemeUri => "/Plugin.Sdk.V8.Wpf;component/Styles/Theme.Colors.Light.xaml";
    protected virtual bool IsDarkTheme => true;

    protected virtual ResourceDictionary DarkThemeResourceDictionary { get; set; }
    protected virtual ResourceDictionary LightThemeResourceDictionary { get; set; }

    /// <summary>
    /// Picks by IsDarkTheme, which is true unless overridden. The dictionaries come from Load or a
    /// subclass, so they must be set before this runs.
    /// </summary>
    public virtual void SetTheme(ResourceDictionary dictionary)
    {
        if (IsDarkTheme)
        {
            dictionary.MergedDictionaries.Add(DarkThemeResourceDictionary);
        }
        else
        {
            dictionary.MergedDictionaries.Add(LightThemeResourceDictionary);
        }
    }
    
    protected virtual void Load()
    {
        // The as cast leaves the property null if the component's root is not a
        // ResourceDictionary.
        DarkThemeResourceDictionary = Application.LoadComponent(new Uri(DarkThemeUri, UriKind.Relative)) as ResourceDictionary;
        LightThemeResourceDictionary = Application.LoadComponent(new Uri(LightThemeUri, UriKind.Relative)) as ResourceDictionary;
    }
}
