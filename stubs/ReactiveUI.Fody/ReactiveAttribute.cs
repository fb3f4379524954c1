// Stand-in for ReactiveUI.Fody's helpers, which no registry serves here. The Fody weaver is not
// served either, so nothing rewrites the marked properties: [Reactive] only marks them, and they
// raise no change notification of their own.
using System;

namespace ReactiveUI.Fody.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
