/*
 * Owns the list of audio inputs, switches between them and keeps every registered UI in step.
 * Start runs a setup coroutine that adds the app-music input and activates an input, then marks
 * the stereo READY so input names become visible. A switch prepares the incoming input, shows its
 * name, optionally waits, then deactivates the old input and activates the new one; ChangeInput
 * stops any change still waiting before starting another. Button calls go to the current input,
 * Update ticks it each frame, and playback events and display messages fan out to all UIs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MelvaRa
{
    public class SAStereo: MonoBehaviour
    {
        /// <summary>
        /// Log channel name shared with the Apple Music bridge, which logs under the same name.
        /// </summary>
        public const string LogCh = "SAStereo";

        /// <summary>
        /// Input names are withheld from UIs until READY, and READY is set only at the end of
        /// Create.
        /// </summary>
        private enum eState
        {
            UNINITIALISED,
            INITIALISING,
            READY
        }
        eState state = eState.UNINITIALISED;

        private List<iStereoUI> stereoUIs = new List<iStereoUI>();

        /// <summary>
        /// Pushes the full current state to a newly added UI so it matches UIs registered earlier;
        /// registering the same UI twice does nothing. Before READY the list it receives is empty,
        /// and UpdateInputsForUI sends the real one once setup ends.
        /// </summary>
        public void RegisterUI(SAStereoUI stereoUI)
        {
            if(!stereoUIs.Contains(stereoUI))
            {
                stereoUIs.Add(stereoUI);


                var names = GetInputNames();

                stereoUI.SetInputs(names);
                stereoUI.SetControls(currentInput != null && currentInput.SupportsControls());
                
                // Replays the last text or now-playing message, if one was shown, so a late UI
                // does not start blank.
                if(lastDisplayUpdate != null)
                {
                    stereoUI.UpdateDisplay(lastDisplayUpdate);
                }

                stereoUI.SetCurrentInput(currentInput);
                stereoUI.UpdatePlayingState(currentInput != null && currentInput.IsPlaying());

            }
        }

        public void DeregisterUI(SAStereoUI stereoUI)
        {
            if(stereoUIs.Contains(stereoUI))
            {
                stereoUIs.Remove(stereoUI);
            }
        }

        /// <summary>
        /// Order here is the order InputButtonPressed steps through and the order of names sent to
        /// UIs.
        /// </summary>
        List<iSAStereoInput> availableInputs = new List<iSAStereoInput>();
        /// <summary>
        /// Null while the stereo is off; button handlers and Update then do nothing.
        /// </summary>
        private iSAStereoInput currentInput;
        /// <summary>
        /// Seconds a user-started switch waits with the new input's name on the displays; startup
        /// and the other internal switches pass 0.
        /// </summary>
        private const float TIME_TO_CHANGE_INPUT = 2f;
        /// <summary>
        /// Handle to the delayed change started by ChangeInput, kept so a later change or power-off
        /// can stop it.
        /// </summary>
        Coroutine changeInputCoroutine;
        /// <summary>
        /// Input prepared but not yet activated while a change is under way; null otherwise.
        /// </summary>
        iSAStereoInput upcomingInput;
        /// <summary>
        /// Last display message, replayed to UIs that register later.
        /// </summary>
        SAStereoDisplayUpdateEventBase lastDisplayUpdate;
        
        private void Awake()
        {
            // Whichever SAStereo wakes last becomes Instance.
            instance = this;
        }

        private static SAStereo instance = null;
        public static SAStereo Instance
        {
            get 
            {
                return instance;
            }
        }

        private void Start()
        {
            state = eState.INITIALISING;
            StartCoroutine(Create());
        }

        /// <summary>
        /// Awake runs inside AddComponent, so Instance is already set on return; Start and setup
        /// follow later.
        /// </summary>
        public static SAStereo CreateInstance()
        {
            var go = new GameObject("STEREO");
            return go.AddComponent<SAStereo>();
        }

        /// <summary>
        /// Names are sent only after an input has been switched to and READY is set, so UIs never
        /// receive the list mid-setup.
        /// </summary>
        private IEnumerator Create()
        {
            yield return EnsureInput<SAStereoInputAppMusic>();
            yield return ActivateAnyInput();

            state = eState.READY;
            UpdateInputsForUI();
        }

        public bool IsPlaying()
        {
            return currentInput != null && currentInput.IsPlaying();
        }

        /// <summary>
        /// Prefers the last used input, else the first listed one, and switches with no delay; with
        /// no inputs the stereo stays off. It calls DoInputChange directly, so it neither sets
        /// MusicEnabledValue nor is recorded in changeInputCoroutine.
        /// </summary>
        private IEnumerator ActivateAnyInput()
        {
            if(availableInputs.Count > 0)
            {
                if(lastUsedInput != null)
                {
                    yield return DoInputChange(lastUsedInput, 0);
                }
                else
                {
                    yield return DoInputChange(availableInputs[0], 0);
                }
                 
            }
        }

        /// <summary>
        /// Cleared on power-off, so turning back on through SetOn starts from the first listed
        /// input.
        /// </summary>
        iSAStereoInput lastUsedInput = null;

        private void ShowOff()
        {
            var displayEvent = new SAStereoDisplayUpdateEventTextMessage(){ text = Lang.Tran("sastereo-poweroff","POWER OFF") };
            this.UpdateUIDisplays(displayEvent);
        }

        /// <summary>
        /// Turning on acts only when no input is current; turning off shuts down both the current
        /// input and any pending one, then shows the power-off message.
        /// </summary>
        public void SetOn(bool on)
        {
            if(on)
            {
                if(currentInput == null)
                {
                    // A delayed change still pending would turn the stereo off again when it ends.
                    if(changeInputCoroutine != null)
                    {
                        StopCoroutine(changeInputCoroutine);
                        changeInputCoroutine = null;
                    }
                    StartCoroutine(ActivateAnyInput());
                }
            }
            else
            {
                if(currentInput != null)
                {
                    // Inputs flagged RemoveAfterChange leave the list when switched away from, and
                    // the shortened name list is resent to UIs.
                    if(currentInput.RemoveAfterChange())
                    {
                        availableInputs.Remove(currentInput);
                        UpdateInputsForUI();
                    }
               
                    currentInput.PrepareToDeactivate();
                    currentInput.Deactivate();
                    SetCurrentInput(null);
                    lastUsedInput = null;
                }

                if(changeInputCoroutine != null)
                {
                    StopCoroutine(changeInputCoroutine);
                    changeInputCoroutine = null;
                }
                // Stopping the coroutine leaves its prepared input in upcomingInput, so that input
                // is shut down here too.
                if(upcomingInput != null)
                {
                    upcomingInput.PrepareToDeactivate();
                    upcomingInput.Deactivate();
                    upcomingInput = null;
                }
                ShowOff();
            }
        }

        private void UpdateInputsForUI()
        {
            var names = GetInputNames();

            for(int i=0; i< stereoUIs.Count;++i)
            {
                stereoUIs[i].SetInputs(names);
            }
        }

        /// <summary>
        /// Returns an empty list until READY.
        /// </summary>
        private List<string> GetInputNames()
        {
            List<string> names = new List<string>();
            if(state == eState.READY)
            {
                for(int i=0;i<availableInputs.Count;++i)
                {
                    names.Add(availableInputs[i].InputName());
                
                }
            }
            return names;
        }

        public void UpdateUIDisplays(SAStereoDisplayUpdateEventBase displayUpdateEvent)
        {
            // Null events are ignored and do not replace the cached message.
            if(displayUpdateEvent != null)
            {
                lastDisplayUpdate = displayUpdateEvent;

                for(int i=0;i<stereoUIs.Count;++i)
                {
                    stereoUIs[i].UpdateDisplay(displayUpdateEvent);
                }
            }
        }

        

        /// <summary>
        /// Switches to the first listed input matching check unless the current one already
        /// matches; returns null when no change starts.
        /// </summary>
        Coroutine ChangeInput (Predicate<iSAStereoInput> check)
        {
            Coroutine coroutine = null;

            if(currentInput == null || !check(currentInput))
            {
                coroutine = ChangeInput(availableInputs.Find(check));
            }

            return coroutine;
            
        }

        /// <summary>
        /// Uses the default delay, so the switch completes TIME_TO_CHANGE_INPUT seconds later.
        /// </summary>
        Coroutine ChangeInput(iSAStereoInput input )
        {
            if(changeInputCoroutine != null)
            {
                StopCoroutine(changeInputCoroutine);
                changeInputCoroutine = null;
            }

            if (currentInput == null)
            {
                // We are changing on, so music should be enabled.
                PlayerPrefKeys.MusicEnabledValue = true;
            }

            changeInputCoroutine = StartCoroutine(DoInputChange( input ));
            return changeInputCoroutine;
        }

        /// <summary>
        /// Order matters: the new input is prepared and the old one warned before the wait, and the
        /// old one is removed and deactivated only after it, so both exist during the delay. With
        /// time 0 no wait is inserted.
        /// </summary>
        IEnumerator DoInputChange(iSAStereoInput input,float time = TIME_TO_CHANGE_INPUT )
        {
            Logger.LogCh(LogCh, "Starting input change ", input, "over time=", time);

            // A change stopped during its wait leaves its prepared input here; it is shut down
            // before the new one is prepared.
            if(upcomingInput != null)
            {
                // safety - should not happen
                upcomingInput.PrepareToDeactivate();
                upcomingInput.Deactivate();
                upcomingInput = null;
            }

            upcomingInput = input;
            upcomingInput.Prepare();

            if(currentInput != null)
            {
                currentInput.PrepareToDeactivate();
            }

            var displayEvent = new SAStereoDisplayUpdateEventTextMessage(){ text = input.InputName() };
            UpdateUIDisplays(displayEvent);

            if(time > 0)
            {
                yield return new WaitForSeconds(time);
            }

            // The currentInput != upcomingInput test keeps a reselected input from being removed
            // from the list just as it becomes current again.
            if(currentInput != null && currentInput != upcomingInput && currentInput.RemoveAfterChange())
            {
                availableInputs.Remove(currentInput);
                UpdateInputsForUI();
            }

            if(currentInput != null)
            {
                currentInput.Deactivate();
            }
	
            SetCurrentInput( upcomingInput );

            if(currentInput != null)
            {
                currentInput.Activate();
                // Read by ActivateAnyInput when it next runs with no input current.
                lastUsedInput = currentInput;
            }

            upcomingInput = null;
            
        }

        /// <summary>
        /// Moves the playback-event subscription from the old input to the new one and pushes
        /// controls, input and playing state to every UI; null means off.
        /// </summary>
        void SetCurrentInput( iSAStereoInput newInput )
        {
            Logger.DebugCh(LogCh, "Set current input ",newInput);
            if(currentInput != null)
            {
                currentInput.OnPlaybackStateChanged -= HandleIsPlayingChanged;
            }

            currentInput = newInput;

            if(currentInput != null)
            {
                // Removing first keeps the handler from being attached twice when the same input
                // is set again; removing an absent handler does nothing.
                currentInput.OnPlaybackStateChanged -= HandleIsPlayingChanged;
                currentInput.OnPlaybackStateChanged += HandleIsPlayingChanged;
            }

            foreach(var stereoUI in stereoUIs)
            {
                stereoUI.SetControls(newInput != null && newInput.SupportsControls());
                stereoUI.SetCurrentInput(newInput);
                stereoUI.UpdatePlayingState( newInput != null && newInput.IsPlaying() );
            }
        }

        /// <summary>
        /// Only the current input's events arrive here, since SetCurrentInput unsubscribes the
        /// previous one.
        /// </summary>
        void HandleIsPlayingChanged(bool isPlaying)
        {
            foreach(var stereoUI in stereoUIs)
            {
                stereoUI.UpdatePlayingState(isPlaying);
            }
        }


        /// <summary>
        /// These button handlers forward to the current input and do nothing while the stereo is
        /// off.
        /// </summary>
        public void PlayPauseButtonPressed()
        {
            if(currentInput != null)
            {
                currentInput.PlayPauseButtonPressed();
            }
        }

        public void SkipBackButtonPressed()
        {
            if(currentInput != null)
            {
                currentInput.SkipBackButtonPressed();
            }
        }

        public void SkipNextButtonPressed()
        {
            if(currentInput != null)
            {
                currentInput.SkipNextButtonPressed();
            }
        }
        
        public void DisplayButtonPressed()
        {
            if(currentInput != null)
            {
                currentInput.DisplayButtonPressed();
            }
        }

        void Update()
        {
            if (currentInput != null)
            {
                // Only the current input is ticked; pending and inactive inputs get no Tick.
                currentInput.Tick(Time.deltaTime);
            }
        }

        /// <summary>
        /// Steps to the next input in list order, wrapping at the end; with no current input it
        /// starts the first.
        /// </summary>
        public void InputButtonPressed()
        {
            if(availableInputs.Count > 0)
            {
                if(currentInput == null)
                {
                    ChangeInput(availableInputs[0]);
                }
                else
                {
                    var current = -1;

                    // A pending input counts as the position, so repeated presses during the delay
                    // keep advancing instead of reselecting the same next input.
                    iSAStereoInput input = upcomingInput != null ? upcomingInput : currentInput;
                    if(input != null)
                    {
                        current = availableInputs.IndexOf(input);
                    }
                    
                    if(current != -1)
                    {
                        // With 3 inputs and index 2, next is (2+1)%3 = 0; with a single input next
                        // equals current and no change starts.
                        var next = (current + 1) % availableInputs.Count;
                        if(next != current)
                        {
                            ChangeInput(availableInputs[next]);
                        }
                    }
                    else if (availableInputs.Count > 0)
                    {
                        // we should not hit this but just in case ;)
                        Logger.WarnCh(LogCh, "Change audio but something must have gone wrong - selecting first input");
                        ChangeInput(availableInputs[0]);
                    }
                }
            }
        }

        void RemoveThirdPartyInput()
        {
            availableInputs.RemoveAll( 
                                (input) => {return input is SAStereoInputDeviceThirdParty;}
                                );

            if( !availableInputs.Contains(currentInput))
            {
                SetCurrentInput(null);
            }
        }

        /// <summary>
        /// Adds an input of type T only when none of that type is listed, and lists it only after
        /// its Setup coroutine finishes.
        /// </summary>
        IEnumerator EnsureInput<T>() where T: iSAStereoInput, new()
        {
            if(!availableInputs.Exists( (i)=>{return i is T;} ))
            {
                var input = new T();
                yield return input.Setup(this);
                availableInputs.Add(input);
            }
        }


        /// <summary>
        /// Switches with no delay to the listed input of type T, creating and setting one up first
        /// if none exists; nothing changes when it is already current.
        /// </summary>
        IEnumerator EnsureAndChangeToInput<T>() where T: iSAStereoInput, new()
        {
            var input = (T)availableInputs.Find((i=>{return i is T;}));

            if(input != null)
            {
                // Casting to object gives a reference comparison, since T is constrained to an
                // interface and not to a class.
                if((object)input != currentInput)
                {
                    Logger.DebugCh(LogCh, "SAStereo.EnsureAndChangeToInput Switching to "+typeof(T).Name);
                    yield return DoInputChange(input, 0);
                }
                else
                {
                   Logger.DebugCh(LogCh, "SAStereo.EnsureAndChangeToInput Already on currentInput=",currentInput," want ",input);
                }
            }
            else
            {
                Logger.DebugCh(LogCh, "SAStereo.EnsureAndChangeToInput Creating input "+typeof(T).Name);
                input = new T();
                yield return input.Setup(this);
                availableInputs.Add(input);
                yield return DoInputChange(input, 0);
            }
        }

        /// <summary>
        /// Re-adds the app-music input on resume if it is no longer listed.
        /// </summary>
        IEnumerator HandleResume()
        {
            yield return EnsureInput<SAStereoInputAppMusic>();
            yield return null;

        }

        /// <summary>
        /// Every listed input hears pause and resume, not just the current one.
        /// </summary>
        private void OnApplicationPause(bool paused)
        {
            if(paused)
            {
                var i = 0;
                for(i=0;i<availableInputs.Count;++i)
                {
                    availableInputs[i].ApplicationPaused();
                }
            }
            else
            {
                StartCoroutine(HandleResume());
                var i = 0;
                for(i=0;i<availableInputs.Count;++i)
                {
                    availableInputs[i].ApplicationResumed();
                }
            }
        }
    
  }
}
