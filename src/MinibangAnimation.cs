/*
 * Plays a one-time birth sequence. BornIfConditionsMet checks two prerequisite flags and
 * Minibanged; it either sets Minibanged and runs DoMinibang, or just releases cutscene mode.
 * DoMinibang fades to black, then grows and spins firstLight along its curves while the looping
 * sound's pitch follows its size. Near the end it blends the overlay to white, reveals newBorn,
 * heals the player, holds white, fades out with the sound, then returns control and awards the
 * achievement. Start refreshes newBorn when the flag is already set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.UI;

public class MinibangAnimation : MonoBehaviour, IVariableReferencer
{
    public GameObjectChildrenCollection newBorn;

    [Header("Black Overlay")]
    public Color blackOverlay;
    public float blackOverlayFadeTime = 0.2f;
    public float firstLightAppearTime = 0.2f;
    [Header("First Light")]
    public GameObject firstLight;
    public AnimationCurve firstLightXCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public AnimationCurve firstLightYCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public float firstLightMinScale;
    public float firstLightMaxScale = 10f;
    public float firstLightAnimTotalTime = 10f;
    [Header("White Overlay")]
    public float whiteOverlayStartTimeInPercentage = .9f;
    public AnimationCurve whiteOverlayOpacityCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public float whiteScreenDuration = 2;
    public float whiteFadeDuration = 2;
    [Header("Rotation")]
    public AnimationCurve rotationSpeed;
    public float rotationSpeedMultiplier = 1;
    [Header("Sound")]
    public AudioSource audioSource;
    public float minPitch;
    public float maxPitch = 2f;

    [Header("Achievement")]
    public string achievementName;
    /// <summary>
    /// Checked each frame in Update; setting it true starts DoMinibang once and clears itself, with
    /// no flag checks and without setting Minibanged.
    /// </summary>
    public bool trigger = false;

    void Update()
    {
        if (trigger)
        {
            trigger = false;
            StartCoroutine(DoMinibang());
        }
    }

    void Start()
    {
        if (Globals.Variables.GetBool("Minibanged"))
        {
            newBorn.RefreshState();
        }
    }

    public void BornIfConditionsMet()
    {
        var n7 = Globals.Variables.GetBool("NPCd7PreMinibanged");
        var n8 = Globals.Variables.GetBool("NPCd8PreMinibanged");
        var mb = Globals.Variables.GetBool("Minibanged");

        if (n7 && n8 && !mb)
        {
            // Set before the coroutine starts, so a second call during the sequence takes the else
            // branch.
            Globals.Variables.SetBool("Minibanged", true);
            StartCoroutine(DoMinibang());
        }
        else
        {
            Globals.Player.SetCutsceneMode(false);
        }
    }

    IEnumerator DoMinibang()
    {
        Globals.Player.SetCutsceneMode(true);
        Globals.ChangeScreenOverlay(blackOverlay, blackOverlayFadeTime);
        // Waits out the fade to black plus an extra pause before the light appears.
        yield return new WaitForSeconds(blackOverlayFadeTime + firstLightAppearTime);

        var minScale = firstLightMinScale;
        var maxScale = firstLightMaxScale;
        firstLight.transform.localScale = new Vector2(minScale, minScale);
        firstLight.SetActive(true);

        var overlay = Globals.instance().ScreenOverlay;
        // Read after the wait, so the white blend starts from the colour the fade reached.
        var currentOverlayColor = overlay.color;
        var finalOverlayColor = Color.white;

        if (audioSource != null)
        {
            audioSource.loop = true;
            audioSource.Play();
        }

        // time runs from 0 to 1, with each frame adding deltaTime / firstLightAnimTotalTime, so at
        // 10 seconds the loop lasts about ten seconds and every curve is sampled on 0..1.
        float time = 0;
        while (time < 1f)
        {
            float x = Mathf.Lerp(minScale, maxScale, firstLightXCurve.Evaluate(time));
            float y = Mathf.Lerp(minScale, maxScale, firstLightYCurve.Evaluate(time));
            firstLight.transform.localScale = new Vector2(x, y);

            var rot = rotationSpeed.Evaluate(time);
            // The curve value is the angle added around z this frame, scaled by
            // rotationSpeedMultiplier.
            firstLight.transform.Rotate(new Vector3(0f, 0f, rot * rotationSpeedMultiplier));
            AdjustPitch(x, y);

            float whiteOverlayAnim = whiteOverlayStartTimeInPercentage;
            if (time > whiteOverlayAnim)
            {
                // Remaps the tail to 0..1; with start .9 and time .95, (0.95-0.9)/(1-0.9) = 0.5
                // before the opacity curve is applied.
                float whiteOverlayTime = (time - whiteOverlayAnim) / (1 - whiteOverlayAnim);
                whiteOverlayTime = whiteOverlayOpacityCurve.Evaluate(whiteOverlayTime);
                overlay.color = Color.Lerp(currentOverlayColor, finalOverlayColor, whiteOverlayTime);
            }
            yield return null;
            // Advanced after the yield, so the first frame samples every curve at exactly 0.
            time += (Time.deltaTime / firstLightAnimTotalTime);
        }
        // The last sampled time was below 1, so the final colour and scale are set explicitly.
        overlay.color = Color.white;
        firstLight.transform.localScale = new Vector2(maxScale, maxScale);
        GetComponent<SpriteRenderer>().enabled = false;
        newBorn.RefreshState();
        // newBorn is refreshed and the player healed while the screen is fully white.
        Globals.Player.life.Cure(2);

        yield return new WaitForSeconds(whiteScreenDuration); //hold white screen

        var transparent = new Color(0, 0, 0, 0);
        time = 0;
        while (time < 1f)
        {
            // Same 0-to-1 timing over whiteFadeDuration; overlay alpha and volume fall together,
            // volume starting from 1 whatever it was before.
            overlay.color = Color.Lerp(Color.white, transparent, time);
            if (audioSource != null)
                audioSource.volume = Mathf.Lerp(1f, 0f, time);
            yield return null;
            time += (Time.deltaTime / whiteFadeDuration);
        }
        if (audioSource != null)
            audioSource.loop = false;

        yield return new WaitForSeconds(whiteFadeDuration / 2); //wait some more after white is gone

        Globals.Player.SetCutsceneMode(false);

        // Skipped when no name is set; the null-conditional call also skips it when no manager
        // instance exists.
        if (!achievementName.IsEmpty())
            SteamAchievementManager.Instance()?.AwardAchievement(achievementName);
    }

    void AdjustPitch(float x, float y)
    {
        if (audioSource == null)
        {
            return;
        }

        // Pitch follows the larger axis; with scale 5 of max 10, minPitch 0 and maxPitch 2, pitch
        // is 1.
        var largestScale = Mathf.Max(x, y);
        var scaleRatio = largestScale / firstLightMaxScale;
        audioSource.pitch = Mathf.Lerp(minPitch, maxPitch, scaleRatio);
    }

    public List<VariableReference> GetVariableReferences()
    {
        var variables = new List<VariableReference>();
        VariablesVisualizer.AddPlainVariableToList(variables, "Minibanged", this);
        VariablesVisualizer.AddPlainVariableToList(variables, "NPCd7PreMinibanged", this);
        VariablesVisualizer.AddPlainVariableToList(variables, "NPCd8PreMinibanged", this);
        return variables;
    }
}
