/*
 * Turns script commands from dialogue text into DialogueAction objects and runs them against the
 * scene. Plain text becomes a Line action through NewLineAction. Bracketed commands go through
 * NewNonLineAction, which picks the type by substring match against Type.All and keeps the rest of
 * the string as space-separated parameters. Execute is a coroutine run with the DialogueTrigger
 * that owns the dialogue; it dispatches on type to helpers that read GetParams and call the game's
 * globals for audio, cutscene images, text box, camera, screen overlay, variables and player life.
 * Only the wait types make Execute pause beyond its final one-frame yield.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class DialogueAction
{
    /// <summary>
    /// One of the Type constants; Execute and GetChoices compare against it by value.
    /// </summary>
    public string type;
    /// <summary>
    /// For a line, the text to show; for any other action, the command with its type name and
    /// brackets stripped, read as parameters by GetParams.
    /// </summary>
    public string text;

    public DialogueAction(string type, string text)
    {
        this.type = type;
        this.text = text;
    }

    /// <summary>
    /// trim removes only leading whitespace, so trailing spaces stay part of the shown text.
    /// </summary>
    internal static DialogueAction NewLineAction(string txt, bool trim)
    {
        return new DialogueAction(Type.Line, trim ? txt.TrimStart() : txt);
    }

    /// <summary>
    /// The first entry of Type.All found anywhere in the string wins; e.g. "[WAIT 500]" yields type
    /// "WAIT" with text "500". Returns null and logs a warning when nothing matches.
    /// </summary>
    internal static DialogueAction NewNonLineAction(string actionString)
    {
        foreach (string t in Type.All)
        {
            var action = StringToType(actionString, t);
            if (action != null)
            {
                return action;
            }
        }
        Debug.LogWarning("Dialogues: Action named'" + actionString + "' found. Add it to DialogueAction.Type both as a field and in DialogueAction.Type.All");
        return null;
    }

    private static DialogueAction StringToType(string actionString, string type)
    {
        if (actionString.Contains(type))
        {
            return new DialogueAction(type, StripFrom(actionString, type));
        }
        return null;
    }

    /// <summary>
    /// Removes every occurrence of the type name and every square bracket, then trims; e.g.
    /// "[MUGSHOT hero]" with "MUGSHOT" gives "hero".
    /// </summary>
    private static string StripFrom(string action, string v)
    {
        return action.Replace(v, "").Replace("[", "").Replace("]", "").Trim();
    }

    /// <summary>
    /// Command names recognised in dialogue scripts. A new command needs both a constant here and
    /// an entry in All, otherwise NewNonLineAction cannot produce it.
    /// </summary>
    public static class Type
    {
        public const string Line = "LINE";
        public const string Animation = "ANIMATION";
        public const string Movement = "MOVE";
        public const string Camera = "CAMERA";
        public const string ScreenColor = "SCREEN";
        public const string TextColor = "COLOR";
        public const string Reset = "RESET"; 
        public const string Wait = "WAIT";
        public const string ShowImage = "IMAGE";
        public const string Speed = "SPEED";
        public const string Heart = "HEART";
        public const string Choice = "CHOOSE";
        public const string ItemSFX = "ITEM_SFX";
        public const string Audio = "AUDIO";
        public const string Bgm = "BGM";
        public const string Auto = "AUTO";
        public const string Sync = "SYNC";
        public const string Mugshot = "MUGSHOT";
        public const string Variable = "VAR";
        public const string OpenBrackets = "BRACKETS_OP";
        public const string CloseBrackets = "BRACKETS_CL";
        public const string StartBold = "B_OP";
        public const string EndBold = "B_CL";
        public const string StartItalic = "I_OP";
        public const string EndItalic = "I_CL";
        public const string SpecialEffect = "SPECIAL_FX";

        /// <summary>
        /// NewNonLineAction scans this array in order with substring matching, so an action string
        /// containing two of these names is typed by whichever comes first here.
        /// </summary>
        public static string[] All = new string[] { Line, Animation, Movement, Camera, Mugshot, Variable, ScreenColor, TextColor, Reset, Wait, ShowImage, Speed, Heart, Choice, ItemSFX, Audio, Bgm, Auto, Sync, OpenBrackets, CloseBrackets, StartBold, EndBold, StartItalic, EndItalic, SpecialEffect };
    }

    /// <summary>
    /// Runs at once for every type except WAIT, AUTO and SYNC, whose nested waits suspend the
    /// caller's coroutine; types absent from the switch, such as LINE or CHOOSE, do nothing here.
    /// Every path ends by yielding one frame.
    /// </summary>
    internal IEnumerator Execute(DialogueTrigger trigger)
    {
        switch (type)
        {
            case Type.Camera:
                MoveCameraTo(trigger);
                break;
            case Type.ScreenColor:
                ChangeScreenColorTo();
                break;
            case Type.Reset:
                CallResetter(trigger);
                break;
            case Type.Wait:
                yield return DoWait(false);
                break;
            case Type.Auto:
                yield return DoWait(true);
                break;
            case Type.Sync:
                yield return DoSyncedWait();
                break;
            case Type.ShowImage:
                DoShowImage();
                break;
            case Type.Speed:
                DoSpeedChange();
                break;
            case Type.Heart:
                DoHeart();
                break;
            case Type.Audio:
                DoAudio(trigger);
                break;
            case Type.Bgm:
                DoBGM(trigger);
                break;
            case Type.Mugshot:
                DoChangeMugshot();
                break;
            case Type.TextColor:
                DoTextColor();
                break;
            case Type.Variable:
                DoVariable();
                break;
            case Type.SpecialEffect:
                DoSpecialEffect();
                break;
            default:
                break;
        }
        yield return null;
    }

    /// <summary>
    /// The first parameter is a 1-based clip number: "AUDIO 2" plays trigger.audioClips[1]. A
    /// missing or unparseable number, or a list too short for it, only logs and plays nothing.
    /// </summary>
    private void DoAudio(DialogueTrigger trigger)
    {
        var args = GetParams();
        int i = -1;
        if (!Utils.TryParseInt(args, 0, out i))
        {
            Debug.Log("No audio index! Trigger: " + trigger.gameObject.name);
            return;
        }
        // Script numbering is 1-based, the list 0-based.
        i -= 1;
        if (trigger.audioClips == null || trigger.audioClips.Count <= i)
        {
            Debug.Log("No audio clips set for DialogueTrigger! Trigger: " + trigger.gameObject.name);
            return;
        }
        AudioManager.PlaySFX(trigger.audioClips[i]);
    }

    /// <summary>
    /// One number plays that BGM entry at its maxVolume; two numbers play the first and queue the
    /// second after it. Both are 1-based, so "BGM 1 3" plays bgmDatas[0] and enqueues bgmDatas[2].
    /// </summary>
    private void DoBGM(DialogueTrigger trigger)
    {
        var args = GetParams();
        int i = -1;
        if (!Utils.TryParseInt(args, 0, out i))
        {
            Debug.Log("No audio index! Trigger: " + trigger.gameObject.name);
            return;
        }
        if (trigger.bgmDatas == null)
        {
            Debug.Log("No bgmData in trigger: " + trigger.gameObject.name);
            return;
        }

        int j = -1;
        int newIndex = -1;
        int nextIndex = -1;
        bool doTwoBgms = false;
        // A parseable second number switches to the two-track form; with one number newIndex stays
        // -1, becomes -2 below and is not used.
        if (Utils.TryParseInt(args, 1, out j))
        {
            newIndex = i;
            nextIndex = j;
            doTwoBgms = true;
        } else
        {
            nextIndex = i;

        }
        // Converts both 1-based numbers to list indices.
        nextIndex -= 1;
        newIndex -= 1;

        if (doTwoBgms)
        {
            if (trigger.bgmDatas.Count <= nextIndex || trigger.bgmDatas.Count <= newIndex)
            {
                Debug.Log("No bgm clips set for DialogueTrigger! Trigger: " + trigger.gameObject.name + "indexes: " + newIndex + " and " + nextIndex);
                return;
            }
            AudioManager.PlayBGM(trigger.bgmDatas[newIndex], 0, trigger.bgmDatas[newIndex].maxVolume, false, AudioManager.LOADING_OPTION.SYNCHRONIZE_IF_POSSIBLE);
            AudioManager.EnqueueBGM(trigger.bgmDatas[nextIndex]);
        }
        else
        {
            if (trigger.bgmDatas.Count <= nextIndex)
            {
                Debug.Log("No bgm clips set for DialogueTrigger! Trigger: " + trigger.gameObject.name + "index: " + nextIndex);
                return;
            }
            AudioManager.PlayBGM(trigger.bgmDatas[nextIndex], 0, trigger.bgmDatas[nextIndex].maxVolume, false, AudioManager.LOADING_OPTION.SYNCHRONIZE_IF_POSSIBLE);
        }
    }

    /// <summary>
    /// How DoShowImage pans a cutscene image: not at all, or along one axis in the named direction.
    /// </summary>
    public enum ShowImageType
    {
        Static, BottomUp, UpBottom, LeftRight, RightLeft
    }

    /// <summary>
    /// Parameters are image name, pan type, duration and details name, in that order; a missing
    /// duration falls back to 4. The name NONE clears the cutscene instead of showing anything.
    /// </summary>
    private void DoShowImage()
    {
        var args = GetParams();
        string name = Utils.ParseString(args, 0);
        string type = Utils.ParseString(args, 1);
        float time;
        if (!Utils.TryParseMsToSeconds(args, 2, out time))
        {
            time = 4;
        }
        string detailsGameObj_Name = Utils.ParseString(args, 3);

        // Back images vanish at once (time 0) while front images fade over half a second.
        if (name.Equals("NONE"))
        {
            var allImages = Globals.instance().cutsceneImages;
            HideImages(0f, allImages.back.All());
            HideImages(0.5f, allImages.front.All());

            
            return;
        }

        var t = ShowImageType.Static;
        // Pan types are case-insensitive and accept a word or an arrow; anything else, including a
        // missing value, stays Static.
        type = (type == null ? "" : type.ToUpper().Trim());

        if (new List<string>() { "BOTTOMUP", "↑" }.Contains(type))
        {
            t = ShowImageType.BottomUp;
        }
        else if (new List<string>() { "UPBOTTOM", "↓" }.Contains(type))
        {
            t = ShowImageType.UpBottom;
        }
        else if (new List<string>() { "LEFTRIGHT", "→" }.Contains(type))
        {
            t = ShowImageType.LeftRight;
        }
        else if (new List<string>() { "RIGHTLEFT", "←" }.Contains(type))
        {
            t = ShowImageType.RightLeft;
        }
        DoShowImage(name, t, time, detailsGameObj_Name);
    }

    /// <summary>
    /// Cross-fades to a new cutscene sprite: fronts are copied to backs, the chosen image fades
    /// from 0 to 1 over 0.25 seconds while every image other than it and the backs fades out,
    /// matching detail objects are shown, and the sprite then pans for time seconds.
    /// </summary>
    private void DoShowImage(string name, ShowImageType type, float time, string detailGameObj_Name)
    {
        var allImages = Globals.instance().cutsceneImages;
        // GetFrontBackFor picks the image set for this pan type; its first element receives the
        // new sprite.
        var frontbackmodule = allImages.GetFrontBackFor(type);
        var img = frontbackmodule.first;
        var colorable = new Anims.Colorable(img);

        //Start state
        allImages.copyFrontsToBacks();
        colorable.alpha = 0;

        float fadeTime = 0.25f;
        Anims.ChangeAlpha(img, colorable, 0, 1, fadeTime, 0);

        //All other images fade to 0.
        HideAllImages(fadeTime, allImages.back.All().Concat(new[] { img }).ToArray());

        //details
        var gameobjName = (detailGameObj_Name == null ? "[]" : "[" + detailGameObj_Name.Trim() + "]");
        // The details name is wrapped in brackets to match detail object names, e.g.
        // "DETAILS_door+" becomes "[door]"; with no name it is "[]", so only children whose names
        // contain "[]" stay active.
        gameobjName = gameobjName.Replace("DETAILS_", "");
        gameobjName = gameobjName.Replace("+", "");
        ActivateIfContainsInName(img.transform.parent, gameobjName);

        //show new image
        img.sprite = Resources.Load<Sprite>("Cutscenes/" + name);
        // How far the sprite overflows a 384 by 216 frame; a 384 by 300 sprite gives diff.y = 84,
        // so BottomUp moves the rect from (0,0) to (0,-84).
        var diff = new Vector2(img.sprite.rect.width - 384, img.sprite.rect.height - 216);

        //Pan
        switch (type)
        {
            case ShowImageType.BottomUp:
                Anims.RectMove(img, new Vector2(0, 0), new Vector2(0, -diff.y), time, null);
                break;
            case ShowImageType.UpBottom:
                Anims.RectMove(img, new Vector2(0, 0), new Vector2(0, +diff.y), time, null);
                break;
            case ShowImageType.LeftRight:
                Anims.RectMove(img, new Vector2(0, 0), new Vector2(-diff.x, 0), time, null);
                break;
            case ShowImageType.RightLeft:
                Anims.RectMove(img, new Vector2(0, 0), new Vector2(+diff.x, 0), time, null);
                break;
            case ShowImageType.Static:
            default:
                break;
        }
    }

    /// <summary>
    /// Shows each bracketed detail under obj whose name contains detailName and hides every other
    /// bracketed detail.
    /// </summary>
    private static void ActivateIfContainsInName(Transform obj, string detailName)
    {
        ForeachDetailImage(obj, detail => {
            var active = detail.name.Contains(detailName);
            detail.gameObject.SetActive(active);
        });
    }

    private static void DeactivateAllDetailImages(Transform obj)
    {
        ForeachDetailImage(obj, detail => {
            detail.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Walks the whole hierarchy below obj depth first; only objects whose names contain both "["
    /// and "]" get the action, but the children of every object are still searched.
    /// </summary>
    private static void ForeachDetailImage(Transform obj, System.Action<Transform> action)
    {
        for (int i = 0; i < obj.childCount; i++)
        {
            var child = obj.GetChild(i);
            if (child.name.Contains("[") && child.name.Contains("]"))
            {
                action(child);
            }
            if (child.childCount > 0)
            {
                ForeachDetailImage(child, action);
            }
        }
    }

    /// <summary>
    /// Fades out every cutscene image not listed in except over time seconds, then turns off all
    /// bracketed details under the front images' parent. A null except hides every image.
    /// </summary>
    public static void HideAllImages(float time, params Image[] except)
    {
        var allImages = Globals.instance().cutsceneImages.All();
        var toHide = new List<Image>();
        var exceptList = new List<Image>(except ?? new Image[] { });

        foreach (var img in allImages)
        {
            if (!exceptList.Contains(img))
            {
                toHide.Add(img);
            }
        }

        HideImages(time, toHide.ToArray());
        DeactivateAllDetailImages(Globals.instance().cutsceneImages.front.Static.transform.parent);
    }

    /// <summary>
    /// Each image fades from its current alpha to 0 over time seconds.
    /// </summary>
    public static void HideImages(float time, params Image[] images)
    {
        foreach(var img in images) {
            Anims.Colorable c = new Anims.Colorable(img);
            Anims.ChangeAlpha(img, c, c.alpha, 0, time, 0);
        }
    }

    /// <summary>
    /// Looks up the mugshot sprite by the first parameter and passes both to the text box; a null
    /// name leaves the mugshot unchanged.
    /// </summary>
    private void DoChangeMugshot()
    {
        var args = GetParams();
        string name = Utils.ParseString(args, 0);
        if (name != null)
        {
            Sprite mugshot = Globals.DialogueEncyclopedia.GetSprite(name);
            Globals.TextBoxController.SetMugshot(mugshot, name);
        }
    }

    /// <summary>
    /// Sets the variable named by the first parameter to the second, parsed by
    /// Utils.TryParseIntBoolString.
    /// </summary>
    private void DoVariable()
    {
        var args = GetParams();
        string name = Utils.ParseString(args, 0);
        object value = Utils.TryParseIntBoolString(args, 1);
        Globals.Variables.SetVarObject(name, value);
    }

    /// <summary>
    /// A number refills that many hearts; "+" instead raises the total by one; anything else does
    /// nothing.
    /// </summary>
    private void DoHeart()
    {
        var args = GetParams();
        int heartsNum = 0;
        if (Utils.TryParseInt(args, 0, out heartsNum))
        {
            Globals.Player.life.Refill(heartsNum);
        }
        else
        {
            if ("+".Equals(Utils.ParseString(args, 0)))
            {
                Globals.Player.life.IncreaseTotal(1);
            }
        }
    }

    /// <summary>
    /// Splits on single spaces, so two spaces in a row produce an empty parameter between them.
    /// </summary>
    internal string[] GetParams()
    {
        return this.text.Split(' ');
    }

    /// <summary>
    /// Returns the choice texts of a CHOOSE action, split on "***" and trimmed, e.g. "Yes *** No"
    /// gives "Yes" and "No"; null for any other type.
    /// </summary>
    public string[] GetChoices()
    {
        if (type == Type.Choice)
        {
            var choices = text.Split(new[] { "***" }, System.StringSplitOptions.None);
            var choicesList = new List<string>();
            foreach (var c in choices)
            {
                choicesList.Add(c.Trim());
            }
            return choicesList.ToArray();
        }
        return null;
    }

    /// <summary>
    /// Sets the text box's seconds per character from the first parameter.
    /// </summary>
    private void DoSpeedChange()
    {
        var args = GetParams();
        float speed = 5;
        Utils.TryParseMsToSeconds(args, 0, out speed);
        Globals.TextBoxController.SetSecondsPerCharacter(speed);
    }


    /// <summary>
    /// A missing or unreadable colour resets the text to normalStateColor.
    /// </summary>
    private void DoTextColor()
    {
        var args = GetParams();
        Color col = Globals.TextBoxController.normalStateColor;
        if (Utils.TryParseColor(args, 0, out Color parsedCol)) col = parsedCol;
        Globals.TextBoxController.currentColor = col;

    }

    private void DoSpecialEffect()
    {
        var args = GetParams();
        string effect = Utils.ParseString(args, 0);
        Debug.Log("special");
        Debug.Log(effect);
        SceneUI.instance().DoSpecialEffect(effect);
    }

    /// <summary>
    /// Waits until a point on the current BGM's timeline: the parsed time minus
    /// AudioManager.TimeForCurrentBGM(). With a parsed 5 and a reported 3.2 it waits 1.8 seconds.
    /// </summary>
    private IEnumerator DoSyncedWait()
    {
        float time = 0;
        var args = GetParams();
        float adjustTime = AudioManager.TimeForCurrentBGM();
        Utils.TryParseMsToSeconds(args, 0, out time);
        yield return new WaitForSeconds(time - adjustTime);
    }

    /// <summary>
    /// Waits for the parsed first parameter; AUTO waits the same way but also logs
    /// AudioManager.TimeForCurrentBGM().
    /// </summary>
    private IEnumerator DoWait(bool logTimeForCurrentBGM)
    {
        float time = 0;
        var args = GetParams();
        if (logTimeForCurrentBGM)
        {
            Debug.Log("time: " + AudioManager.TimeForCurrentBGM());
        }
        Utils.TryParseMsToSeconds(args, 0, out time);

        yield return new WaitForSeconds(time);
    }

    /// <summary>
    /// Uses the whole text as an actor name; an actor the trigger cannot find leaves the camera
    /// target as it was.
    /// </summary>
    private void MoveCameraTo(DialogueTrigger trigger)
    {
        GameObject obj = trigger.GetActorGameObject(text);
        if (obj != null)
        {
            Globals.CameraManager.SetCameraTarget(obj);
        }
    }

    /// <summary>
    /// Schedules the trigger's Resetter.Reset after the parsed delay; without a Resetter component
    /// nothing happens.
    /// </summary>
    private void CallResetter(DialogueTrigger trigger)
    {
        Resetter resetter = trigger.GetComponent<Resetter>();
        if (resetter)
        {
            float time = 0;
            var args = GetParams();
            Utils.TryParseMsToSeconds(args, 0, out time);
            Utils.ExecuteDelayed(resetter.Reset, trigger, time);
        }
    }

    /// <summary>
    /// Parameters are colour, alpha as a percentage, fade-in time and fade-out time. Alpha 50 gives
    /// the overlay colour a = 0.5; alpha defaults to 100 and fade-in to 0.1.
    /// </summary>
    private void ChangeScreenColorTo()
    {
        Color col;
        int alpha = 100;
        float fadeInTime = 0.1f;
        float fadeOutTime = 0.0f;
        

        var args = GetParams();
        Utils.TryParseColor(args, 0, out col);
        // A missing or unreadable alpha or fade-in time keeps its default.
        if (Utils.TryParseInt(args, 1, out int parsedAlpha)) alpha = parsedAlpha;
        if (Utils.TryParseMsToSeconds(args, 2, out float parsedFadeInTime)) fadeInTime = parsedFadeInTime;
        Utils.TryParseMsToSeconds(args, 3, out fadeOutTime);
        col.a = alpha / 100f;

        // A fade-out time fades the overlay back to clear once the fade-in is done.
        Globals.ChangeScreenOverlay(col, fadeInTime, 0, fadeOutTime > 0 ? () => Globals.ChangeScreenOverlay(col.WithAlpha(0), fadeOutTime) : (System.Action)null);
    }
}
