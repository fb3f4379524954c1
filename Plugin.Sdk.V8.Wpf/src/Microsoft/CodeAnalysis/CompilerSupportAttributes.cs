/*
 * Declares the internal EmbeddedAttribute and RefSafetyRulesAttribute in the namespaces where the
 * C# compiler looks for them by name.
 */
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}

namespace System.Runtime.CompilerServices
{
    [System.AttributeUsage(System.AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;

        public RefSafetyRulesAttribute(int version)
        {
            Version = version;
        }
    }
}
