using System;

namespace Plugin.Sdk.Attributes
{
    /// <summary>
    /// Marks a registered type that the plugin's start creates at once, rather than on first resolve.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class PrecreationAttribute : Attribute
    {
    }
}
