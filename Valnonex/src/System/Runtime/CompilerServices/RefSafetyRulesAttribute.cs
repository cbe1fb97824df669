/*
 * Defines a module-level attribute, allowed once per module and not inherited, that stores one
 * integer version number.
 */
namespace System.Runtime.CompilerServices;

using System;

[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
internal sealed class RefSafetyRulesAttribute : Attribute
{
    public readonly int Version;

    public RefSafetyRulesAttribute(int v) => this.Version = v;
}
