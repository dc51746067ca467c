using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//Semantic shortcuts
using Slider = UnityEngine.UI.Slider;
using Toggle = UnityEngine.UI.Toggle;

//Flags as private but accessible
//For convenience they are kept here until we confirm the script will not be touched anymore
#pragma warning disable 0414

[RequireComponent(typeof(EventTrigger))]
[RequireComponent(typeof(Image))]

//Derive from selectable so it can be used for navigating options in the menu
public class VolumeChanger : Selectable
{

    /// <summary>
    /// Which persisted setting this slider reads at start and writes on change. SFX also drives the
    /// voice volume.
    /// </summary>
    public enum TYPE
    {
        SFX,
        BGM,
    }

    [Header("Volume Changer Fields")]
    public OptionsMenuController optionsController;
    //volume selectable from which this changer is rooted. used to come back to
    //parent menu navigation
    public VolumeSelectableTitle volumeSelectableTitle;

    public TYPE type = TYPE.BGM;

    /// <summary>
    /// The selected tick is mapped linearly onto minValue..maxValue. With 6 ticks and 0..2, tick 3
    /// gives 0 + 3/5 * 2 = 1.2.
    /// </summary>
    public float minValue = 0f;
    public float maxValue = 2f;
    public bool reversed = false;

    public int numberOfTicks = 6;
    /// <summary>
    /// Fraction of the image fill per tick. It is recomputed in Start as 1/numberOfTicks, so an
    /// inspector value is overwritten.
    /// </summary>
    public float tickFillRate;

    public int selectedTick;

    //Indicates whether the pointer is currently inside the max and min values
    //Taking into account the reverse mode
    private bool pointerInObject = false;

    private Image image;

    private IEnumerator sfxCoroutine;
    public float sfxDelay = 3f;
    /// <summary>
    /// Starts at -1 so the first tick chosen after load always counts as a change and plays the
    /// preview sound.
    /// </summary>
    private int previousSelectedTick = -1;

    public AudioClip sfxClip;
    public AudioSource audioSource;

    private Camera cam;

    private void Start()
    {
        // Selectable also runs in edit mode, so the setup below is limited to play mode.
        if (!Application.isPlaying)
        {
            return;
        }

        cam = Camera.main;

        if(optionsController == null)
        {
            optionsController = GameObject.FindObjectOfType<OptionsMenuController>();
        }

        EventTrigger trigger = GetComponent<EventTrigger>();
        if (trigger != null) {
            // Entries from the inspector are dropped so each event has only the handlers added
            // below.
            trigger.triggers.Clear();

        }

        // CLICK
        // Easy support for finger and mouse click
        Utils.AddTrigger(gameObject, EventTriggerType.PointerClick, delegate (BaseEventData eventData) { OnClick(); });
        Utils.AddTrigger(gameObject, EventTriggerType.Drag, delegate (BaseEventData eventData) { OnClick(); });

        // Horizontal Navigation Flow
        // Left or right move means volume change
        Utils.AddTrigger(gameObject, EventTriggerType.Move, delegate (BaseEventData e) { OnMoveFromThis(e); });

        // Submit or cancel means breaking out of this slider and going back to title.
        Utils.AddTrigger(gameObject, EventTriggerType.Submit, delegate (BaseEventData e) {
            OnDeselected();
            EventSystem.current.SetSelectedGameObject(volumeSelectableTitle.gameObject);
        });
        Utils.AddTrigger(gameObject, EventTriggerType.Cancel, delegate (BaseEventData e) { 
            OnDeselected();
            EventSystem.current.SetSelectedGameObject(volumeSelectableTitle.gameObject);
        });

        image = GetComponent<Image>();

        // For 6 ticks this gives 1/6, so tick 2 fills 3/6 of the image.
        tickFillRate = 1f / numberOfTicks;

        switch (type)
        {
            case TYPE.SFX:
                // Loading from saved values passes false so opening the menu plays no preview
                // sound. The saved volume is turned into its fraction of minValue..maxValue.
                setVolume((PersistentManager.instance.sfxVolume - minValue) / (maxValue - minValue), false);
                break;
            case TYPE.BGM:
                setVolume((PersistentManager.instance.bgmVolume - minValue) / (maxValue - minValue), false);
                break;
        }

    }

    //SFX coroutine to be played until selection is lost (navigation is blocked)
    private IEnumerator SFXCoroutine()
    {
        // do/while plays the clip at least once before checking selection, then repeats every
        // sfxDelay seconds while this object stays selected.
        do
        {
            AudioManager.PlaySFX(sfxClip, audioSource, AudioManager.VOLUME_OPTION.OVERRIDE_BY_SETTINGS);
            yield return new WaitForSeconds(sfxDelay);
        }
        //Locks navigation using system's selection instance of gameobject
        while (EventSystem.current.currentSelectedGameObject == this.gameObject);
    }

    public void OnSelected()
    {
        // Plays selction sound
        if (type == TYPE.SFX)
        {
            sfxCoroutine = SFXCoroutine();
            StartCoroutine(sfxCoroutine);
        }
    }

    public void OnDeselected()
    {
        if(type == TYPE.SFX)
        {
            // Assumes OnSelected or setVolSettings has already started a coroutine; sfxCoroutine
            // is otherwise null.
            StopCoroutine(sfxCoroutine);
        }
    }

    public void OnMoveFromThis(BaseEventData baseEventData)
    {
        AxisEventData eventData = (AxisEventData)baseEventData;
        int volumeChange = 0;
        if (eventData.moveDir == MoveDirection.Left)
        {
            volumeChange = -1;
        }
        else if (eventData.moveDir == MoveDirection.Right)
        {
            volumeChange = 1;
        }
        if (volumeChange != 0)
        {
            // In reversed mode "left" raises the volume, matching the flipped pointer percentage
            // in OnClick.
            if (reversed)
            {
                volumeChange *= -1;
            }
            Increment(volumeChange);
        }
    }

    public void Increment(int dir)
    {
        // Clamped so repeated presses at either end keep the tick in 0..numberOfTicks - 1.
        setVolSettings(Mathf.Clamp(selectedTick + dir, 0, numberOfTicks - 1));
    }

    public void OnClick()
    {
        //Project the slider to a rect
        RectTransform rt = this.GetComponent<RectTransform>();
        Vector2 mousePos = Input.mousePosition;

        //Center area of a slider
        Bounds worldBounds = rt.GetRectTransformBounds();
        Vector2 minScreenPos = cam.WorldToScreenPoint(worldBounds.min);
        Vector2 maxScreenPos = cam.WorldToScreenPoint(worldBounds.max);
        // Screen-space rect of the slider, used to turn the pointer x into a 0..1 fraction.
        Rect screenRect = new Rect(minScreenPos.x, minScreenPos.y,
                    maxScreenPos.x - minScreenPos.x, maxScreenPos.y - minScreenPos.y);
        Debug.Log("screen rect " + screenRect);

        //Seleceted percentage is in relation to 0 and 1 
        float percentage = (mousePos.x - screenRect.x) / screenRect.width;

        // A reversed slider fills from the right, so the fraction is mirrored: 0.25 becomes 0.75.
        if (reversed)
        {
            percentage = 1 - percentage;
        }

        Debug.Log("MouseX" + mousePos.x + " screenRect.x " + screenRect.x +
        " screenRect.w " + screenRect.width + " percentage " + percentage);

        // Limit it as it can be close to 1 but exceed bounds
        if (percentage > 1)
            percentage = 1;

        // A negative fraction, from a pointer left of the rect, matches no tick in setVolume and
        // changes nothing.
        setVolume(percentage);
    }

    //Sets the fill amount according to the volume provided
    //We assume volume is a float value in range 0 to 1
    private void setVolume(float p, bool playSFX = true)
    {
        int l = numberOfTicks;
        float w = 1.0f / l;

        Debug.Log("Set volume image. Vol=" + p + " L=" + l + " W=" + w);

        for (int i = 0; i < l; i++)
        {

            //Look for the tick for the current volume; the last one also takes 1
            if (p >= i * w && (p < (i + 1) * w || i == l - 1))
            {
                setVolSettings(i, playSFX);
                break;
            }
        }
    }

    private void setVolSettings(int i, bool playSFX = true)
    {

        // Fill is one tick ahead of the index, so tick 0 still shows 1/numberOfTicks filled.
        image.fillAmount = tickFillRate * (i + 1);
        selectedTick = i;

        // Divides by numberOfTicks - 1 so the last tick reaches maxValue exactly. A single tick
        // divides by zero.
        float translatedVol = minValue + ((float)i / (numberOfTicks - 1)) * (maxValue - minValue);
        Debug.Log("Volume value " + translatedVol);

        switch (type)
        {
            case TYPE.SFX:
                PersistentManager.instance.sfxVolume = translatedVol;
                // Voices share volume with sound effects
                PersistentManager.instance.voiceVolume = translatedVol;
                // The preview sound restarts only when the tick actually changes, so dragging
                // within one tick does not retrigger it.
                if (playSFX && previousSelectedTick != selectedTick)
                {
                    //Ensure a single coroutine is running at any time.
                    //Assumes it's stoppable
                    if (sfxCoroutine != null)
                    {
                        StopCoroutine(sfxCoroutine);
                    }
                    sfxCoroutine = SFXCoroutine();
                    StartCoroutine(sfxCoroutine);
                    previousSelectedTick = selectedTick;
                }
                break;
            case TYPE.BGM:
                PersistentManager.instance.bgmVolume = translatedVol;
                AudioManager.UpdateMainBGMVolume();
                break;
        }

        // Apply changes to audio settings updater in editor mode
        AudioManager.ApplyAudioSettigsToAudioSettingsUpdater();

    }
}
