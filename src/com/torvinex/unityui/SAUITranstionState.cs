namespace com.torvinex.unityui
{
    /// <summary>
    /// Where a transition is: hidden, covering the screen, or on its way between the two.
    /// </summary>
    public enum SAUITranstionState
    {
        FADEDOUT,
        INTRANSITION_IN,
        FADEDIN,
        INTRANSITION_OUT
    }
}
