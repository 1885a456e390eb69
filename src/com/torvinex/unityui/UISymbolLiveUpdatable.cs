namespace com.torvinex.unityui
{
    /// <summary>A symbol that can refresh itself when its symbol fields were changed on an instance.</summary>
    public interface UISymbolLiveUpdatable
    {
        void OnSymbolUpdated();
    }
}
