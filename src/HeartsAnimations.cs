/*
 * Animates the heart row of the health UI. Appear snaps each heart to finalY and slides it to
 * startY, and Disappear slides it back to finalY; each heart starts offsetTime later than the one
 * before. AnimatedUpdateValues plays the first heal sound and waits refillDelay. It then raises
 * the life value in steps of 0.5, pushing each step to lifeController, and each interval is the
 * previous one multiplied by refillOffsetTimeIncreasePercentage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HeartsAnimations : MonoBehaviour
{
    public float finalY = 40;
    [Header("Appear/Disappear")]
    public float startY;
    public float appearTime = 0.5f;

    public float offsetTime = 0.1f;

    [Header("Refill")]
    public float refillOffsetTime = 0.1f;
    public float refillOffsetTimeIncreasePercentage = 0.9f;
    public float refillDelay = 1.5f;

    public List<AudioClip> refillHealSounds;

    public BasicLifeController lifeController;


    Image[] heartsImages;

    private AudioSource audioSource;

    void Init()
    {
        audioSource = GetComponent<AudioSource>();
        if (heartsImages == null)
        {
            // Includes inactive children and is gathered only once.
            heartsImages = GetComponentsInChildren<Image>(true);
        }
        if(lifeController == null)
        {
            // Falls back to the player's life controller when none is assigned.
            lifeController = Globals.Player.life;
        }
    }

    private void Awake()
    {
        Init();
    }

    public void Appear()
    {
        gameObject.SetActive(true);
        MoveTo(finalY, 0, 0);
        MoveTo(startY, appearTime, offsetTime);
    }

    public void Disappear()
    {
        MoveTo(finalY, appearTime, offsetTime);
    }

    private void MoveTo(float y, float timePerHeart, float offset)
    {
        int count = 0;
        // Init is called again so the cached references exist even if Awake has not run yet.
        Init();
        foreach (Image heart in heartsImages)
        {
            Vector2 initialPos = heart.rectTransform.anchoredPosition;
            Vector2 finalPos = new Vector2(heart.rectTransform.anchoredPosition.x, y);

            // The start delay grows per heart: with offset 0.1, the third heart starts after 0.2
            // seconds.
            Anims.RectMove(heart, initialPos, finalPos, timePerHeart, null, offset * count);
            count++;
        }
    }

    internal void AnimatedUpdateValues(float startValue, float finalValue, int total)
    {
        Init();
        PlaySound(refillHealSounds[0]);
        Utils.ExecuteDelayed(() => StartCoroutine(DoAnimatedUpdateValues(startValue, finalValue, total)), this, refillDelay);
    }

    private void PlaySound(AudioClip audioClip)
    {
        audioSource.PlayOneShot(audioClip);
    }

    private IEnumerator DoAnimatedUpdateValues(float startValue, float finalValue, int total)
    {
        int count = 0;
        float currentValue = startValue;

        float offset = refillOffsetTime;
        // For example, start 2 and final 4 gives steps 2.5, 3, 3.5 and 4; the loop stops once the
        // value passes 3.9, with intervals 0.1, 0.09 and 0.081.
        while (currentValue < finalValue - 0.1f)
        {
            currentValue += 0.5f;
            lifeController.UpdateValues(currentValue, total, true);
            // The first step is silent because AnimatedUpdateValues already played the first
            // sound; later steps cycle through the list.
            if (count > 0)
            {
                PlaySound(refillHealSounds[count % refillHealSounds.Count]);
            }
            yield return new WaitForSeconds(offset);
            offset *= refillOffsetTimeIncreasePercentage;
            count++;
        }
    }
}
