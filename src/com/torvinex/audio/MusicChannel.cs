namespace com.torvinex.audio
{
    /// <summary>
    /// The music slot of an audio manager: which music event is loaded, whether it is paused and
    /// how much of it is left. Only one piece of music plays at a time; playing another replaces
    /// it.
    /// </summary>
    public class MusicChannel
    {
        /// <summary>
        /// Null while stopped.
        /// </summary>
        public string CurrentEvent { get; private set; }

        public bool IsPaused { get; private set; }

        private float secondsLeft;

        public void Play(string eventName, float length)
        {
            CurrentEvent = eventName;
            IsPaused = false;
            secondsLeft = length;
        }

        /// <summary>
        /// Plays on for the given time unless paused or stopped; music that reaches its end stops.
        /// </summary>
        public void Advance(float seconds)
        {
            if (CurrentEvent == null || IsPaused)
            {
                return;
            }
            secondsLeft -= seconds;
            if (secondsLeft <= 0f)
            {
                Stop();
            }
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
