/*
 * Loops the sea object through four timed states: advanced pause, retreating, retreated pause and
 * advancing. Update counts seaTimer up and moves to the next state once it passes that state's
 * duration. In the two moving states it lerps the sea between originalPosition and
 * retreatedPosition. Each time a retreat starts, the wet-sand overlay is reset to full color and
 * dryTimer counts down sandDryingTime, fading its alpha to zero. With the defaults one cycle lasts
 * 1 + 5 + 2 + 4 = 12 seconds.
 */
using UnityEngine;

public class Beach_MovingSea : MonoBehaviour
{
    /*  
     * Schematic for timers, from for each state, from when they are entered (0)  to when exited (end)
     *  
     *  advancedPauseTime   sandDryingTime (from advancing to sandur dry)
     *  (0)-------------  ------------------ 
     *  (end)------------------------- (end + time)
     *  
     *  ... retreatingTime -- retreatedPauseTime -- advancingTime --
     *  ... -- (0) --------------------------(end)--(0) ------------------------(end)
     */

    /// <summary>
    /// Time used to make distance 0 to retreatingDistance in retreatingTime seconds
    /// </summary>
    public float retreatingTime = 5f;
    public float retreatedPauseTime = 2f;

    /// <summary>
    /// Time used to make distance retreatingDistance to 0 in advancingTime seconds
    /// </summary>
    public float advancingTime = 4f;
    public float advancedPauseTime = 1f;
    public float sandDryingTime = 8f;

    public GameObject movingSea;
    public float retreatingDistance = 2f;

    public SpriteRenderer wetSandRenderer;

    private float seaTimer = 0;
    private float dryTimer = 0;
    STATE state = STATE.ADVANCED_PAUSE;

    Vector3 originalPosition;
    Vector3 retreatedPosition;
    Vector3 advancingDirection = Vector3.down;

    Color originalColor;
    Color targetColor;

    private void Awake()
    {
        originalPosition = movingSea.transform.position;
        originalColor = wetSandRenderer.color;
        // advancingDirection is down, so with retreatingDistance 2 the retreated position sits 2
        // units above the original.
        retreatedPosition = originalPosition - advancingDirection * retreatingDistance;
        // targetColor is the sand's own color with alpha zero, which is the fully dried look.
        targetColor = originalColor;
        targetColor.a = 0;
    }

    // Update is called once per frame
    void Update()
    {
        if(dryTimer > 0)
        {
            dryTimer -= Time.deltaTime;
            // dryTimer / sandDryingTime falls from 1 to 0. With sandDryingTime 8 and 4 seconds
            // left, the sand is halfway to transparent.
            wetSandRenderer.color = Color.Lerp(targetColor, originalColor, dryTimer / sandDryingTime);
            if (dryTimer <= 0)
            {
                dryTimer = 0;
                // Snaps to the end color because the last frame's step can take dryTimer below
                // zero.
                wetSandRenderer.color = targetColor;
            }
        }

        seaTimer += Time.deltaTime;
        switch (state)
        {
            case STATE.ADVANCED_PAUSE:
                if (seaTimer >= advancedPauseTime)
                {
                    seaTimer = 0;
                    state = STATE.RETREATING;
                    // With sandDryingTime 0 the fade branch never runs, so the sand stays at
                    // originalColor.
                    dryTimer = sandDryingTime;
                    wetSandRenderer.color = originalColor;
                }
                break;
            case STATE.RETREATING:
                if (seaTimer >= retreatingTime)
                {
                    seaTimer = 0;
                    state = STATE.RETREATED_PAUSE;
                    movingSea.transform.position = retreatedPosition;
                }
                else
                {
                    // With retreatingTime 5, at seaTimer 2.5 the sea is halfway, which is 1 unit
                    // up at the default distance.
                    movingSea.transform.position = Vector3.Lerp(originalPosition, retreatedPosition, seaTimer / retreatingTime);
                }
                break;
            case STATE.RETREATED_PAUSE:
                if (seaTimer >= retreatedPauseTime)
                {
                    seaTimer = 0;
                    state = STATE.ADVANCING;
                }
                break;
            case STATE.ADVANCING:
                if (seaTimer >= advancingTime)
                {
                    seaTimer = 0;
                    state = STATE.ADVANCED_PAUSE;
                    movingSea.transform.position = originalPosition;
                }
                else
                {
                    movingSea.transform.position = Vector3.Lerp(retreatedPosition, originalPosition, seaTimer / advancingTime);
                }
                break;

            default:
                break;
        }
    }

    public enum STATE
    {
        RETREATED_PAUSE,
        ADVANCING,
        ADVANCED_PAUSE,
        RETREATING,
    }
}
