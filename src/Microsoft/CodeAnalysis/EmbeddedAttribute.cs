/*
 * Empty marker attribute, internal to this assembly, with no members.
 */
namespace Microsoft.CodeAnalysis;

internal sealed class EmbeddedAttribute : global::System.Attribute
{
}
