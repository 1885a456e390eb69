using System.Collections.Generic;
using UnityEngine;

namespace com.torvinex.unityui
{
    /// <summary>
    /// The transitions a root UI can show, by name. Each is instantiated once, on its first Show,
    /// under the root's TransitionLayer and reused after. Show fades it in and hands out a lock; it
    /// fades out when the last lock is released.
    /// </summary>
    public class SAUITransitions
    {
        private readonly SARootUI root;
        private readonly Dictionary<string, SAUITransition> prefabs = new Dictionary<string, SAUITransition>();
        private readonly Dictionary<string, SAUITransition> instances = new Dictionary<string, SAUITransition>();
        private readonly Dictionary<SAUITransition, int> lockCounts = new Dictionary<SAUITransition, int>();
        private SAUITransition defaultPrefab;

        internal SAUITransitions(SARootUI root)
        {
            this.root = root;
        }

        /// <summary>Registering a name again replaces its prefab for later instances.</summary>
        public void RegisterTransitionType(SAUITransition prefab, string name)
        {
            prefabs[name] = prefab;
        }

        public void RegisterDefaultTransition(SAUITransition prefab)
        {
            defaultPrefab = prefab;
        }

        /// <summary>
        /// A null name shows the default transition. An unknown name, or no default, is logged and
        /// gives a lock on nothing, so the caller goes on without a transition.
        /// </summary>
        public SAUITransitionLock Show(string name)
        {
            string key = name ?? "";
            SAUITransition instance;
            if (!instances.TryGetValue(key, out instance) || instance == null)
            {
                SAUITransition prefab = null;
                if (name == null)
                {
                    prefab = defaultPrefab;
                }
                else
                {
                    prefabs.TryGetValue(name, out prefab);
                }
                if (prefab == null)
                {
                    Debug.LogError("SAUITransitions: no transition registered as " + (name ?? "the default"));
                    return new SAUITransitionLock(this, null);
                }
                instance = Object.Instantiate(prefab, root.TransitionLayer, false);
                instances[key] = instance;
                lockCounts[instance] = 0;
            }

            lockCounts[instance] = lockCounts[instance] + 1;
            if (instance.State == SAUITranstionState.FADEDOUT || instance.State == SAUITranstionState.INTRANSITION_OUT)
            {
                instance.FadeIn();
            }
            return new SAUITransitionLock(this, instance);
        }

        internal void Release(SAUITransition transition)
        {
            int count;
            if (!lockCounts.TryGetValue(transition, out count) || count <= 0)
            {
                return;
            }
            lockCounts[transition] = --count;
            if (count == 0 && transition != null)
            {
                transition.FadeOut();
            }
        }
    }
}
