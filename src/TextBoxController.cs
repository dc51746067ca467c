/*
 * Shows a dialogue box that slides in and out horizontally and types dialogue actions into a
 * TextMeshPro field. SetText starts SetTextCoroutine, which first assembles the complete formatted
 * text and then walks the actions again. Formatting tags are appended at once, LINE actions are
 * typed by AddTextCharByChar, CHOOSE shows a centred row of choices and waits for input, and other
 * actions run through Execute. The askedToSkip and askedToHide flags, set from outside by
 * SkipToEnd and Hide, are checked during and between steps. Reset restores the speed and the
 * camera or screen state that CAMERA and SCREEN actions flagged.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextBoxController : MonoBehaviour
{
    public TextMeshProUGUI textMeshPro;
    private RectTransform rectTransform;
    private RectTransform textTransform;
    public Image mugshot;
    public float appearTime;
    public AnimationCurve curve = AnimationCurve.EaseInOut(0,0,1,1);

    /// <summary>
    /// Set by SkipToEnd; AddTextCharByChar then shows the whole text, and SetTextCoroutine passes
    /// over the remaining LINE and WAIT actions.
    /// </summary>
    private bool askedToSkip = false;
    /// <summary>
    /// Set by Hide and cleared by SetText; CheckIfAskedToHide reads it after each step to empty the
    /// box and end the coroutine.
    /// </summary>
    private bool askedToHide = false;
    private bool IsWriting = false;
    public bool isWordByWord;

    private bool shouldResetCamera = false;
    private bool shouldResetScreen = false;

	/// <summary>
	/// While a choice is being typed or chosen, skip requests do not cut the typing short.
	/// </summary>
	private bool theresAChoiceGoingOn = false;

    public UnityEngine.Canvas Canvas;
    private DialogueTrigger _actualDialogueTrigger;
    public DialogueTrigger actualDialogueTrigger {
        get {
            return _actualDialogueTrigger;
        }
    }

    private OnLetterShowed OnLetterShowedDelegate;

    [HideInInspector]
    public bool isShown = false;

    [Header("Speed")]
    public float StandardSpeed = 0.05f;
    /// <summary>
    /// Seconds waited per character, or per word when isWordByWord is set.
    /// </summary>
    public float currentSpeedSeconds = 0.01f;

    [Header("Paddings")]
    public int ExternalPadding = 20;
    public int InternalPadding = 5;
    public int PaddingWithMugshot = 55;

    [Header("Text Format")]
    public Color currentColor = new Color(1,1,1,1);
    public Color normalStateColor = new Color(1,1,1,1);
    public Color colorWhenSelected = new Color(76f/255f, 221f/255f, 253f/255f);
    public static Color TransparentColor = new Color (0,0,0,0);

    [Header("Text Global SFXs")]
    public AudioClip itemSFX;
    private AudioSource audioSource;

    private float timeAtStartLine;

    private OnDialogueEnd OnDialogueEndDelegate;
    private OnMugshotChanged OnMugshotChangedDelegate;


    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        textTransform = textMeshPro.GetComponent<RectTransform>();

        // rectTransform must already be set here, because the non-animated hide moves the box
        // within this call.
        SetBottom(ExternalPadding);
        // Snaps the box off-screen without calling any dialogue-end delegate.
        Hide(false, false);

        SetSecondsPerCharacter(StandardSpeed);

		audioSource = GetComponent<AudioSource>();
    }

    public void SetMugshot(Sprite shot, string mugshotName) {
        // The change delegate fires only when the sprite actually differs, before the image is
        // updated.
        if (shot != mugshot.sprite && OnMugshotChangedDelegate != null) {
            OnMugshotChangedDelegate.Invoke(shot, mugshotName);
        }

        if (shot != null) {
            mugshot.sprite = shot;
            mugshot.enabled = true;
            // A shown mugshot pushes the text's left inset out to make room; without one it goes
            // back to InternalPadding.
            moveOffset(PaddingWithMugshot);
        } else {
            mugshot.enabled = false;
            moveOffset(InternalPadding);
        }
    }
    // offsetMin - {left, bottom}
    // offsetMax - {right, top}

	private void moveOffset(int newOffset) {
		// Animates offsetMin.x from its current value to newOffset through the callback.
		StartCoroutine(Anims.Lerp(textTransform.offsetMin.x, newOffset, 0.3f, true, t => {
			// Only offsetMin.x is animated; the text keeps its own bottom inset.
			textTransform.offsetMin = new Vector2(t, textTransform.offsetMin.y);
		}));
	}

    internal void SetLetterDelegate(OnLetterShowed onLetterShowedDelegate)
    {
        this.OnLetterShowedDelegate = onLetterShowedDelegate;
    }

    internal void SkipToEnd()
    {
        // A request made while nothing is typing is dropped, so it cannot cut the next line short.
        if (IsWriting) {
            askedToSkip = true;
        }
    }

    internal void CancelSkipToEnd()
    {
        askedToSkip = false;
    }

    public void SetText(List<DialogueAction> actions, float delay, bool animated, DialogueSoundData sound, DialogueTrigger trigger, OnTextShowed mDelegate = null)
    {
        // The trigger is stored before the delay so actualDialogueTrigger is available at once; a
        // hide clears it again.
        _actualDialogueTrigger = trigger;
        askedToHide = false;
        StartCoroutine(SetTextCoroutine(actions, delay, animated, sound, trigger, mDelegate));
    }
    public void Show(bool animated = true) {
        textMeshPro.text = "";
        StartCoroutine(AlphaChange(mugshot, 0, 1, animated));
        // Both side insets start at half the canvas width, a zero-width box, and open to
        // ExternalPadding; on a 640 px canvas they go from 320 to 20.
        StartCoroutine(ShowUnshowCoroutine(Canvas.pixelRect.width/2, ExternalPadding, animated));
    }

    internal void SetOnDialogueEndDelegate(OnDialogueEnd OnDialogueEndDelegate)
    {
        // Assignment replaces any earlier delegate; the Unregister methods remove one with -=.
        this.OnDialogueEndDelegate = OnDialogueEndDelegate;
    }

    internal void UnregisterOnDialogueEndDelegate(OnDialogueEnd OnDialogueEndDelegate)
    {
        this.OnDialogueEndDelegate -= OnDialogueEndDelegate;
    }

    internal void SetOnMugshotChangedDelegate(OnMugshotChanged OnMugshotChangedDelegate)
    {
        this.OnMugshotChangedDelegate = OnMugshotChangedDelegate;
    }

    internal void UnregisterOnMugshotChangedDelegate(OnMugshotChanged OnMugshotChangedDelegate)
    {
        this.OnMugshotChangedDelegate -= OnMugshotChangedDelegate;
    }

    public void Hide(bool animated, bool triggerDialogueEnd = true) {
        // A non-animated hide always runs; an animated one only runs when the box is shown.
        if (isShown || !animated) {
            askedToHide = true;
            StartCoroutine(AlphaChange(mugshot, 1, 0, animated));
            StartCoroutine(ShowUnshowCoroutine(ExternalPadding, Canvas.pixelRect.width/2, animated));
        }
        // The end delegate fires whenever triggerDialogueEnd is true, even if the box was already
        // hidden.
        if (OnDialogueEndDelegate != null && triggerDialogueEnd) {
            OnDialogueEndDelegate.Invoke();
        }
    }

    bool CheckForFormattingTagsAction(DialogueAction action) {
		// These six types map to literal text or rich-text tags instead of being typed.
		List<string> list_ = new List<string>();
		list_.Add("BRACKETS_OP");
		list_.Add("BRACKETS_CL");
		list_.Add("B_OP");
		list_.Add("B_CL");
		list_.Add("I_OP");
		list_.Add("I_CL");
        return list_.Contains(action.type);
	}

    void ReplaceForFormattingTagsAction(DialogueAction action) {
        // Square brackets are produced by actions, not written into the line text directly.
        if (action.type == "BRACKETS_OP") {
            textMeshPro.text += "[";
        }
        if (action.type == "BRACKETS_CL") {
            textMeshPro.text += "]";
        }
        if (action.type == "B_OP") {
            textMeshPro.text += "<b>";
        }
        if (action.type == "B_CL") {
            textMeshPro.text += "</b>";
        }
        if (action.type == "I_OP") {
            textMeshPro.text += "<i>";
        }
        if (action.type == "I_CL") {
            textMeshPro.text += "</i>";
        }
    }

    IEnumerator SetTextCoroutine(List<DialogueAction> actions, float delay, bool animated, DialogueSoundData sound, DialogueTrigger trigger, OnTextShowed mDelegate = null) {
        yield return new WaitForSeconds(delay);
        bool firstText = true;
        bool goFastToNext = false;
        string LineType = "LINE";
        // The line start time is taken after the delay, so GetTimeSinceLineStart counts from when
        // text begins.
        timeAtStartLine = Time.time;
        if (actions != null) {
            // First pass: joins every line and tag into the text the box should hold at the end,
            // which is also what a skip jumps to.
            string fullText = "";
            foreach (var action in actions) {
                if (action != null) {
                    if (action.type == LineType) {
                        fullText += action.text;
                    }
                    if (action.type == "COLOR") {
                        fullText += GetColorTag(action);
                    }
                    if (action.type == "BRACKETS_OP") {
                        fullText += "[";
                    }
                    if (action.type == "BRACKETS_CL") {
                        fullText += "]";
                    }
                    if (action.type == "B_OP") {
                        fullText += "<b>";
                    }
                    if (action.type == "B_CL") {
                        fullText += "</b>";
                    }
                    if (action.type == "I_OP") {
                        fullText += "<i>";
                    }
                    if (action.type == "I_CL") {
                        fullText += "</i>";
                    }
                }
            }

            // Variables are replaced once on the joined text, and again on each line as it is
            // typed.
            fullText = Dialogue.ReplaceVariables(fullText);

            // Second pass: plays the actions in order, typing, waiting and running effects.
            foreach (var action in actions) {
                if (action != null) {
                    if (CheckForFormattingTagsAction(action)) {
                        // The box is emptied just before its first visible output, not at the
                        // start of the coroutine.
                        if (firstText) {
                            textMeshPro.text = "";
                            firstText = false;
                        }
                        ReplaceForFormattingTagsAction(action);
                        continue;
                    }
                    if (action.type == LineType) {
                        // After a skip the full text is already on screen, so later lines are not
                        // typed again.
                        if (goFastToNext) {
                            continue;
                        }
                        if (firstText) {
                            textMeshPro.text = "";
                            firstText = false;
                        }
                        yield return AddTextCharByChar(Dialogue.ReplaceVariables(action.text), fullText, sound, currentColor);
                        // The skip flag is consumed here and turned into goFastToNext for the rest
                        // of this dialogue.
                        if (askedToSkip) {
                            goFastToNext = true;
                            askedToSkip = false;
                        }
                        if (!CheckIfAskedToHide()) {
                            continue;
                        } else yield break;
                    }
                    // Waits are dropped after a skip; other actions such as CAMERA or CHOOSE still
                    // run.
                    if (goFastToNext && action.type == "WAIT") {
                        continue;
                    }
                    if (action.type == "CAMERA") {
                        // CAMERA and SCREEN actions only flag their state here; Reset undoes it
                        // later.
                        shouldResetCamera = true;
                    }
                    if (action.type == "SCREEN") {
                        shouldResetScreen = true;
                    }
                    if (action.type == "ITEM_SFX") {
                        AudioManager.PlaySFX(itemSFX, AudioManager.VOLUME_OPTION.OVERRIDE_BY_SETTINGS);
                    }
                    if (action.type == "CHOOSE") {
                        // The choice row is a new line of padding followed by each choice as ">
                        // text", with the first choice in the selected colour.
                        theresAChoiceGoingOn = true;
                        bool first = true;
                        string paddding = GetChoicesPadding(action);
                        yield return AddTextCharByChar("\n" + paddding, fullText, null, currentColor);
                        // A hide while the choice row is typed ends the choice too, so later skips work.
                        if (CheckIfAskedToHide()) { theresAChoiceGoingOn = false; yield break; }
                        foreach (var choice in action.GetChoices()) {
                            yield return AddTextCharByChar("> " + choice + "  ", fullText, null, first ? colorWhenSelected : currentColor);
                            if (CheckIfAskedToHide()) { theresAChoiceGoingOn = false; yield break; }
                            first = false;
                        }
                        // Blocks until the player confirms a choice; the index is handed to the
                        // trigger.
                        yield return ChooseChoice(action.GetChoices(), trigger);
                        if (!CheckIfAskedToHide()) {
                            continue;
                        } else yield break;
                    }
                    // Any other action runs through Execute, and the dialogue waits on whatever it
                    // yields before going on.
                    yield return action.Execute(trigger);
                    if (CheckIfAskedToHide()) yield break;
                }
            }
            // Once all actions have run, the box is set to the assembled text, replacing the
            // per-character colour tags.
            textMeshPro.text = fullText;
        } else {
            textMeshPro.text = "";
        }
        // The callback runs only when the coroutine reaches the end, not after a hide.
        if (mDelegate != null) {
            mDelegate.Invoke();
        }
    }

    private bool CheckIfAskedToHide()
    {
        // Empties the box as it reports the hide, so callers only need to stop.
        if (askedToHide) {
            textMeshPro.text = "";
            return true;
        }
        return false;
    }

    private string GetChoicesPadding(DialogueAction action)
    {
        // get total characters
        int spacesAfterEachChoice = 2;
        int spacesAfterLastChoice = spacesAfterEachChoice;
        int totalCharsInChoices = 0;

        foreach (var choice in action.GetChoices()) {
            // Each choice counts its length plus both spacing allowances; for "Yes" and "No" this
            // gives 7 + 6 = 13.
            totalCharsInChoices += choice.Length + spacesAfterEachChoice + spacesAfterLastChoice;
        }
        // One allowance is taken off the total, so 13 becomes 11 and the padding is (56 - 11) / 2
        // = 22 spaces; with no choices the total stays 0 and the padding is 28 spaces.
        if (totalCharsInChoices > spacesAfterLastChoice) {
            totalCharsInChoices -= spacesAfterLastChoice;
        }

        int maxCharactersPerLine = 56;
        string paddingSpaces = "";

        // When the choices total 56 or more characters the count is zero or negative, so no
        // padding is added.
        for (int i=0; i<(maxCharactersPerLine - totalCharsInChoices)/2; i++) {
            paddingSpaces += " ";
        }

        return paddingSpaces;
    }

    private IEnumerator ChooseChoice(string[] choices, DialogueTrigger trigger)
    {
        bool didSelect = false;
        int currentlySelectedChoice = 0;
        // Polls input once per frame; left and right move the selection and are clamped to the
        // first and last choice.
        while (!didSelect) {
            var selectedChoice = currentlySelectedChoice;

            var move = Globals.Player.move;
            var click = Globals.Player.click;
            var movementDirection = DirectionMethods.fromVector(move.GetCurrentInput());

            if (movementDirection == Direction.Right) {
                selectedChoice = System.Math.Min(currentlySelectedChoice + 1, choices.Length - 1);
            } else if (movementDirection == Direction.Left) {
                selectedChoice = System.Math.Max(currentlySelectedChoice - 1, 0);
            }
            // A move and a click in the same frame select the moved-to choice, because the new
            // index is applied before the loop ends.
            if (click.isActionKeyDown()) {
                didSelect = true;
            }
            if (selectedChoice != currentlySelectedChoice) {
                currentlySelectedChoice = selectedChoice;
                // All existing tags are stripped and only the new selection is coloured.
                ClearColors();
                ChangeChoiceColor(currentlySelectedChoice, colorWhenSelected);
            }
            yield return null;
        }
        trigger.SetCurrentChoice(currentlySelectedChoice);
		theresAChoiceGoingOn = false;
    }

    private void ClearColors()
    {
        // Removes every rich-text tag, including bold, italic and colour tags, not just the
        // selection colour.
        textMeshPro.text = Regex.Replace(textMeshPro.text, "<.*?>", string.Empty);
    }

    private void ChangeLineColor(int lineIndex, Color color)
    {
        var separator = "\n";
        var lines = textMeshPro.text.Split(separator[0]);
        var newText = "";
        for (int i = 0; i < lines.Length; i++) {
            string line = lines[i];
            if (i == lineIndex) {
                newText += OpenColorTag(color);
            }
            newText += line;
            if (i != lines.Length-1) {
                newText += separator;
            }
            if (i == lineIndex) {
                newText += CloseColorTag();
            }
        }
        textMeshPro.text = newText;
    }

    private void ChangeChoiceColor(int choiceIndex, Color color)
    {
        // Wraps the text from the marker found by IndexOfNth for this choice up to just before the
        // next marker, or to the end of the text, in a colour tag.
        var text = textMeshPro.text;
        int end = text.Length - 1;
        int from = SearingExtensions.IndexOfNth(text, ">", choiceIndex);
        int to = SearingExtensions.IndexOfNth(text, ">", choiceIndex + 1)-1;
        // With no matching marker the text is left unchanged.
        if (from < 0) {
            return;
        }
        if (to < 0) {
            to = end;
        }
        var before = text.Substring(0, from);
        var choice = text.Substring(from, to - from + 1);
		string after = (to == end) ? "" : text.Substring(to + 1, end-to);
        textMeshPro.text = before + OpenColorTag(color) + choice + CloseColorTag() + after;
    }

    internal void SetSecondsPerCharacter(float speed)
    {
        currentSpeedSeconds = speed;
        // Speeds below 0.05 switch to word-by-word timing with five times the delay, so 0.02
        // becomes 0.1 s per word; exactly 0.05 stays per character.
        if (speed < 0.05f) {
            isWordByWord = true;
            currentSpeedSeconds *= 5f;
        } else {
            isWordByWord = false;
        }
    }

    internal void Reset()
    {
        SetSecondsPerCharacter(StandardSpeed);
        // Each reset happens at most once per flag, and the flag is cleared so a later dialogue
        // does not repeat it.
        if (shouldResetCamera) {
            Globals.CameraManager.ResetCameraTarget();
            shouldResetCamera = false;
        }
        if (shouldResetScreen) {
            Globals.ResetScreenOverlay();
            shouldResetScreen = false;
        }
    }

    string GetTextWithColorTags(string text, Color textColor, int  currentIndex)
    {
        // Text before currentIndex gets textColor and the rest is transparent, so the whole line
        // keeps its final layout while it is revealed. For "Hi" at index 1, "H" is visible and "i"
        // is hidden. At the end the empty transparent pair is removed.
        return (OpenColorTag(textColor) + text.Substring(0, currentIndex) + CloseColorTag() + OpenColorTag(TransparentColor) + text.Substring(currentIndex) + CloseColorTag()).Replace(EmptyColorTag(), "");
    }

    string EmptyColorTag()
    {
        return OpenColorTag(TransparentColor) + CloseColorTag();
    }

    string GetColorTag(DialogueAction action)
    {
        // A missing or unknown colour gives the normal colour, as the COLOR action itself does.
        Color color = normalStateColor;
        // The parameters are parsed from position 0; if parsing fails, normalStateColor is used.
        if (Utils.TryParseColor(action.GetParams(), 0, out Color parsedColor)) color = parsedColor;
        return OpenColorTag(color);
    }

    IEnumerator AddTextCharByChar(string newText, string completeTextIfSkipped, DialogueSoundData sound, Color textColor)
    {
        // timePrediction adds up the planned waits and timeOverBudget is how far real time has run
        // past them; the next wait is shortened by that amount. At 0.05 s, a first wait that lasts
        // 0.07 s makes the second one 0.03 s.
        float timeOverBudget = 0;
        float timeStart = Time.time;
        float timePrediction = 0;

        var previousText = textMeshPro.text;
        // The whole new text is placed at once in transparent colour before any letter shows.
        textMeshPro.text = previousText + GetTextWithColorTags(newText, textColor, 0);

        IsWriting = true;
        sound?.SetupForStartLine();

        for (int i=0; i<newText.Length; i++) {
            // A skip during a choice is ignored; otherwise the box jumps to the complete text and
            // this line ends.
            if (askedToSkip && !theresAChoiceGoingOn) {
                textMeshPro.text = completeTextIfSkipped;
                IsWriting = false;
                yield break;
            }
            // Shows the first i characters, then calls the sound and letter callbacks for
            // character i.
            textMeshPro.text = previousText + GetTextWithColorTags(newText, textColor, i);
            PlaySoundForLetter(sound, newText, i);
            if (OnLetterShowedDelegate != null) {
                OnLetterShowedDelegate.Invoke(newText[i]);
            }

            bool letterIsSpace = newText[i] == ' ';
            // In character mode spaces cost no time; in word mode only spaces wait, so each word
            // appears after one delay.
            if (!isWordByWord && letterIsSpace) {
                continue;
            }
            if (!isWordByWord || letterIsSpace) {
                timePrediction += currentSpeedSeconds;
                yield return new WaitForSeconds(currentSpeedSeconds - timeOverBudget);

                timeOverBudget = Time.time - timeStart - timePrediction;
            }
        }
        // The final update reveals the last character, which the loop leaves hidden.
        textMeshPro.text = previousText + GetTextWithColorTags(newText, textColor, newText.Length);
        IsWriting = false;
    }

    internal float GetTimeSinceLineStart()
    {
        return Time.time - timeAtStartLine;
    }

    private string OpenColorTag(UnityEngine.Color textColor)
    {
        // ToHtmlStringRGBA gives eight hex digits with alpha, so the transparent colour can be
        // written as a tag.
        return "<color=#" + ColorUtility.ToHtmlStringRGBA(textColor) + ">";
    }
    private string CloseColorTag()
    {
        return "</color>";
    }

    private void PlaySoundForLetter(DialogueSoundData sound, string fullText, int index)
    {
        if (sound != null) {
            sound.PlayForLetter(audioSource, fullText, index);
        }
    }

    IEnumerator AlphaChange(Image image, float start, float end, bool animated) {
        if (animated) {
            // If appearTime is zero or less the loop is skipped and the alpha jumps to its end
            // value.
            for (float t=0; t<appearTime; t+=Time.deltaTime) {
                float p = curve.Evaluate(t/appearTime);
                float alfa = Mathf.Lerp(start, end, p);
                image.color = image.color.WithAlpha(alfa);
                yield return null;
            }
        }
        image.color = image.color.WithAlpha(end);
    }

    IEnumerator ShowUnshowCoroutine(float startP, float endP, bool animated) {
        if (animated) {
            // Both side insets move by the same amount, so the box grows from or shrinks to its
            // centre.
            for (float t=0; t<appearTime; t+=Time.deltaTime) {
                float p = curve.Evaluate(t/appearTime);
                float x = Mathf.Lerp(startP, endP, p);
                SetLeft(x);
                SetRight(x);
                yield return null;
            }
        }
        SetLeft(endP);
        SetRight(endP);
        // A move toward smaller insets is a show; a hide also forgets the dialogue trigger.
        isShown = endP < startP;
        if (isShown == false) {
            _actualDialogueTrigger = null;
        }
    }

    public void SetLeft(float left) {
        // https://answers.unity.com/questions/1199548/new-ui-set-left-and-set-right-function.html
        rectTransform.offsetMin = new Vector2(left, rectTransform.offsetMin.y);
    }

    /// <summary>
    /// offsetMax is measured from the right edge, so the inset is negated.
    /// </summary>
    public void SetRight(float right) {
        // https://answers.unity.com/questions/1199548/new-ui-set-left-and-set-right-function.html
        rectTransform.offsetMax = new Vector2(-right, rectTransform.offsetMax.y);
    }

    public void SetTop(float top) {
        // The top inset is likewise stored negated in offsetMax.
        rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, -top);
    }

    public void SetBottom(float bottom) {
        rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x, bottom);
    }
}
