/*
 * Internal module-level attribute recording one integer version from its primary constructor.
 */
#pragma warning disable

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute(int version) : Attribute
    {
        public readonly int Version = version;
    }
}
