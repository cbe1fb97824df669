using System;

namespace Valnonex.Runtime.CompilerServices
{
    /// <summary>
    /// Marks a class or method whose calls are to be logged by an aspect weaver. Without a
    /// weaver in the build the mark has no effect.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public sealed class LogAspectAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a class or method whose call durations are to be measured by an aspect weaver.
    /// Without a weaver in the build the mark has no effect.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public sealed class ProfilePerformanceAttribute : Attribute
    {
    }
}
