namespace com.torvinex.unityui
{
    /// <summary>Marks a component that is placed in the UI as a reusable symbol.</summary>
    public interface UISymbolic
    {
    }
}
