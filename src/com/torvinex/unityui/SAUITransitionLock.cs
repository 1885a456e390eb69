using System.Collections;

namespace com.torvinex.unityui
{
    /// <summary>
    /// One holder's claim on a shown transition. The transition fades out once every lock on it is
    /// released. A lock without a transition (none was registered under the name) is never fading
    /// or faded in.
    /// </summary>
    public class SAUITransitionLock
    {
        private readonly SAUITransitions owner;
        private readonly SAUITransition transition;
        private bool released;

        internal SAUITransitionLock(SAUITransitions owner, SAUITransition transition)
        {
            this.owner = owner;
            this.transition = transition;
        }

        public bool FadingIn
        {
            get { return transition != null && transition.State == SAUITranstionState.INTRANSITION_IN; }
        }

        public bool FadedIn
        {
            get { return transition != null && transition.State == SAUITranstionState.FADEDIN; }
        }

        /// <summary>A second call does nothing.</summary>
        public void Release()
        {
            if (released)
            {
                return;
            }
            released = true;
            if (transition != null)
            {
                owner.Release(transition);
            }
        }

        /// <summary>Yield on this in a coroutine to wait until the transition has faded out.</summary>
        public IEnumerator WaitForFadeOut()
        {
            while (transition != null && transition.State != SAUITranstionState.FADEDOUT)
            {
                yield return null;
            }
        }
    }
}
