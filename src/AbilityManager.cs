/*
 * Tracks an energy pool for an ability and switches the object's ability children on and off from
 * the abilityEnabled flag. While enabled, it first plays an opening animation on the optional
 * wrapper Animator. It then drains energy per second and activates direct children tagged
 * AbilityAudio and child AbilityGenerators, switching them off when energy runs out. While
 * disabled, it deactivates them and refills energy toward maximum. It plays the closing animation
 * only once no child generator holds abilityLock. When the root is tagged Player, it mirrors the
 * energy into a UI Slider.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class AbilityManager : MonoBehaviour
{
    public string abilityName = "Ability";
    public bool abilityEnabled = false;
    public float consumption = 20f;
    public float recovery = 10f;
    public float maximum = 50f;
    /// <summary>
    /// Start overwrites this with maximum, so each run begins with a full bar.
    /// </summary>
    public float currentAmount = 30f;
    public Animator wrapperAnimation;
    public bool wrapperLoop;
    /// <summary>
    /// The BegPlayed and EndPlayed flags stop the open or close animation retriggering unless
    /// wrapperLoop is set; wrapperOpen marks the opening finished.
    /// </summary>
    bool wrapperBegPlayed;
    bool wrapperEndPlayed;
    bool wrapperOpen;
    public Slider energySlider;
    public AudioSource AnimationSoundLoop;
    public AudioSource AnimationSoundEnd;
    

    // Start is called before the first frame update
    void Start()
    {
        currentAmount = maximum;
        // Only a Player root uses energySlider; the same test guards the slider update in Update.
        if (transform.root.tag == "Player")
        {
            energySlider.maxValue = maximum;
            energySlider.value = currentAmount;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (abilityEnabled)
        {
            // Clearing this lets the closing animation play again the next time the ability is
            // disabled.
            if (wrapperEndPlayed)
            {
                wrapperEndPlayed = false;
            }

            // While a wrapper exists and is not yet open, the frame goes to the opening animation
            // and no energy is drained.
            if (wrapperAnimation && !wrapperOpen )
            {
                if (AnimationSoundLoop && !AnimationSoundLoop.isPlaying)
                {
                    AnimationSoundLoop.Play();
                }

                // Keeps requesting the open transition until the animator reaches OpenBlastDoor,
                // or after it has already played once.
                if (!wrapperAnimation.GetCurrentAnimatorStateInfo(0).IsName("OpenBlastDoor") && !wrapperBegPlayed)
                {
                    wrapperAnimation.SetBool("EndAction", false);
                    wrapperAnimation.SetBool("StartAction", true);
                }
                else
                {
                    // The opening counts as finished only when the current state's length is
                    // exactly 0.5 seconds, so the open clip's length has to equal that.
                    if (wrapperAnimation.GetCurrentAnimatorStateInfo(0).length == 0.5f)
                    {
                        wrapperAnimation.SetBool("StartAction", false);
                        if(!wrapperLoop)
                        {
                            wrapperBegPlayed = true;
                        }
                        wrapperOpen = true;
                        if (AnimationSoundEnd && AnimationSoundLoop && AnimationSoundLoop.isPlaying)
                        {
                            AnimationSoundLoop.Stop();
                            AnimationSoundEnd.Play();
                        }
                    }
                }
            }
            else if (currentAmount > 0)
            {
                foreach (Transform child in transform)
                {
                    if (child.gameObject.tag == "AbilityAudio")
                    {
                        child.gameObject.SetActive(true);
                    }
                    else if (child.GetComponent<AbilityGenerator>())
                    {
                        child.GetComponent<AbilityGenerator>().active = true;
                    }
                }

                // consumption is per second, so at 20 a full bar of 50 empties in 2.5 seconds.
                currentAmount -= consumption * Time.deltaTime;
            }
            else
            {
                foreach (Transform child in transform)
                {
                    if (child.gameObject.tag == "AbilityAudio")
                    {
                        child.gameObject.SetActive(false);
                    }
                    else if (child.GetComponent<AbilityGenerator>())
                    {
                        child.GetComponent<AbilityGenerator>().active = false;
                    }
                }
                currentAmount = 0;
            }
        }
        else
        {
            // Goes false if any direct child generator still holds abilityLock, which keeps the
            // wrapper from closing.
            bool noAbilityLock = true;

            if (wrapperBegPlayed)
            {
                wrapperBegPlayed = false;
            }
            foreach (Transform child in transform)
            {
                if (child.gameObject.tag == "AbilityAudio")
                {
                    child.gameObject.SetActive(false);
                }
                else if (child.GetComponent<AbilityGenerator>())
                {
                    child.GetComponent<AbilityGenerator>().active = false;
                    if(child.GetComponent<AbilityGenerator>().abilityLock)
                    {
                        noAbilityLock = false;
                    }
                }
            }

            if (currentAmount < maximum)
            {
                // recovery is also per second and can overshoot maximum by up to one step before
                // the next frame clamps it.
                currentAmount += recovery * Time.deltaTime;
            }
            else
            {
                currentAmount = maximum;
            }

            // The close is requested once per disable: wrapperOpen is cleared at once, so later
            // frames fall to the branch below that waits for the close to finish.
            if (wrapperAnimation && wrapperOpen && noAbilityLock)
            {
                if (AnimationSoundLoop && !AnimationSoundLoop.isPlaying)
                {
                    AnimationSoundLoop.Play();
                }

                Debug.Log("Current animator state length is " + wrapperAnimation.GetCurrentAnimatorStateInfo(0).normalizedTime);
                if (!wrapperAnimation.GetCurrentAnimatorStateInfo(0).IsName("CloseBlastDoor") && !wrapperEndPlayed)
                {
                    wrapperAnimation.SetBool("StartAction", false);
                    wrapperAnimation.SetBool("EndAction", true);
                }
                wrapperOpen = false;
            }
            else if (wrapperAnimation)
            {
                // The close counts as finished when the current state's length is exactly 1
                // second.
                if (wrapperAnimation.GetCurrentAnimatorStateInfo(0).length == 1f && !wrapperOpen)
                {
                    wrapperAnimation.SetBool("EndAction", false);
                    if(!wrapperLoop)
                    {
                        wrapperEndPlayed = true;
                    }
                    if (AnimationSoundEnd && AnimationSoundLoop && AnimationSoundLoop.isPlaying)
                    {
                        // StopSound stops the loop now and starts the end sound at the end of the
                        // frame.
                        StartCoroutine(StopSound());
                    }
                }
            }
        }

        if (transform.root.tag == "Player")
        {
            energySlider.value = currentAmount;
        }
    }

    IEnumerator StopSound()
    {
        AnimationSoundLoop.Stop();
        yield return new WaitForEndOfFrame();
        AnimationSoundEnd.Play();
    }
}
