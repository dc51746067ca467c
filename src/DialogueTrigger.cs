/*
 * Drives one conversation on a GameObject. Each TriggerDialogue call shows the next line of the
 * current Dialogue, and when the lines run out it asks the DialogueCollection for a follow-up or
 * ends the conversation. The global TextBoxController displays the text and calls OnLetterShowed
 * for each letter, which animates the speaker's mouth, and OnTextShowed when a line is done.
 * isSpeaking, isInitiated and CoolDown gate input: a press during typing skips the text, and after
 * the end a cooldown blocks re-triggering. In single-actor mode Start builds the only actor from
 * this trigger's own fields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using static Dialogue;

public class DialogueTrigger : MonoBehaviour {

	public int DialogueIndex;
    public string StrDialogueId;
	public List<DialogueActorData> Actors;
    public DialogueSoundData soundData;
	public GameObject actorGameObject;
    public Sprite mugshot;
    public Sprite frameA;
    public Sprite frameB;
    public List<AudioClip> audioClips;
	public List<BackgroundMusicData> bgmDatas;
	public bool setLetterDelegate = true;
	public bool allowSentenceSkipping = true;
	public bool isMultiActor = false;
	public bool wasDialogueHeard;

	public bool allowFullDialogueSkip;
    public bool FadeBGMWhenSkipped = true;
    public float BGMFadeoutTime = 1;
	public UnityEvent actionIfFullDialogueSkipped;


	Dialogue dialogue;
	/// <summary>
	/// A negative value means no cooldown; CoolDowning sets it positive and counts it down.
	/// </summary>
	float CoolDown = -1;
	bool isSpeaking;
	/// <summary>
	/// Set from each line's actions; when true, OnTextShowed advances to the next line without
	/// input.
	/// </summary>
	bool autoTriggerNext = false;
	bool isInitiated = false;
	TextBoxController textBox;
	PlayerMainController player;
	TalkerActor talkerActor;
	DialogueCollection collection;
	/// <summary>
	/// -1 means no choice is made; the value goes to GetNextDialogue to pick a branch.
	/// </summary>
	int currentChoice = -1;
	bool ignoreCollection = false;
	DialogueActorData currentSpeakingActorData;
    OnTextShowed OnTextShowedDelegate;
    bool askedToSkipToEndOfDialogue;

	public int GetCurrentChoice() 
	{
		return currentChoice;
	}

    void Start () 
	{
		collection = GetComponent<DialogueCollection> ();
		talkerActor = GetComponent<TalkerActor> ();
		textBox = Globals.TextBoxController;
		player = Globals.Player;

		// SetDialogue can use textBox, so it runs only after textBox has been fetched.
		SetDialogue(Globals.DialogueEncyclopedia.GetDialogue(StrDialogueId), false);

		if(dialogue != null)
		{
			dialogue.IsEventDecidingDialogueMode = false;
		}

		if(!isMultiActor)
		{
			// Any list filled in the inspector is replaced by one actor built from the
			// single-actor fields.
			Actors = new List<DialogueActorData>();
			DialogueActorData newActor = new DialogueActorData();

			newActor.soundData = soundData;
			newActor.gameObject = actorGameObject;
			newActor.mugshot = mugshot;
			newActor.frameA = frameA;
			newActor.frameB = frameB;

			Actors.Add(newActor);
		}
	}

    public void SetOnTextShowed(OnTextShowed value) {
        OnTextShowedDelegate = value;
    }

    public string GetDialogueStringID()
    {
        return dialogue.name;
    }

    public void SetDialogue(Dialogue dialogue, bool ignoreCollection = false) 
	{
		this.dialogue = dialogue;

		if(this.dialogue == null)
		{
			Debug.LogWarning("Uninitialized dialogue in object "+gameObject.name);
			return;
		}

		// The dialogue is reset on every assignment, before it can be played.
		this.dialogue.Reset();

		if(setLetterDelegate)
		{
			textBox.SetLetterDelegate(new OnLetterShowed(OnLetterShowed));
		}

		// Only true is ever stored here; TriggerDialogue clears the flag after it has skipped the
		// collection lookup once.
		if(ignoreCollection)
		{
			this.ignoreCollection = true;
		}
	}

	void OnLetterShowed(char c) {
		DialogueActorData actor = currentSpeakingActorData;
		if (actor != null) {
			if (actor.gameObject != null) {
				// init runs on every letter, but it only rebinds when the actor's renderer has
				// changed.
				actor.init(this);
				actor.flap();
			}
		}
	}

    void Update ()
    {
		if(!isInitiated)
			return;

		// This only shows the indicator; the skip itself happens in SkipToEndOfDialogue.
		if (Globals.Player.click.isNonActionKeyPressed() && allowFullDialogueSkip) {
			SceneUI.instance().ShowSkipIndicator();
        }
        // Without a TalkerActor, an action press during an active conversation advances it; with
        // one, Update does not advance it.
        if (Globals.Player.click.isActionKeyPressed() && !talkerActor)
            TriggerDialogue();
	}

	internal bool hasFirstLineMugshot() {
		if(dialogue.Lines.Count == 0) {
			return false;
		}
		if(dialogue.Lines[0].Actors.Count == 0) {
			return false;
		}
		return !string.IsNullOrEmpty(dialogue.Lines[0].Actors[0]);
	}

	public void SkipToEndOfDialogue()
	{
		// The flag limits the skip to one until ResetFlags clears it, and it makes TriggerDialogue
		// ignore any further input.
		if (allowFullDialogueSkip && !askedToSkipToEndOfDialogue) {
			askedToSkipToEndOfDialogue = true;
			textBox.SkipToEnd();
			EndOfDialogue();
			if (FadeBGMWhenSkipped) AudioManager.FadeBGM(BGMFadeoutTime);
			actionIfFullDialogueSkipped?.Invoke();
        }
	}

    /// <summary>
    /// Performs one part (line) of the dialogue.
    /// Preferable to call only inside predefined hit boxes.
    /// </summary>
    public void TriggerDialogue()
	{
		if(CoolDown > 0)
			return;

		if(askedToSkipToEndOfDialogue) {
			return;
		}

		if(isSpeaking)
		{
			if(allowSentenceSkipping)
			{
				textBox.SkipToEnd();
			}
			return;
		}

		// The collection picks the dialogue only when a conversation starts, and a SetDialogue
		// call with ignoreCollection set skips that pick once.
		if(!ignoreCollection && collection != null && !isInitiated)
		{
			SetDialogue(collection.GetCorrectDialogue());
		}
		else if(ignoreCollection)
		{
			ignoreCollection = false;
		}

		// A finished dialogue is replaced by the collection's follow-up; a null follow-up keeps
		// the finished one, which then reaches EndOfDialogue.
		if(dialogue != null && !dialogue.isThereNextLine() && collection != null)
		{
			textBox.CancelSkipToEnd();
			Dialogue nextDialogue = collection.GetNextDialogue(dialogue, currentChoice);
			if(nextDialogue != null)
				dialogue = nextDialogue;
		}

		if(dialogue == null)
		{
			return;
		}
		else if(dialogue.isThereNextLine())
		{
			wasDialogueHeard = true;
			isInitiated = true;
			player.SetDialogueMode(true);

			Dialogue.Line line = dialogue.NextLine();

			ShowTextBoxIfNotPresent(line);

			talkerActor?.HideIndicator();

			if(line.Actions.Count > 0)
			{
				currentSpeakingActorData = getDataForActor(line.Actors[0]);

				//The dialogue CODE sprite take priority over the TRIGGER sprite
				Sprite dialogueLineSprite = Globals.DialogueEncyclopedia.GetSprite(line.Actors[0]);
				if(dialogueLineSprite == null)
					dialogueLineSprite = currentSpeakingActorData.mugshot;

                textBox.SetMugshot(dialogueLineSprite, line.Actors[0]);

				ShowText (line.Actions, currentSpeakingActorData.soundData);
			}
		}
		else
		{
			EndOfDialogue();
		}
	}

	void EndOfDialogue() 
	{
		currentSpeakingActorData = null;
		SceneUI.instance().HideSkipIndicator();
		isInitiated = false;

		// The flag is read before EventWhenFinished runs, so a change made by that handler does
		// not affect this ending.
		bool keepDialogueMode = dialogue.IsEventDecidingDialogueMode;

		if (!Utils.EventIsEmpty(dialogue.EventWhenFinished)) {
			dialogue.EventWhenFinished.Invoke();
			// Cleared so that the event fires only once for this dialogue object.
			dialogue.EventWhenFinished = null;
		}

		dialogue.Reset();

		// A coroutine cannot start on an inactive object, so no cooldown is started then.
		if(gameObject.activeSelf)
			StartCoroutine(CoolDowning(Globals.TextBoxController.appearTime));
		
		HideTextBox();

		if(!isThereNewDialogue())
		{
			talkerActor?.HideIndicator();
		}
		else
		{
			talkerActor?.ShowIndicator();
		}

		if(!keepDialogueMode)
			player.SetDialogueMode(false);

		textBox.Reset();
	}

	internal void setActorGameObject(int index, GameObject newGameObject)
	{
		if(index >= 0 && index < Actors.Count)
		{
			Actors[index].gameObject = newGameObject;
		}
	}

	/// <summary>
	/// Matches first against each actor's nameLookup, then against the dialogue's distinct actor
	/// names with emotion suffixes stripped. For example, dialogue actors
	/// ["Ann_happy","Bob","Ann_sad"] give Bob index 1. Returns -1 when neither pass matches.
	/// </summary>
	int getActorIndexFromName(string actor) {
        int index = 0;

        string actorNoEmote = GetActorNameNoEmotion(actor);

        List<string> names = new List<string>();
		foreach(DialogueActorData act in Actors) {
			if(actorNoEmote.Equals(act.nameLookup))
				return index;
			index++;
		}

        index = 0;
        foreach (string cand in dialogue.Actors) {
            string candNoEmote = GetActorNameNoEmotion(cand);

            if (actorNoEmote.Equals(candNoEmote))
                return index;
            else if (!names.Contains(candNoEmote)) {
                index++;
                names.Add(candNoEmote);
            }
		}

        return -1;
	}

    /// <summary>
    /// "Ann_happy" becomes "Ann"; a name with no underscore comes back unchanged.
    /// </summary>
    static string GetActorNameNoEmotion(string actor) {
        if (!actor.Contains("_"))
            return actor;
        return actor.Split('_')[0];
    }

	private DialogueActorData getDataForActor(string actor) {

		int index = getActorIndexFromName(actor);
		if(index >= 0 && index < Actors.Count) {
			return Actors[index];
		}
		else
		{
			// An unmatched name gets an empty actor, so callers never get null; its null
			// gameObject makes OnLetterShowed skip it, and GetActorGameObject returns null.
			return new DialogueActorData();
		}
	}

	public GameObject GetActorGameObject(string name) {
		return getDataForActor(name)?.gameObject;
	}

	IEnumerator CoolDowning(float v) {
		CoolDown = v;

		// Waits one frame before counting, so the cooldown is not reduced in the frame it starts.
		yield return null;
		while(this.CoolDown > 0 ) {
			this.CoolDown -= Time.deltaTime;
			yield return null;
		}

		this.CoolDown = -1;
	}

	void ShowText(List<DialogueAction> actions, DialogueSoundData sound)
    {
        isSpeaking = true;
		autoTriggerNext = Dialogue.Line.IsAuto(actions);
        // A text box that is not shown yet gets a 0.5 second delay before text starts; an open box
        // starts at once.
        float timeToStart = textBox.isShown ? 0f : 0.5f;
        textBox.SetText(actions, timeToStart, true, sound, this, OnTextShowed);
    }

	void OnTextShowed() {
		isSpeaking = false;
		currentSpeakingActorData?.shut();
        OnTextShowedDelegate?.Invoke();
        // Auto lines chain together, because this call goes straight on to the next line.
        if (autoTriggerNext)
			TriggerDialogue();
	}

	void HideTextBox()
	{
		textBox.SetText(null, 0, true, null, this, null);
		textBox.Hide(true, true);
	}

	void ShowTextBoxIfNotPresent(Line line) {
		if(!textBox.isShown && line.ContainsText()) {
			textBox.Show();
		}
	}

    internal void SetCurrentChoice(int currentChoice) {
		this.currentChoice = currentChoice;
	}

	internal void UnsetChoice() {
		currentChoice = -1;
	}

	internal bool isThereNewDialogue() {
		// Without a collection, the trigger counts as new until any line of it has been heard.
		if(collection) {
			return collection.isThereNewDialogue();
		}
		else {
			return !wasDialogueHeard;
		}
	}

	internal void SetOnDialogueEnd(OnDialogueEnd delegateEvent) {
		Globals.TextBoxController.SetOnDialogueEndDelegate(delegateEvent);
	}

	internal void ResetFlags() {
		askedToSkipToEndOfDialogue = false;
	}
}
