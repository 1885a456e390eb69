using System;

namespace com.torvinex.unityui
{
    /// <summary>Marks a field that a symbol's instance may point at an object of its own.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SymbolVariableAttribute : Attribute
    {
    }
}
