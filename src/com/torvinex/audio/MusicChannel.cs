namespace com.torvinex.audio
{
    /// <summary>
    /// The music slot of an audio manager: which music event is loaded and whether it is paused.
    /// Only one piece of music plays at a time; playing another replaces it.
    /// </summary>
    public class MusicChannel
    {
        /// <summary>
        /// Null while stopped.
        /// </summary>
        public string CurrentEvent { get; private set; }

        public bool IsPaused { get; private set; }

        public void Play(string eventName)
        {
            CurrentEvent = eventName;
            IsPaused = false;
        }

        public void Stop()
        {
            CurrentEvent = null;
            IsPaused = false;
        }

        /// <summary>
        /// Does nothing while stopped. Returns whether the paused state changed.
        /// </summary>
        public bool SetPaused(bool paused)
        {
            if (CurrentEvent == null || IsPaused == paused)
            {
                return false;
            }
            IsPaused = paused;
            return true;
        }
    }
}
