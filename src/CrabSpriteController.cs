/*
 * Picks and draws one of eight facing frames for a crab built from layered sprites (body, feather,
 * gem and an optional expression), and moves a bullet spawn point to match. Update works out the
 * frame index from the angle to lookAt, or from fixedDirection when there is no target or the
 * Repeater is inactive. It redraws only when that index changes or a recoil or miss coroutine has
 * asked for a refresh. SetRecoil and SetMiss set timed flags that pick the recoil sheets and the
 * expression overlay, and recoil takes priority over miss.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CrabSpriteController : MonoBehaviour
{
    public Transform lookAt;

    public Direction fixedDirection = Direction.Down;

    [Header("Spritesheet Mapping")]
    public int upIndex = 0;
    public int upRightIndex = 1;
    public int rightIndex = 2;
    public int downRightIndex = 3;
    public int downIndex = 4;
    public int downLeftIndex = 5;
    public int leftIndex = 6;
    public int upLeftIndex = 7;

    public Expression recoilExpression = global::Expression.Angry;
    public Expression missExpression = global::Expression.Sad;

    [Header("Renderers")]
    public SpriteRenderer baseRenderer;
    public SpriteRenderer featherRenderer;
    public SpriteRenderer gemRenderer;
    public SpriteRenderer expressionRenderer;

    [Header("Spritesheets")]
    public Sprite[] baseSheet;
    public Sprite[] recoilSheet;
    public Sprite[] featherSheet;
    public Sprite[] gemBaseSheet;
    public Sprite[] gemRecoilSheet;

    public Sprite[] angrySheet;
    public Sprite[] angriestSheet;
    public Sprite[] sadSheet;

    [Header("Renderers")]
    public Transform bulletSpawn;
    public Vector3 upBulletSpawn;
    public Vector3 upRightBulletSpawn;
    public Vector3 rightBulletSpawn;
    public Vector3 downRightBulletSpawn;
    public Vector3 downBulletSpawn;
    public Vector3 downLeftBulletSpawn;
    public Vector3 leftBulletSpawn;
    public Vector3 upLeftBulletSpawn;

    [Header("Customizations")]
    public Color color;


    // No index yet, so the first Update draws the facing and places the bullet spawn.
    private int lastCurrentIndex = -1;

    private bool isRecoiling = false;
    private bool hasMissed = false;
    private bool askForRefresh = false;
    private Repeater mRepeater = null;
    private AudioSource mAudioSource = null;

    bool wasRepeaterActive = true;

    int CurrentIndex()
    {
        // Without a target or an active Repeater, the facing comes from fixedDirection, so the
        // crab holds a set pose.
        if (lookAt == null || !IsRepeaterActive())
            return DirectionMethods.MapTo(fixedDirection, upIndex, downIndex, rightIndex, leftIndex, downIndex);

        float degrees = Utils.DegreesBetween(lookAt.position, transform.position);
        // The circle is split into eight 45 degree sectors centred on multiples of 45. For
        // example, 100 degrees lies in [67.5, 112.5) and gives upIndex. Any value in none of the
        // seven bands, such as 10 or 350, falls through to rightIndex.
        float step = 22.5f;
        if (degrees >= 1 * step && degrees < 3 * step) return upRightIndex;
        if (degrees >= 3 * step && degrees < 5 * step) return upIndex;
        if (degrees >= 5 * step && degrees < 7 * step) return upLeftIndex;
        if (degrees >= 7 * step && degrees < 9 * step) return leftIndex;
        if (degrees >= 9 * step && degrees < 11 * step) return downLeftIndex;
        if (degrees >= 11 * step && degrees < 13 * step) return downIndex;
        if (degrees >= 13 * step && degrees < 15 * step) return downRightIndex;
        return rightIndex;
    }

    void UpdateBulletSpawn(int i)
    {
        // The checks run in order, so if two mapping fields share a value, the later match wins.
        // An index that matches none leaves the spawn at the local origin.
        Vector3 spawn = Vector3.zero;
        if (i == upIndex) spawn = upBulletSpawn;
        if (i == upRightIndex) spawn = upRightBulletSpawn;
        if (i == upLeftIndex) spawn = upLeftBulletSpawn;
        if (i == rightIndex) spawn = rightBulletSpawn;
        if (i == leftIndex) spawn = leftBulletSpawn;
        if (i == downIndex) spawn = downBulletSpawn;
        if (i == downRightIndex) spawn = downRightBulletSpawn;
        if (i == downLeftIndex) spawn = downLeftBulletSpawn;
        bulletSpawn.localPosition = spawn;
    }


    // Start is called before the first frame update
    void Start()
    {
        mRepeater = GetComponent<Repeater>();
        mAudioSource = GetComponent<AudioSource>();
        UpdateSheet(downIndex, false, null);
    }

    void UpdateSheet(int i, bool recoil, Sprite[] expression)
    {
        // Recoil swaps the body and gem to their recoil sheets. The tint colour is applied to the
        // feather and gem only.
        baseRenderer.sprite = recoil ? recoilSheet[i] : baseSheet[i];
        featherRenderer.sprite = featherSheet[i];
        featherRenderer.color = color;
        gemRenderer.sprite = recoil ? gemRecoilSheet[i] : gemBaseSheet[i];
        gemRenderer.color = color;
        if (expression == null)
        {
            expressionRenderer.enabled = false;
            return;
        }
        expressionRenderer.sprite = expression[i];
        expressionRenderer.enabled = true;
    }

    // Update is called once per frame
    void Update()
    {
        // After the Repeater goes inactive, one more refresh runs on the frame it turns off,
        // because wasRepeaterActive is still true then; this switches the crab to the fixed
        // facing. After that, updates stop, and any refresh requested in the meantime waits until
        // the Repeater is active again.
        if (!wasRepeaterActive && !IsRepeaterActive()) return;
        wasRepeaterActive = IsRepeaterActive();

        int currentIndex = CurrentIndex();
        if (currentIndex != lastCurrentIndex || askForRefresh)
        {
            askForRefresh = false;
            lastCurrentIndex = currentIndex;
            Sprite[] expression = null;
            // Recoil wins over miss when both are set. With neither set, the expression layer is
            // hidden.
            if (isRecoiling)
            {
                expression = SheetFor(recoilExpression);
            }
            else if (hasMissed)
            {
                expression = SheetFor(missExpression);
            }
            UpdateSheet(currentIndex, isRecoiling, expression);
            UpdateBulletSpawn(currentIndex);
        }
    }

    void OnDrawGizmos()
    {
        // Redraws in the editor with no recoil and no expression. lastCurrentIndex is not updated
        // here.
        int currentIndex = CurrentIndex();
        if (currentIndex != lastCurrentIndex)
        {
            UpdateSheet(currentIndex, false, null);
        }
    }

    Sprite[] SheetFor(Expression expression)
    {
        switch (expression)
        {
            case Expression.Angry:
                return angrySheet;
            case Expression.Angriest:
                return angriestSheet;
            case Expression.Sad:
                return sadSheet;
            default:
                return null;
        }
    }

    /// <summary>
    /// Each call starts its own timer. An earlier call that finishes clears the flag even while a
    /// later call is still waiting.
    /// </summary>
    public void SetRecoil() { StartCoroutine(SetRecoilFor(0.1f)); }
    public void SetMiss() { StartCoroutine(SetMissFor(1f)); }

    IEnumerator SetMissFor(float aTime)
    {
        hasMissed = true;
        askForRefresh = true;
        yield return Wait(aTime);
        hasMissed = false;
        askForRefresh = true;
    }

    IEnumerator SetRecoilFor(float aTime)
    {
        isRecoiling = true;
        askForRefresh = true;
        yield return Wait(aTime);
        isRecoiling = false;
        askForRefresh = true;
    }

    IEnumerator Wait(float aTime)
    {
        // Counts scaled frame time, so the wait ends on the first frame at or past aTime and
        // stretches with the time scale.
        for (float t = 0; t < aTime; t += Time.deltaTime)
        {
            yield return null;
        }
    }

    bool IsRepeaterActive()
    {
        // A missing Repeater counts as inactive.
        return mRepeater != null && mRepeater.isActiveAndEnabled;
    }
}
