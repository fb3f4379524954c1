/*
 * Holds the Autofac container globally; SetContainer must run before anything reads Container.
 */
using Autofac;

namespace Plugin.Sdk.V8.Wpf;

public static class PluginContext
{
    public static IContainer Container { get; private set; }
    
    public static void SetContainer(IContainer container)
    {
        Container = container;
    }
}
