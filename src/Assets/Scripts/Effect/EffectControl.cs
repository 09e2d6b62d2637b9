using UnityEngine;

// A pooled effect: once its particles have played (when they do not loop), it goes back to the pool.
public class EffectControl : MonoBehaviour
{
    public ParticleSystem particle;

    void OnEnable()
    {
        // Looping effects never return themselves to the pool.
        if (!particle.main.loop)
        {
            Invoke("ReturnToPool", particle.main.duration);
        }
    }

    void OnDisable()
    {
        // Cancelling here keeps an effect disabled early from returning later.
        CancelInvoke("ReturnToPool");
    }

    void ReturnToPool()
    {
        ObjectPool.Instance.PushToPool(gameObject);
    }
}
