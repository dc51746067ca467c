/*
 * Draws a bar whose fill width follows value between minValue and maxValue, colours it by an
 * enabled flag, and can fade the colour back to enabledColor over half a second. UpdateValues sets
 * size and colour, LerpToEnabledColor starts the fade that Update advances, and while the fade
 * runs UpdateValues leaves the colour alone.
 */
using Unity.Linq;
using UnityEngine;

public class FillBar : MonoBehaviour
{
    public SpriteRenderer Background;
    public SpriteRenderer FillSprite;
    public SpriteRenderer FrameSprite;
    public Color enabledColor = Color.white;
    public Color disabledColor = Color.red;

    public float maxValue;
    public float minValue;
    public float value;
    public bool showOnlyIfNotFull = true;

    private float maxLerpTime = 0.5f;
    private float nowLerpTime;
    private Color startLerpColor = Color.white;

    internal void SetTotalWidth(float width)
    {
        Background.size = new Vector2(width, Background.size.y);
        if (FrameSprite != null)
        {
            FrameSprite.size = Background.size;
        }
    }

    internal void UpdateValues(float manaCurrent, float manaTotal, bool manaEnabled)
    {
        this.minValue = 0;
        this.maxValue = manaTotal;
        this.value = manaCurrent;
        if (!isLerping())
        {
            FillSprite.color = manaEnabled ? enabledColor : disabledColor;
        }
        // The fill grows from 0.35 wide when empty to the full background width: 30 of 60 on a
        // background 4 wide gives 0.35 + 0.5 × 3.65 = 2.175, and Mathf.Lerp clamps values outside
        // the range.
        float x = (this.value - this.minValue) / (this.maxValue - this.minValue);
        float size_x = Mathf.Lerp(0.35f, Background.size.x, x);
        FillSprite.size = new Vector2(size_x, FillSprite.size.y);
        // With showOnlyIfNotFull set, the bar hides itself when full.
        if (showOnlyIfNotFull) gameObject.SetActive(manaCurrent < manaTotal);
    }

    internal void LerpToEnabledColor()
    {
        nowLerpTime = maxLerpTime;
        startLerpColor = FillSprite.color;
    }

    private void Update()
    {
        if (isLerping())
        {
            nowLerpTime -= Time.deltaTime;
            // x climbs from 0 to 1 over maxLerpTime; if the last frame overshoots past 1,
            // Color.Lerp clamps it.
            float x = 1f - nowLerpTime / maxLerpTime;
            FillSprite.color = Color.Lerp(startLerpColor, enabledColor, x);
        }
    }

    private bool isLerping()
    {
        return nowLerpTime > 0f;
    }
}
