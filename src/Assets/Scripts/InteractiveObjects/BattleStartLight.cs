/*
 * Enables a lens flare, dims it by 0.5 brightness per second, and destroys the flare object once
 * brightness reaches zero.
 */
using UnityEngine;

public class BattleStartLight : MonoBehaviour
{
    public LensFlare flare;
    public GameObject GOflare;

    private void Awake()
    {
        flare.enabled = true;
    }

    private void Update()
    {
        flare.brightness -= 0.5f * Time.deltaTime;

        if(flare.brightness <= 0)
        {
            Destroy(GOflare);
        }
    }
}
