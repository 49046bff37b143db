// ReSharper disable once CheckNamespace
namespace System.Runtime.CompilerServices;

/// <summary>Read by the runtime: lets this assembly use the non-public members of the named assembly.</summary>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
internal sealed class IgnoresAccessChecksToAttribute(string assemblyName) : Attribute;
