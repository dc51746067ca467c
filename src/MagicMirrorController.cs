/*
 * Shows a mirror overlay with a talking face. On a call it picks a dialogue for the current area,
 * fades in the background and face, and starts the dialogue through the text box. Each shown
 * letter bobs the mustache, and the overlay fades out when the dialogue ends. Per-asset progress,
 * meaning the scrambled generic order and each area's group and line index, is stored in
 * Globals.MagicMirrorsStates, keyed by the name of areaDialogues.dialogueFile_ita. It is loaded in
 * Start and written both when a dialogue opens and on destroy. Awake reports the scene's dialogue
 * total to DialogueRelicsCollector and builds the expression lookup.
 */
using System.Collections;
using System.Collections.Generic;
using static Anims;
using Newtonsoft.Json;
using SaveableSystem;
using UnityEngine;
using UnityEngine.UI;

public class MagicMirrorController : MonoBehaviour
{
    [Header("Graphical Elements")]
    public CanvasGroup elementsGroup;

    public Image dadAndMustacheImage;
    public Image justDadImage;
    public Image mustacheImage;

    [Header("Textbox Lip animation")]
    public TextBoxController textBox;

    public bool mustacheMoveMultiplyPerTBSpeed;

    [Header("Dialogues")]
    public AreaDialoguesCollection areaDialogues;

    [Header("Expressions")]
    public List<DadExpressionSpritesData> expressionSpritesData;

    [Header("Animations")]
    public float bgAppearTime = 1;

    public float dadDelayAppearTime = .4f;
    public float dadAppearTime = .4f;
    public float dialogueDelay = .4f;
    public AnimationCurve mustacheMoveCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public float mustacheMoveAmplitude = 1f;
    public float mustacheMoveDuration = .1f;
    /// <summary>
    /// After a space, this many following non-space letters skip the mustache bob.
    /// </summary>
    public int SpaceSkipCount = 1;

    private RectTransform mustacheTransform;
    Dictionary<string, DadExpressionSpritesData> expressionDictionary = new Dictionary<string, DadExpressionSpritesData>();

    /// <summary>
    /// Counts down once per letter that arrives while no bob is running; OnLetterShowed sets it on
    /// a space.
    /// </summary>
    private int shouldSkipMoveLipCount = 0;

    /// <summary>
    /// While a bob runs, further letters neither start another bob nor use up the skip count.
    /// </summary>
    private bool isLipMoving;
    /// <summary>
    /// Set in DoAppear and cleared only at the end of DoCloseMirror, so a new call is refused until
    /// the fade-out finishes.
    /// </summary>
    private bool isMirrorActive;
    private Colorable backgroundColor;
    private Colorable dadAndMustacheCombinedColor;
    private Colorable justDadColor;
    private Colorable justMustacheColor;

    private AudioSource audioSource;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        mustacheTransform = mustacheImage.GetComponent<RectTransform>();

        backgroundColor = new Colorable(elementsGroup);
        dadAndMustacheCombinedColor = new Colorable(dadAndMustacheImage);
        justDadColor = new Colorable(justDadImage);
        justMustacheColor = new Colorable(mustacheImage);

        areaDialogues.Init();

        // The total is the generic plus area-specific dialogue counts from
        // GetTotalPerCurrentScene.
        DialogueRelicsCollector.instance.SaveTotal(Utils.CurrentSceneName(), GetTotalPerCurrentScene());

        foreach (DadExpressionSpritesData data in expressionSpritesData)
        {
            // Dictionary.Add throws if two entries share an expressionStringId.
            expressionDictionary.Add(data.expressionStringId, data);
        }
    }


    void Start()
    {
        // Loads in Start so that areaDialogues.Init in Awake has run first.
        LoadFromGlobals();
    }

    void OnDestroy()
    {
        // Skips the save when the object is destroyed outside play mode.
        if (Application.isPlaying)
        {
            SaveToGlobals();
        }
    }

    /// <summary>
    /// Called from the Dad Obj, to verify if another mirror is already open and save both time and assets allocation
    /// </summary>
    public void OnCallButtonPressed()
    {
        // Opens only if no mirror is showing, no other dialogue trigger is active on the global
        // text box, and the player allows it.
        if (!isMirrorActive && Globals.TextBoxController.actualDialogueTrigger == null && Globals.Player.CanOpenMagicMirrorOrPauseMenu())
        {
            OpenMirrorDialogue();
        }
    }

    public void ForceOpenMirrorDialogue()
    {
        OpenMirrorDialogue();
    }

    private void OpenMirrorDialogue()
    {
        // Returns whether a dialogue was set for this area; if none was, nothing is saved, played
        // or shown.
        bool hasStarted = areaDialogues.SetDialogueToArea();
        if (hasStarted)
        {
            // Written now as well as on destroy, so a save made in this scene holds the mirror's place.
            SaveToGlobals();
            PlayJingle();
            StartCoroutine(DoActivate());
        }
    }

    private void PlayJingle()
    {
        // Fetched again if the cached reference is null.
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }

        audioSource.Play();
    }

    public int GetTotalPerCurrentScene()
    {
        return areaDialogues.genericDialogues.Count + areaDialogues.areaSpecificDialogues.Count;
    }

    /// <summary>
    /// Runs both the fade-in (0 to 1) and the fade-out (1 to 0). With a mugshot, the combined face
    /// fades after dadDelayAppearTime, then is swapped for the separate dad and mustache images so
    /// the mustache can move alone. The wait is the longer of the two fades: with 1, .4 and .4 it
    /// is max(1, .8) = 1 s.
    /// </summary>
    IEnumerator DoAppear(float startAlpha, float endAlpha, bool hasMugshot)
    {
        isMirrorActive = true;

        if (!hasMugshot)
        {
            // Without a mugshot, all three face images stay hidden and only the background fades.
            dadAndMustacheCombinedColor.alpha = 0;
            justDadColor.alpha = 0;
            justMustacheColor.alpha = 0;
            Anims.ChangeAlpha(this, backgroundColor, startAlpha, endAlpha, bgAppearTime, 0, false, false);
            yield return new WaitForSeconds(Mathf.Max(bgAppearTime, dadDelayAppearTime + dadAppearTime));
        }
        else
        {
            dadAndMustacheCombinedColor.alpha = startAlpha;
            justDadColor.alpha = 0;
            justMustacheColor.alpha = 0;
            Anims.ChangeAlpha(this, backgroundColor, startAlpha, endAlpha, bgAppearTime, 0, false, false);
            Anims.ChangeAlpha(this, dadAndMustacheCombinedColor, startAlpha, endAlpha, dadAppearTime, dadDelayAppearTime, false, false);
            yield return new WaitForSeconds(Mathf.Max(bgAppearTime, dadDelayAppearTime + dadAppearTime));

            // On fade-out endAlpha is 0, so all three face images end hidden.
            dadAndMustacheCombinedColor.alpha = 0;
            justDadColor.alpha = endAlpha;
            justMustacheColor.alpha = endAlpha;
        }
    }

    IEnumerator DoActivate()
    {
        Globals.Player.SetMagicMirrorMode(true);

        // The delegates are registered before the dialogue is triggered, so the first mugshot and
        // letter callbacks reach this object.
        textBox.SetOnDialogueEndDelegate(OnDialogueEnd);
        textBox.SetOnMugshotChangedDelegate(OnMugshotChange);
        textBox.SetLetterDelegate(OnLetterShowed);
        areaDialogues.trigger.TriggerDialogue();

        string dialogueStringID = areaDialogues.trigger.GetDialogueStringID();
        // The dialogue is marked read as soon as it starts, both per scene and for the single
        // save.
        DialogueRelicsCollector.instance.SetDialogueRead(Utils.CurrentSceneName(), dialogueStringID);
        DialogueRelicsCollector.instance.SetDialogueReadForSingleSave(dialogueStringID);

        // The first line's mugshot picks which fade path DoAppear takes; DoCloseMirror makes the
        // same check.
        yield return DoAppear(0, 1, areaDialogues.trigger.hasFirstLineMugshot());
        yield return new WaitForSeconds(dialogueDelay);
    }

    void MoveLip()
    {
        // Used only when no bob is running, so this is the mustache's rest height.
        float ogY = mustacheTransform.anchoredPosition.y;

        if (!isLipMoving)
        {
            if (shouldSkipMoveLipCount > 0)
            {
                shouldSkipMoveLipCount--;
            } else
            {
                StartCoroutine(DoMoveLip(ogY));
            }
        }
    }

    /// <summary>
    /// Called from Textbox, on letter show. Removes the lip when a SPACE character is shown
    /// </summary>
    private void OnLetterShowed(char c)
    {
        if (c != ' ')
        {
            MoveLip();
        } else
        {
            // A space resets the count to SpaceSkipCount rather than adding to it.
            shouldSkipMoveLipCount = SpaceSkipCount;
        }
    }


    void OnDialogueEnd()
    {
        textBox.UnregisterOnDialogueEndDelegate(OnDialogueEnd);
        textBox.UnregisterOnMugshotChangedDelegate(OnMugshotChange);
        StartCoroutine(DoCloseMirror());
    }

    IEnumerator DoCloseMirror()
    {
        // Closes with the same first-line mugshot check as the opening, so the same images are
        // faded out.
        yield return DoAppear(1, 0, areaDialogues.trigger.hasFirstLineMugshot());
        Globals.Player.SetMagicMirrorMode(false);
        isMirrorActive = false;
    }

    private IEnumerator DoMoveLip(float ogY)
    {
        isLipMoving = true;
        // u goes from 0 to 1 over mustacheMoveDuration, and the offset is curve(u) times
        // amplitude. The default EaseInOut curve ends at 1, so the mustache finishes raised by the
        // full amplitude before the next line puts it back at ogY.
        yield return Lerp(0, 1, mustacheMoveDuration, false, u =>
        {
            SetLipY(ogY + mustacheMoveCurve.Evaluate(u) * mustacheMoveAmplitude);
        });

        SetLipY(ogY);
        isLipMoving = false;
    }

    void SetLipY(float newValue)
    {
        mustacheTransform.anchoredPosition = Utils.SetY(mustacheTransform.anchoredPosition, newValue);
    }

    private void OnMugshotChange(Sprite sprite, string mugshotName)
    {
        // A null or empty name hides all three face images.
        bool hasNoMugshot = string.IsNullOrEmpty(mugshotName);
        dadAndMustacheImage.enabled = !hasNoMugshot;
        justDadImage.enabled = !hasNoMugshot;
        mustacheImage.enabled = !hasNoMugshot;

        //Check for expressions!
        if (!hasNoMugshot && expressionDictionary.ContainsKey(mugshotName))
        {
            DadExpressionSpritesData expressionData = expressionDictionary[mugshotName];
            dadAndMustacheImage.sprite = expressionData.dadAndMustache;
            justDadImage.sprite = expressionData.onlyDad;
            mustacheImage.sprite = expressionData.onlyMustache;
        }
        else if (!hasNoMugshot)
        {
            // An unknown name only logs; the images keep their previous sprites.
            Debug.LogError("Dad Expression '" + mugshotName + "' not found!");
        }


    }

    private void LoadFromGlobals()
    {
        bool found = false;

        // There is no break, so the last matching entry is the one loaded.
        foreach (SaveableSystem.MagicMirrorControllerSaveStruct msrStruct in Globals.MagicMirrorsStates)
        {
            if (msrStruct.assetName == areaDialogues.dialogueFile_ita.name)
            {
                LoadFromObject(msrStruct);
                found = true;
            }
        }


        if (!found)
        {
            // No saved state for this asset, so a fresh scrambled order is built.
            areaDialogues.InitScrambledDialoguesIndices();
        }

        PrintScrambledForDebug();

    }
    private void SaveToGlobals()
    {
        MagicMirrorControllerSaveStruct mmcS = GetSaveStruct();

        // Replaces the existing entry in place and returns, so the Add below runs only for an
        // asset that has no entry yet.
        for (int i = 0; i < Globals.MagicMirrorsStates.Count; i++)
        {
            if (Globals.MagicMirrorsStates[i].assetName == areaDialogues.dialogueFile_ita.name)
            {
                Globals.MagicMirrorsStates[i] = mmcS;
                return;
            }
        }

        Globals.MagicMirrorsStates.Add(mmcS);
        PrintScrambledForDebug();

    }

    private void PrintScrambledForDebug()
    {
        string idcs = "indices [ ";
        foreach (int i in areaDialogues.scrambledGenericDialogueIndices)
        {
            idcs += ($"{i} ");
        }
        idcs += "]";
    }

    public void LoadFromObject(MagicMirrorControllerSaveStruct saveStruct)
    {
        areaDialogues.scrambledGenericDialogueIndices = saveStruct.scrambledGenericIndices;
        areaDialogues.scrambledGenericIndex = saveStruct.scrambledIndex;

        foreach (var loadedState in saveStruct.areaStates)
        {
            // groupIndex must be set first, because the next line indexes dialogueGroups with it.
            areaDialogues.allAreaDaddyDialoguesCollection[loadedState.areaName].groupIndex = loadedState.groupIndex;
            areaDialogues.allAreaDaddyDialoguesCollection[loadedState.areaName].dialogueGroups[loadedState.groupIndex].index = loadedState.identifierIndex;
        }

    }

    public MagicMirrorControllerSaveStruct GetSaveStruct()
    {
        MagicMirrorControllerSaveStruct msc = new MagicMirrorControllerSaveStruct();
        msc.assetName = areaDialogues.dialogueFile_ita.name;

        msc.scrambledGenericIndices = areaDialogues.scrambledGenericDialogueIndices;
        msc.scrambledIndex = areaDialogues.scrambledGenericIndex;

        msc.areaStates = new List<MagicMirrorControllerSaveStruct.AreaDialogueStateStruct>();

        foreach (SingleAreaDialoguesCollection sadc in areaDialogues.allAreaDaddyDialoguesCollection.Values)
        {
            MagicMirrorControllerSaveStruct.AreaDialogueStateStruct aDSS = new MagicMirrorControllerSaveStruct.AreaDialogueStateStruct();
            aDSS.areaName = sadc.areaName;
            aDSS.groupIndex = sadc.groupIndex;
            // Stores only the line index within the current group; other groups' indices are not
            // saved.
            aDSS.identifierIndex = sadc.dialogueGroups[sadc.groupIndex].index;

            msc.areaStates.Add(aDSS);
        }

        return msc;
    }


    [System.Serializable]
    public class DadExpressionSpritesData
    {
        public string expressionStringId;
        public Sprite dadAndMustache;
        public Sprite onlyMustache;
        public Sprite onlyDad;
    }
}
