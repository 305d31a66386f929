/*
 * Class-only attribute in the preloader patching namespace with optional id, name and version,
 * emitted only when CodeGeneration is defined.
 */
using System;
using System.Diagnostics;

#nullable enable

namespace BepInEx.Preloader.Core.Patching;

[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
[Conditional("CodeGeneration")]
internal sealed class PatcherAutoPluginAttribute(string? id = null, string? name = null, string? version = null) : Attribute;
