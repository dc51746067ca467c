/*
 * Cycles a list of sprites on a SpriteRenderer, a UI Image and an optional SpriteMask. Each frame
 * lasts an interval that is either fixed, random within a range, or set per sprite. Update adds up
 * elapsed time and, once the interval passes, advances the index with wraparound, redraws,
 * notifies the listener and picks the next interval. An optional random delay of up to one second
 * can hold back the first frame. The enabled flag and the current index are saved and restored
 * through ISaveable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;

public interface EasySpriteAnimationListener
{
    void OnFramePlayed(int index);
}

public class EasySpriteAnimation : MonoBehaviour, ISaveable
{
    public List<Sprite> sprites;

    // Behaviour
    public float frequency = 0.1f;
    public bool loop = true;
    public bool playOnStart = true;

    // Random
    [Header("Randomization")]
    public bool randomizeFrequency=false;
    public bool randomizeStartPoint = false;
    public float minFrequency = 0.1f;
    public float maxFrequency = 0.5f;

    // Custom Frequency Per Frame
    [Header("Frequency Per Sprite")]
    public bool frequencyPerSprite = false;
    public List<float> waits = new List<float>();

    internal int frameCount { get => sprites.Count; }

    // Interactions
    [Header("Other GameObjects Interactions")]
    public SpriteMask applyAlsoOnSpriteMask;


    // Private attributes
    private SpriteRenderer spriteRenderer;
    private Image imageRenderer;
    private float internalTime;
    private float randomizeStartPointValue;
    private int currentIndex;
    private EasySpriteAnimationListener listener;
    private float nextInterval;

    // Start is called before the first frame update
    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        imageRenderer = GetComponent<Image>();

        if (!playOnStart)
        {
            // Starting on the last frame makes the first advance wrap to index 0. With loop off,
            // Update stops at the last frame, so the animation stays there until ResetCurrentIndex
            // or Reset.
            currentIndex = sprites.Count - 1;
        }

        // In seconds, this is the delay that Update counts down before animating when
        // randomizeStartPoint is set.
        randomizeStartPointValue=Random.Range(0, 1f);

        EvaluateNextInterval();
    }

    private void EvaluateNextInterval()
    {
        if (randomizeFrequency)
        {
            nextInterval = Random.Range(minFrequency, maxFrequency);
        }
        else
        {
            if (frequencyPerSprite)
            {
                // The interval is chosen after the index advances, so waits[i] is how long sprite
                // i stays on screen. Frames past the end of waits fall back to frequency.
                nextInterval = currentIndex < waits.Count ? waits[currentIndex] : frequency;
            }
            else
            {
                nextInterval = frequency;
            }
        }
    }

    public void ResetCurrentIndex()
    {
        currentIndex = 0;
        internalTime = 0;
        UpdateSprite();
    }

    // Update is called once per frame
    void Update()
    {
        if (sprites.Count == 0)
        {
            return;
        }

        // Once this countdown reaches zero or below, the check never passes again.
        if (randomizeStartPoint && randomizeStartPointValue > 0)
        {
            randomizeStartPointValue-=Time.deltaTime;
            return;
        }

        internalTime += Time.deltaTime;
        if (internalTime >= nextInterval)
        {
            // A non-looping animation holds on its last sprite. internalTime keeps growing, but
            // nothing changes.
            if (currentIndex == sprites.Count-1 && !loop)
            {
                return;
            }

            // With 3 sprites, index 2 wraps to 0.
            currentIndex = (currentIndex + 1) % sprites.Count;
            UpdateSprite();
            listener?.OnFramePlayed(currentIndex);
            internalTime = 0;
            EvaluateNextInterval();
        }
    }

    /// <summary>
    /// Does a lookup when called before Start has stored the renderer.
    /// </summary>
    internal SpriteRenderer GetRenderer() => spriteRenderer ?? GetComponent<SpriteRenderer>();

    private void UpdateSprite()
    {
        if(spriteRenderer)
            spriteRenderer.sprite = sprites[currentIndex];
        if(imageRenderer)
            imageRenderer.sprite = sprites[currentIndex];

        if (applyAlsoOnSpriteMask)
        {
            applyAlsoOnSpriteMask.sprite=sprites[currentIndex];
        }
    }

    /// <summary>
    /// Unlike ResetCurrentIndex, this does not redraw the sprite or choose a new interval.
    /// </summary>
    internal void Reset()
    {
        internalTime = 0;
        currentIndex = 0;
    }

    internal void SetListener(EasySpriteAnimationListener listener)
    {
        this.listener = listener;
    }

    internal void RemoveListener()
    {
        this.listener = null;
    }

    #region save/load system

    public void LoadFromObject(object obj, string saveFileVersion)
    {
        SaveableSystem.EasySpriteAnimationSaveStruct data = SaveLoadComponents.CastLoadedObjectTo<SaveableSystem.EasySpriteAnimationSaveStruct>(obj);
        this.enabled = data.componentEnabled;

        // The restored index shows only after the next frame advance, because UpdateSprite is not
        // called here.
        currentIndex = data.currentIndex;
    }

    public object GetSaveStructObject()
    {
        return new SaveableSystem.EasySpriteAnimationSaveStruct()
        {
            componentEnabled = this.enabled,
            currentIndex = currentIndex
        };
    }

    public System.Type GetSaveStructType()
    {
        return typeof(SaveableSystem.EasySpriteAnimationSaveStruct);
    }

    public MonoBehaviour GetComponentReference()
    {
        return this;
    }

    #endregion
}
