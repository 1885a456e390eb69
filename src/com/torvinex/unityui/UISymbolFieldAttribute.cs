using System;

namespace com.torvinex.unityui
{
    /// <summary>Marks a field of a symbol that each placed instance may set for itself.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class UISymbolFieldAttribute : Attribute
    {
    }
}
