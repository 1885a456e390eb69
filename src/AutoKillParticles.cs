using UnityEngine;

/// <summary>
/// Removes a particle effect once it is done. Stop ends the effect: the object is destroyed after
/// Linger seconds, while its last particles die out. An effect that is never stopped (a one-shot
/// burst) is destroyed Lifetime seconds after it was added.
/// </summary>
public class AutoKillParticles : MonoBehaviour
{
    public float Lifetime = 2f;
    public float Linger = 0.5f;

    private float killTime;

    private void Awake()
    {
        killTime = Time.time + Lifetime;
    }

    public void Stop()
    {
        killTime = Mathf.Min(killTime, Time.time + Linger);
    }

    private void Update()
    {
        if (Time.time >= killTime)
        {
            Destroy(gameObject);
        }
    }
}
