using System.Collections;
using TorviNex.UnityCommon;
using UnityEngine;

public static class MonoBehaviourExtensions
{
    /// <summary>
    /// Starts the routine on this behaviour, timed under the given name (see ProfiledCoroutine).
    /// </summary>
    public static Coroutine StartProfiledCoroutine(this MonoBehaviour behaviour, string name, IEnumerator routine)
    {
        return behaviour.StartCoroutine(ProfiledCoroutine.Wrap(name, routine));
    }
}
