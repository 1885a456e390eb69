using UnityEngine;

namespace com.torvinex.unityui
{
    /// <summary>
    /// A full-screen transition shown over scene changes. FadeIn covers the screen and FadeOut
    /// uncovers it; the subclass animates and reports the end of each with OnFadedIn and
    /// OnFadedOut. A faded-out transition deactivates its GameObject until the next FadeIn.
    /// </summary>
    public abstract class SAUITransition : MonoBehaviour
    {
        public SAUITranstionState State { get; private set; }

        protected virtual void Start()
        {
        }

        public void FadeIn(bool instantly = false)
        {
            State = SAUITranstionState.INTRANSITION_IN;
            gameObject.SetActive(true);
            DoFadeIn(instantly);
            if (instantly && State == SAUITranstionState.INTRANSITION_IN)
            {
                FastForward();
            }
        }

        public void FadeOut(bool instantly = false)
        {
            State = SAUITranstionState.INTRANSITION_OUT;
            DoFadeOut(instantly);
            if (instantly && State == SAUITranstionState.INTRANSITION_OUT)
            {
                FastForward();
            }
        }

        protected abstract void DoFadeIn(bool instantly);

        protected abstract void DoFadeOut(bool instantly);

        /// <summary>
        /// Jumps the running fade to its end. Subclasses finish their animation and then call
        /// OnFadedIn or OnFadedOut.
        /// </summary>
        public virtual void FastForward()
        {
        }

        protected void OnFadedIn()
        {
            if (State == SAUITranstionState.INTRANSITION_IN)
            {
                State = SAUITranstionState.FADEDIN;
            }
        }

        protected void OnFadedOut()
        {
            if (State == SAUITranstionState.INTRANSITION_OUT)
            {
                State = SAUITranstionState.FADEDOUT;
                gameObject.SetActive(false);
            }
        }
    }
}
