/*
 * Shows a character illustration that can be pushed to the background or brought to the front with
 * an emotion animation. GoBack freezes the animator and dims, shrinks and lowers the texture.
 * GoForward restores it, fades it in, starts the emotion's animation and sets isReset on the
 * spring bones. FadeOut lowers the alpha over about a second and then calls SetDeactive, which
 * resets the animator and hides the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterIllust : MonoBehaviour
{
    public Animator animator;
    public UITexture currentTexture;
    public UnityChan.SpringManager springManager;

    void Awake()
    {
        // Taken from the same GameObject and may be null, so GoForward checks it before use.
        springManager = GetComponent<UnityChan.SpringManager>();
    }

    public void GoBack()
    {
        // Speed 0 holds the current pose; GoForward and SetDeactive set it back to 1.
        animator.speed = 0f;
        currentTexture.transform.localScale = new Vector3(0.97f, 0.97f, 0.97f);
        currentTexture.depth = 0;
        currentTexture.color = Color.gray;
    }

    public void GoForward(Emotion emotion)
    {
        currentTexture.transform.localScale = new Vector3(1f, 1f, 1f);
        currentTexture.depth = 1;
        currentTexture.color = Color.white;
        // An inactive object first gets alpha 0 so it fades in from fully transparent. An active
        // one stops its running coroutines first, so a fade-out in progress cannot finish and
        // deactivate the object, and then fades in from its current alpha.
        if (gameObject.activeSelf == false)
        {
            currentTexture.alpha = 0f;
            gameObject.SetActive(true);
            FadeIn();
        }
        else
        {
            StopAllCoroutines();
            FadeIn();
        }
        // The trigger is set only when the layer 0 state is not already named after the emotion,
        // so asking for the same emotion again does not restart it.
        if (animator.GetCurrentAnimatorStateInfo(0).IsName(emotion.ToString()) == false)
        {
            animator.SetTrigger(emotion.ToString());
        }
        if(springManager != null)
        {
            foreach (var bone in springManager.springBones)
            {
                bone.isReset = true;
            }
        }
        animator.speed = 1f;
    }

    public void FadeOut()
    {
        StartCoroutine(IE_FadeOut());
    }

    IEnumerator IE_FadeOut()
    {
        // Alpha drops by deltaTime each frame, so a fade from 1 takes about one second. It is then
        // clamped to exactly 0 before deactivating.
        while(currentTexture.alpha > 0f)
        {
            currentTexture.alpha -= Time.deltaTime;
            yield return null;
        }
        currentTexture.alpha = 0f;
        SetDeactive();
    }

    public void FadeIn()
    {
        StartCoroutine(IE_FadeIn());
    }

    IEnumerator IE_FadeIn()
    {
        while (currentTexture.alpha < 1f)
        {
            // This runs four times faster than the fade-out, so a fade from 0 takes about 0.25
            // seconds.
            currentTexture.alpha += Time.deltaTime * 4f;
            yield return null;
        }
        currentTexture.alpha = 1f;
    }

    IEnumerator IE_TurnOnOffSpringBone()
    {
        UnityChan.SpringManager springManager = this.GetComponent<UnityChan.SpringManager>();
        if(springManager != null)
        {
            foreach (var bone in springManager.springBones)
            {
                bone.isReset = true;
            }
        }
        yield return null;

        if (springManager != null)
        {
            foreach (UnityChan.SpringBone springBone in springManager.springBones)
            {
                springBone.isReset = true;
            }
        }
    }

    public void SetDeactive()
    {
        // Rebind returns the animator to its default state for the next activation, and speed 1
        // undoes the freeze from GoBack.
        animator.Rebind();
        animator.speed = 1f;
        gameObject.SetActive(false);
    }
}
