using System.Collections;
using UnityEngine;

/// <summary>
/// Runs coroutines for code that is not itself a MonoBehaviour.
/// </summary>
public interface IPangolinCoroutineRunner
{
    /// <summary>
    /// Starts the routine now; the name labels it in the profiling output.
    /// </summary>
    Coroutine StartProfiledCoroutine(string name, IEnumerator routine);

    void StopAllCoroutines();

    GameObject gameObject { get; }
}
