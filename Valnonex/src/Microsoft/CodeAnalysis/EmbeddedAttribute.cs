/*
 * Declares an empty, sealed attribute type visible only inside this assembly.
 */
namespace Microsoft.CodeAnalysis;

using System;

internal sealed class EmbeddedAttribute : Attribute
{
}
